/*
 * Walks the connector graph of one page definition depth-first from each starting shape and turns
 * the walks into ScenarioDef lists of three kinds: test cases, use cases and usage scenarios. Each
 * public Get method only delegates to a private core method. That core method seeds a scenario for
 * each outgoing connector of a start shape and hands later shapes to a recursive Print…Children
 * method. The test-case and usage walks record each path twice: as an ID string joined by "->" and
 * as a description joined by " > ". They also clone their visited-shape and used-connector lists
 * as they branch, while the use-case walk shares one visited list across the whole run and
 * collects StepDef lists instead. Outgoing connectors are found by scanning the page's Connects,
 * so that order decides branch order and result order.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
namespace torneTo.BAL
{
    /// <summary>
    /// The Test Case generator for BPD documents.
    /// </summary>
    public class DiagramScenarioGenerator
    {

        /// <summary>
        /// Page whose shapes and connectors every walk reads; the constructor sets it and nothing
        /// in this class replaces it.
        /// </summary>
        private PageDef _pageDef;
        /// <summary>
        /// Read-only accessor the walk methods use to reach the starting shapes, the Connects list
        /// and the page ID and Name.
        /// </summary>
        internal PageDef PageDefinition
        {
            get { return _pageDef; }
        }
        /// <summary>
        /// Page definition.
        /// </summary>
        /// <param name="pageDef">Page Definition.</param>
        public DiagramScenarioGenerator(PageDef pageDef)
        {
            // The reference is kept as given; a null page is not caught here and only fails when a
            // Get method first reads PageDefinition.
            _pageDef = pageDef;
        }
        /// <summary>
        /// Gets the test case from page definition.
        /// </summary>
        /// <returns>ScenarioDefList.</returns>
        public ScenarioDefList GetTestCases()
        {
            // Each call builds a new list from the page's current state; this class caches nothing
            // between calls.
            return GetCoreTestCaseScenarios();
        }

        /// <summary>
        /// This routine returns the test case scenarios for a given BPD page.
        /// </summary>
        /// <returns>scenario definition.</returns>
        private ScenarioDefList GetCoreTestCaseScenarios()
        {
            //This helper method is used to determine perfect test cases
            ScenarioDefList allScenarios = new ScenarioDefList();
            // Shape IDs already on the path being built, stored as boxed ints so
            // CloneTotalCollection can copy them.
            System.Collections.ArrayList totalNodeCollection = new System.Collections.ArrayList();
            System.Collections.Hashtable allNodes = new System.Collections.Hashtable();
            System.Collections.ArrayList cloneTotalNodeCollection = new System.Collections.ArrayList();
            // Connector IDs already used on the path; AddConnectionStep appends to whichever copy
            // it is handed.
            System.Collections.ArrayList totalRelationCollection = new System.Collections.ArrayList();
            System.Collections.ArrayList cloneTotalRelationCollection = new System.Collections.ArrayList();
            // Shapes re-entered once along the current path; a shape listed here is not followed
            // again, which is what stops a cycle from being walked forever.
            System.Collections.ArrayList cyclicPoints = new System.Collections.ArrayList();
            System.Collections.ArrayList copyOfCyclicPoints = new System.Collections.ArrayList();
            System.Collections.ArrayList cyclicRelationPoints = new System.Collections.ArrayList();
            System.Collections.ArrayList copyOfCyclicRelationPoints = new System.Collections.ArrayList();
            // Unlike the per-path lists, this one is created once and the same instance reaches
            // every recursive call for every start shape, so it gathers every shape re-entered
            // anywhere on the page; IsScenarioAdditionAllowed reads it.
            System.Collections.ArrayList allCyclicPoints = new System.Collections.ArrayList();
            System.Collections.ArrayList recursivePoints = new System.Collections.ArrayList();

            // Each starting shape gets its own walk; the order of DetectStartingNodes decides the
            // order of scenarios in the result.
            foreach (ShapeDef startingShape in PageDefinition.DetectStartingNodes())
            {
                // Resetting here means a shape visited from an earlier start shape can be visited
                // again from this one.
                totalNodeCollection = new System.Collections.ArrayList();
                totalRelationCollection = new System.Collections.ArrayList();
                cyclicPoints = new System.Collections.ArrayList();
                cyclicRelationPoints = new System.Collections.ArrayList();
                string startShape = startingShape.ID.ToString();
                string startShapeText = string.Empty;

                // Label fallback: the start shape's Text if it has any, otherwise its Name.
                if (!string.IsNullOrEmpty(startingShape.Text))
                {
                    startShapeText = startingShape.Text;
                }
                else
                {
                    startShapeText = startingShape.Name;
                }
                // This scenario, whose first step is the start shape, goes into the first
                // connector's walk; later connectors get new ones at count > 1.
                ScenarioDef scDef = new ScenarioDef();
                scDef.PageID = PageDefinition.ID;
                scDef.PageName = PageDefinition.Name;
                StepDef stepDef = new StepDef();
                stepDef.ID = startingShape.ID;
                stepDef.Name = startingShape.Name;
                stepDef.Text = startingShape.Text;
                stepDef.Type = ObjectType.Shape;
                totalNodeCollection.Add(startingShape.ID);
                scDef.Steps.Add(stepDef);
                //Start 
                ConnectDefList nextConnects = GetNextConnections(startingShape);
                int count = 0;
                // Connectors are tried in the order GetNextConnections returns them, which is the
                // page's Connects order.
                foreach (ConnectDef connect in nextConnects)
                {
                    count++;
                    StringBuilder sb = new StringBuilder();
                    StringBuilder nameSb = new StringBuilder();
                    // At this point the visited list holds only the start shape, so this test only
                    // skips a connector that loops from the start shape back onto itself.
                    if (!totalNodeCollection.Contains(connect.DestinationShape.ID))
                    {
                        // Copies give this branch its own lists; without them, IDs added deep in
                        // one branch would make a later sibling treat fresh shapes as revisits.
                        cloneTotalNodeCollection = CloneTotalCollection(totalNodeCollection);
                        cloneTotalRelationCollection = CloneTotalCollection(totalRelationCollection);
                        copyOfCyclicPoints = CloneTotalCollection(cyclicPoints);
                        copyOfCyclicRelationPoints = CloneTotalCollection(cyclicRelationPoints);
                        // Second and later connectors start a scenario without the start-shape
                        // step, though the start ID still opens the path string below.
                        if (count > 1)
                        {
                            scDef = new ScenarioDef();
                            scDef.PageID = PageDefinition.ID;
                            scDef.PageName = PageDefinition.Name;
                        }
                        // The path string is rebuilt for each branch; for start 1, connector 10
                        // and shape 2 it reads "1->10->2->" once the next lines run.
                        sb.Append(startShape).Append("->");
                        // A shape flagged IsOriginalTextEmpty still adds its ID to the path string
                        // but adds nothing to the description.
                        if (!startingShape.IsOriginalTextEmpty)
                        {
                            nameSb.Append(startShapeText).Append(" > ");
                        }
                        // Appends the connector ID to sb, its label to nameSb and its ID to the
                        // cloned relation list, so the used-connector record stays local to this
                        // branch.
                        AddConnectionStep(connect, scDef, cloneTotalNodeCollection, cloneTotalRelationCollection, sb, nameSb);
                        sb.Append(connect.DestinationShape.ID).Append("->");
                        if (!connect.DestinationShape.IsOriginalTextEmpty)
                        {
                            if (!string.IsNullOrEmpty(connect.DestinationShape.Text))
                            {
                                nameSb.Append(connect.DestinationShape.Text).Append(" > ");
                            }
                            else
                            {
                                nameSb.Append(connect.DestinationShape.Name).Append(" > ");
                            }
                        }
                        // If the connector's direction and arrows don't permit forward movement,
                        // this branch ends here and yields no scenario at all.
                        if (MoveForwardForTestCases(connect))
                        {
                            PrintTestCaseChildren(connect.DestinationShape, scDef, allScenarios, allNodes,
                            cloneTotalNodeCollection, cloneTotalRelationCollection, copyOfCyclicPoints, copyOfCyclicRelationPoints, allCyclicPoints, recursivePoints, sb.ToString(), nameSb.ToString(), connect);
                        }
                    }
                }
            }
            // The list holds only the scenarios that PrintTestCaseChildren built at the ends of
            // paths.
            return allScenarios;
        }

        /// <summary>
        /// Extends one path by shapeDef: records its step and ID, then for each outgoing connector
        /// either follows a fresh shape, re-enters a shape already on the path once, or closes the
        /// path as a scenario. str and nameStr hold the path and description up to and including
        /// shapeDef. Most list arguments belong to the caller's branch, so additions here stay out
        /// of sibling branches, while allCyclicPoints is shared by the whole run. A shape with no
        /// outgoing connectors ends the path, which is the usual way a scenario is produced.
        /// </summary>
        private void PrintTestCaseChildren(ShapeDef shapeDef, ScenarioDef scDef, ScenarioDefList sc,
            System.Collections.Hashtable allNodes, System.Collections.ArrayList totalNodeCollection, System.Collections.ArrayList totalRelationCollection,
            System.Collections.ArrayList cyclicPoints, System.Collections.ArrayList cyclicRelationPoints, System.Collections.ArrayList allCyclicPoints, 
            System.Collections.ArrayList recursivePoints, string str, string nameStr, ConnectDef lastConnection)
        {
            StepDef stepDef = new StepDef();
            stepDef.ID = shapeDef.ID;
            stepDef.Name = shapeDef.Name;
            stepDef.Text = shapeDef.Text;
            stepDef.Type = ObjectType.Shape;
            System.Collections.ArrayList cloneTotalNodeCollection = new System.Collections.ArrayList();
            // Adds to the list the caller passed in; because callers pass a branch copy, the mark
            // stays on this path.
            totalNodeCollection.Add(shapeDef.ID);
            System.Collections.ArrayList cloneTotalRelationCollection = new System.Collections.ArrayList();
            System.Collections.ArrayList copyOfCyclicPoints = new System.Collections.ArrayList();
            System.Collections.ArrayList copyOfCyclicRelationPoints = new System.Collections.ArrayList();
            System.Collections.ArrayList copyOfRecursivePoints = new System.Collections.ArrayList();
            // scDef is handed on to the recursive calls, so steps from several branches can land
            // on one object; the scenarios put into the list are built separately from the path
            // strings.
            scDef.Steps.Add(stepDef);
            //Start
            ConnectDefList nextConnects = GetNextConnections(shapeDef);
            int count = 0;
            StringBuilder sb = new StringBuilder();
            StringBuilder nameSb = new StringBuilder();
            int sizeOfNodes = 0;
            // With no outgoing connectors, the else branch at the end emits the finished path.
            if (nextConnects.Count != 0)
            {
                foreach (ConnectDef connect in nextConnects)
                {
                    // Each connector starts from empty builders and re-appends str, so one
                    // branch's text never leaks into the next.
                    sb = new StringBuilder();
                    nameSb = new StringBuilder();

                    count++;
                    bool isAnEarlierScenario = false;
                    sizeOfNodes++;

                    // After arriving over a bidirectional connector, a plain connector (no
                    // direction, no arrows) whose ID already appears as a token in the path is
                    // skipped. Example: str "1->10->2->12->3->" reached shape 3 over bidirectional
                    // connector 12; an outgoing plain connector with ID 10 is skipped. Tokens
                    // include shape IDs as well and are compared as strings.
                    if (lastConnection.ConnectionDirection.ToString() == ConnectionDirection.Bidirectional.ToString() && connect.ConnectionDirection.ToString() == ConnectionDirection.None.ToString() && connect.ArrowAssociation.ToString() == ArrowAssociation.None.ToString())
                    {
                        string[] pathParts = str.Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
                        if (pathParts.Count() > 0)
                        {
                            if (pathParts.Contains(connect.ID.ToString()))
                            {
                                continue;
                            }
                        }
                    }

                    // Destination not yet on this path: the ordinary forward step.
                    if (!totalNodeCollection.Contains(connect.DestinationShape.ID))
                    {
                        // Fresh copies for each connector, so this branch's additions, including
                        // the destination ID the recursive call adds, don't reach the next
                        // connector of this loop.
                        cloneTotalNodeCollection = CloneTotalCollection(totalNodeCollection);
                        cloneTotalRelationCollection = CloneTotalCollection(totalRelationCollection);
                        copyOfCyclicPoints = CloneTotalCollection(cyclicPoints);
                        copyOfCyclicRelationPoints = CloneTotalCollection(cyclicRelationPoints);
                        copyOfRecursivePoints = CloneTotalCollection(recursivePoints);
                        sb.Append(str);
                        nameSb.Append(nameStr);
                        AddConnectionStep(connect, scDef, cloneTotalNodeCollection, cloneTotalRelationCollection, sb, nameSb);
                        sb.Append(connect.DestinationShape.ID.ToString()).Append("->");
                        if (!connect.DestinationShape.IsOriginalTextEmpty)
                        {
                            if (!string.IsNullOrEmpty(connect.DestinationShape.Text))
                            {
                                nameSb.Append(connect.DestinationShape.Text).Append(" > ");
                            }
                            else
                            {
                                nameSb.Append(connect.DestinationShape.Name).Append(" > ");
                            }
                        }
                        if (MoveForwardForTestCases(connect))
                        {
                            // Recursion continues from the destination with the copies; the path
                            // strings now end with the destination's ID and label.
                            PrintTestCaseChildren(connect.DestinationShape, scDef, sc, allNodes, cloneTotalNodeCollection, cloneTotalRelationCollection, copyOfCyclicPoints, copyOfCyclicRelationPoints, allCyclicPoints, copyOfRecursivePoints, sb.ToString(), nameSb.ToString(), connect);
                        }
                    }
                    else
                    {
                        // The destination is already on the path, so this connector closes a
                        // cycle; which case applies depends on its direction and arrows.
                        sb.Append(str);
                        nameSb.Append(nameStr);
                        // Recorded in the run-wide list every time, even when the connector is
                        // skipped further on.
                        allCyclicPoints.Add(connect.DestinationShape.ID);
                        // Plain connector with no direction and no arrows.
                        if (connect.ConnectionDirection.ToString() == ConnectionDirection.None.ToString() && connect.ArrowAssociation.ToString() == ArrowAssociation.None.ToString())
                        {
                            string[] pathParts = sb.ToString().Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
                            if (pathParts.Count() > 0)
                            {
                                // str always holds at least the start, a connector and the current
                                // shape, so index Count-2 exists and is the ID of the connector
                                // used to reach the current shape. For "1->10->2->" that token is
                                // "10"; this branch runs when the connector here has a different
                                // ID.
                                if (!(pathParts[pathParts.Count() - 2].Equals(connect.ID.ToString())))
                                {
                                    // A shape is re-entered at most once per path: the first time
                                    // it is added to cyclicPoints and followed, and afterwards
                                    // this connector is skipped. Adding here also changes the list
                                    // seen by later connectors of this loop.
                                    if (!cyclicPoints.Contains(connect.DestinationShape.ID))
                                    {
                                        cyclicPoints.Add(connect.DestinationShape.ID);
                                        copyOfCyclicPoints = CloneTotalCollection(cyclicPoints);
                                        AddConnectionStep(connect, scDef, cloneTotalNodeCollection, cloneTotalRelationCollection, sb, nameSb);
                                        sb.Append(connect.DestinationShape.ID.ToString()).Append("->");
                                        if (!connect.DestinationShape.IsOriginalTextEmpty)
                                        {
                                            if (!string.IsNullOrEmpty(connect.DestinationShape.Text))
                                            {
                                                nameSb.Append(connect.DestinationShape.Text).Append(" > ");
                                            }
                                            else
                                            {
                                                nameSb.Append(connect.DestinationShape.Name).Append(" > ");
                                            }
                                        }
                                        if (MoveForwardForTestCases(connect))
                                        {
                                            // This call's own node and relation lists are passed,
                                            // so IDs the callee adds are visible to later
                                            // connectors in this loop.
                                            PrintTestCaseChildren(connect.DestinationShape, scDef, sc, allNodes, totalNodeCollection, totalRelationCollection, copyOfCyclicPoints, copyOfCyclicRelationPoints, allCyclicPoints, copyOfRecursivePoints, sb.ToString(), nameSb.ToString(), connect);
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    // The connector here has the same ID as the one used to
                                    // arrive, so it would step straight back. If the current shape
                                    // still has connectors not used on this path, it is skipped so
                                    // those can be tried.
                                    ConnectDefList nextNonDirectionalConnects = GetNextNonDirectionalConnections(connect.SourceShape,totalRelationCollection);
                                    if (nextNonDirectionalConnects.Count > 0)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        // Nothing else leaves the shape, so the path is closed as
                                        // a scenario whose only step is the destination; the
                                        // strings stay as str, without the return connector.
                                        scDef = new ScenarioDef();
                                        scDef.PageID = PageDefinition.ID;
                                        scDef.PageName = PageDefinition.Name;
                                        scDef.ScenarioString = sb.ToString();
                                        scDef.ScenarioDescriptionString = nameSb.ToString();
                                        stepDef = new StepDef();
                                        stepDef.ID = connect.DestinationShape.ID;
                                        stepDef.Name = connect.DestinationShape.Name;
                                        stepDef.Text = connect.DestinationShape.Text;
                                        stepDef.Type = ObjectType.Shape;
                                        scDef.Steps.Add(stepDef);
                                        // Listed only if the path's last shape was never
                                        // re-entered anywhere in the run, as judged by
                                        // IsScenarioAdditionAllowed.
                                        bool result = IsScenarioAdditionAllowed(sb.ToString(), allCyclicPoints);
                                        if (result)
                                        {
                                            sc.Add(scDef);
                                        }
                                        cloneTotalRelationCollection.Clear();
                                        copyOfCyclicRelationPoints.Clear();
                                        continue;
                                    }                                  
                                }
                            }
                        }

                        // Bidirectional connector into a shape already on the path: it is followed
                        // once per path, as plain connectors are above.
                        if (connect.ConnectionDirection.ToString() == ConnectionDirection.Bidirectional.ToString())
                        {
                            // Copies are taken before the check so the recursive call below gets
                            // lists of its own.
                            cloneTotalNodeCollection = CloneTotalCollection(totalNodeCollection);
                            cloneTotalRelationCollection = CloneTotalCollection(totalRelationCollection);
                            if (!cyclicPoints.Contains(connect.DestinationShape.ID))
                            {
                                cyclicPoints.Add(connect.DestinationShape.ID);
                                copyOfCyclicPoints = CloneTotalCollection(cyclicPoints);
                                AddConnectionStep(connect, scDef, cloneTotalNodeCollection, cloneTotalRelationCollection, sb, nameSb);
                                sb.Append(connect.DestinationShape.ID.ToString()).Append("->");
                                if (!connect.DestinationShape.IsOriginalTextEmpty)
                                {
                                    if (!string.IsNullOrEmpty(connect.DestinationShape.Text))
                                    {
                                        nameSb.Append(connect.DestinationShape.Text).Append(" > ");
                                    }
                                    else
                                    {
                                        nameSb.Append(connect.DestinationShape.Name).Append(" > ");
                                    }
                                }
                                if (MoveForwardForTestCases(connect))
                                {
                                    PrintTestCaseChildren(connect.DestinationShape, scDef, sc, allNodes, cloneTotalNodeCollection, cloneTotalRelationCollection, copyOfCyclicPoints, copyOfCyclicRelationPoints, allCyclicPoints, copyOfRecursivePoints, sb.ToString(), nameSb.ToString(), connect);
                                }
                            }
                            else
                            {
                                // Already re-entered on this path. If the destination has outgoing
                                // connectors the connector is dropped; if it has none, the path
                                // ends here as a scenario.
                                ConnectDefList nextDestinationConnects = GetNextConnections(connect.DestinationShape);
                                if (nextDestinationConnects.Count > 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    scDef = new ScenarioDef();
                                    scDef.PageID = PageDefinition.ID;
                                    scDef.PageName = PageDefinition.Name;
                                    scDef.ScenarioString = sb.ToString();
                                    scDef.ScenarioDescriptionString = nameSb.ToString();
                                    stepDef = new StepDef();
                                    stepDef.ID = connect.DestinationShape.ID;
                                    stepDef.Name = connect.DestinationShape.Name;
                                    stepDef.Text = connect.DestinationShape.Text;
                                    stepDef.Type = ObjectType.Shape;
                                    scDef.Steps.Add(stepDef);
                                    // Unlike the plain-connector case, no
                                    // IsScenarioAdditionAllowed check is made before listing.
                                    sc.Add(scDef);

                                    copyOfCyclicPoints.Clear();
                                    continue;
                                }
                            }
                            
                        }
                        // Handled like the bidirectional case, plus the flag set below.
                        if (connect.ConnectionDirection.ToString() == ConnectionDirection.Unidirectional.ToString())
                        {
                            cloneTotalNodeCollection = CloneTotalCollection(totalNodeCollection);
                            cloneTotalRelationCollection = CloneTotalCollection(totalRelationCollection);
                            if (!cyclicPoints.Contains(connect.DestinationShape.ID))
                            {
                                cyclicPoints.Add(connect.DestinationShape.ID);
                                copyOfCyclicPoints = CloneTotalCollection(cyclicPoints);
                                AddConnectionStep(connect, scDef, cloneTotalNodeCollection, cloneTotalRelationCollection, sb, nameSb);
                                sb.Append(connect.DestinationShape.ID.ToString()).Append("->");
                                // Sets the flag on the page's ShapeDef itself, so it outlives this
                                // call and is seen by any later use of the page.
                                connect.DestinationShape.IsCyclic = true;
                                if (!connect.DestinationShape.IsOriginalTextEmpty)
                                {
                                    if (!string.IsNullOrEmpty(connect.DestinationShape.Text))
                                    {
                                        nameSb.Append(connect.DestinationShape.Text).Append(" > ");
                                    }
                                    else
                                    {
                                        nameSb.Append(connect.DestinationShape.Name).Append(" > ");
                                    }
                                }
                                if (MoveForwardForTestCases(connect))
                                {
                                    PrintTestCaseChildren(connect.DestinationShape, scDef, sc, allNodes, cloneTotalNodeCollection, cloneTotalRelationCollection, copyOfCyclicPoints, copyOfCyclicRelationPoints, allCyclicPoints, copyOfRecursivePoints, sb.ToString(), nameSb.ToString(), connect);
                                }
                            }
                            else
                            {
                                ConnectDefList nextDestinationConnects = GetNextConnections(connect.DestinationShape);
                                if (nextDestinationConnects.Count > 0)
                                {
                                    continue;
                                }
                                else
                                {
                                    scDef = new ScenarioDef();
                                    scDef.PageID = PageDefinition.ID;
                                    scDef.PageName = PageDefinition.Name;
                                    scDef.ScenarioString = sb.ToString();
                                    scDef.ScenarioDescriptionString = nameSb.ToString();
                                    stepDef = new StepDef();
                                    stepDef.ID = connect.DestinationShape.ID;
                                    stepDef.Name = connect.DestinationShape.Name;
                                    stepDef.Text = connect.DestinationShape.Text;
                                    stepDef.Type = ObjectType.Shape;
                                    scDef.Steps.Add(stepDef);
                                    sc.Add(scDef);

                                    copyOfCyclicPoints.Clear();
                                    continue;
                                }
                            }
                            
                        }
                    }
                    if(isAnEarlierScenario)
                    {
                        sc.Add(scDef);
                    }
                }
            }
            else
            {
                // Leaf: the path through shapeDef is complete, so a scenario holding only the page
                // identity and the two path strings is added. Example: "1->10->2->11->3->" with
                // description "Start > go > Check > ok > End > ".
                sb.Append(str);
                nameSb.Append(nameStr);
                scDef = new ScenarioDef();
                scDef.PageID = PageDefinition.ID;
                scDef.PageName = PageDefinition.Name;
                scDef.ScenarioString = sb.ToString();
                scDef.ScenarioDescriptionString = nameSb.ToString();
                sc.Add(scDef);
                copyOfCyclicPoints.Clear();
                cloneTotalRelationCollection.Clear();
                copyOfCyclicRelationPoints.Clear();
            }
            
        }
        /// <summary>
        /// Decides whether a path may be listed: false when its last ID is in cyclicPoints. For
        /// "1-&gt;10-&gt;2-&gt;" the last token is "2"; if shape 2 was ever re-entered, the path is
        /// rejected. An empty path or an empty list lets it through.
        /// </summary>
        private bool IsScenarioAdditionAllowed(string sb, ArrayList cyclicPoints)
        {
            bool allowAddition = true;
            string[] pathParts = sb.Split(new string[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
            if (pathParts.Count() > 0)
            {
                string lastAdded = pathParts[pathParts.Count() - 1];
                if (cyclicPoints.Count > 0)
                {
                    // int.Parse throws on a non-numeric token; the tokens here come from shape and
                    // connector IDs.
                    int lastAddedID = int.Parse(lastAdded);
                    // ArrayList.Contains uses Equals, so the boxed IDs stored earlier match this
                    // parsed int.
                    if(cyclicPoints.Contains(lastAddedID))
                    {
                        allowAddition = false;
                    }
                }
            }
            return allowAddition;
        }
        /// <summary>
        /// Gets the use case from page definition.
        /// </summary>
        /// <returns>ScenarioDefList.</returns>
        public ScenarioDefList GetUseCases()
        {
            return GetCoreUseCaseScenarios();
        }

        /// <summary>
        /// Depth-first walk that collects StepDef lists rather than path strings. The visited list
        /// is created once for the whole page, so a shape reached from any earlier start or branch
        /// is not expanded again, and cycles are never re-entered.
        /// </summary>
        private ScenarioDefList GetCoreUseCaseScenarios()
        {
            //This helper method is used to determine perfect test cases
            ScenarioDefList allScenarios = new ScenarioDefList();
            System.Collections.ArrayList totalNodeCollection = new System.Collections.ArrayList();
            System.Collections.Hashtable allNodes = new System.Collections.Hashtable();

            foreach (ShapeDef startingShape in PageDefinition.DetectStartingNodes())
            {
                ScenarioDef scDef = new ScenarioDef();
                scDef.PageID = PageDefinition.ID;
                scDef.PageName = PageDefinition.Name;
                StepDef stepDef = new StepDef();
                stepDef.ID = startingShape.ID;
                stepDef.Name = startingShape.Name;
                stepDef.Text = startingShape.Text;
                stepDef.Type = ObjectType.Shape;
                // Start shapes share this list, so a later start cannot pass through shapes an
                // earlier start has visited.
                totalNodeCollection.Add(startingShape.ID);
                scDef.Steps.Add(stepDef);
                //Start
                ConnectDefList nextConnects = GetNextConnections(startingShape);
                int count = 0;

                foreach (ConnectDef connect in nextConnects)
                {
                    count++;
                    // The first connector continues the scenario holding the start step; each
                    // further connector gets an empty scenario.
                    if (count > 1)
                    {
                        scDef = new ScenarioDef();
                        scDef.PageID = PageDefinition.ID;
                        scDef.PageName = PageDefinition.Name;
                    }
                    // A connector into an already visited shape adds no steps, but its scenario is
                    // still listed below.
                    if (!totalNodeCollection.Contains(connect.DestinationShape.ID))
                    {
                        AddConnectionStep(connect, scDef, totalNodeCollection);
                        // Only connectors with no direction or one direction, and with no arrows
                        // or an arrow at the destination, are followed; otherwise the scenario
                        // ends with the connector as its last step.
                        if (MoveForward(connect))
                        {
                            PrintUseCaseChildren(connect.DestinationShape, scDef, allScenarios, allNodes, totalNodeCollection);
                        }
                    }
                    // Every connector of a start shape yields one listed scenario, whatever
                    // happened inside its branch.
                    scDef.CreateScenarioStepString();
                    allScenarios.Add(scDef);
                }
            }
            return allScenarios;
        }

        /// <summary>
        /// Appends shapeDef to scDef and continues depth-first. The first outgoing connector
        /// extends scDef; each later one opens a new scenario holding only the steps from that
        /// connector on, which is listed once its branch returns. Reaching a visited shape finishes
        /// the scenario with that connector and shape and ends this call.
        /// </summary>
        private void PrintUseCaseChildren(ShapeDef shapeDef, ScenarioDef scDef, ScenarioDefList sc, System.Collections.Hashtable allNodes, System.Collections.ArrayList totalNodeCollection)
        {
            StepDef stepDef = new StepDef();
            stepDef.ID = shapeDef.ID;
            stepDef.Name = shapeDef.Name;
            stepDef.Text = shapeDef.Text;
            stepDef.Type = ObjectType.Shape;
            // Marks the shape in the list shared by the whole run; the use-case walk takes no
            // copies.
            totalNodeCollection.Add(shapeDef.ID);
            scDef.Steps.Add(stepDef);
            //Start 
            ConnectDefList nextConnects = GetNextConnections(shapeDef);
            int count = 0;
            foreach (ConnectDef connect in nextConnects)
            {
                count++;
                bool _gotInto = false;
                // _gotInto marks a scenario opened here, which this call must list itself; the
                // first connector's scenario is listed by a caller.
                if (count > 1)
                {
                    scDef = new ScenarioDef();
                    scDef.PageID = PageDefinition.ID;
                    scDef.PageName = PageDefinition.Name;
                    _gotInto = true;
                }
                if (!totalNodeCollection.Contains(connect.DestinationShape.ID))
                {
                    AddConnectionStep(connect, scDef, totalNodeCollection);
                    if (MoveForward(connect))
                    {
                        PrintUseCaseChildren(connect.DestinationShape, scDef, sc, allNodes, totalNodeCollection);
                    }
                }
                else
                {
                    // Cycle or merge: the connector and the already visited shape close the
                    // scenario, and the return below skips this shape's remaining connectors.
                    AddConnectionStep(connect, scDef, totalNodeCollection);
                    stepDef = new StepDef();
                    stepDef.ID = connect.DestinationShape.ID;
                    stepDef.Name = connect.DestinationShape.Name;
                    stepDef.Text = connect.DestinationShape.Text;
                    stepDef.Type = ObjectType.Shape;
                    scDef.Steps.Add(stepDef);
                    if (_gotInto)
                    {
                        scDef.CreateScenarioStepString();
                        sc.Add(scDef);
                    }
                    return;//Cyclic situation- break the loop
                }
                if (_gotInto)
                {
                    scDef.CreateScenarioStepString();
                    sc.Add(scDef);
                }
            }
        }

        /// <summary>
        /// Adds a connector step to scDef without touching any path string.
        /// </summary>
        private void AddConnectionStep(ConnectDef connect, ScenarioDef scDef, System.Collections.ArrayList totalNodeCollection)
        {
            StepDef stepDef = new StepDef();
            stepDef.ID = connect.ID;
            stepDef.Name = connect.Name;
            stepDef.Text = connect.Text;
            stepDef.Type = ObjectType.Connector;
            scDef.Steps.Add(stepDef);
        }

        /// <summary>
        /// Usage scenarios follow the test-case walk but stop at the first repeated shape and tag
        /// each result as basic or cyclic.
        /// </summary>
        public ScenarioDefList GetUsageScenarios()
        {
            return GetCoreUsageScenarios();
        }

        /// <summary>
        /// Uses the same per-start setup as GetCoreTestCaseScenarios, without the cycle-tracking
        /// lists; each start shape resets both lists.
        /// </summary>
        private ScenarioDefList GetCoreUsageScenarios()
        {
            ScenarioDefList allScenarios = new ScenarioDefList();
            System.Collections.ArrayList totalNodeCollection = new System.Collections.ArrayList();
            System.Collections.Hashtable allNodes = new System.Collections.Hashtable();
            System.Collections.ArrayList cloneTotalNodeCollection = new System.Collections.ArrayList();
            System.Collections.ArrayList totalRelationCollection = new System.Collections.ArrayList();
            System.Collections.ArrayList cloneTotalRelationCollection = new System.Collections.ArrayList();

            //This helper method is used to determine perfect test cases

            foreach (ShapeDef startingShape in PageDefinition.DetectStartingNodes())
            {
                totalNodeCollection = new System.Collections.ArrayList();
                totalRelationCollection = new System.Collections.ArrayList();
                string startShape = startingShape.ID.ToString();
                string startShapeText = string.Empty;

                if (!(string.IsNullOrEmpty(startingShape.Text)))
                {
                    startShapeText = startingShape.Text;
                }
                else
                {
                    startShapeText = startingShape.Name;
                }
                ScenarioDef scDef = new ScenarioDef();
                scDef.PageID = PageDefinition.ID;
                scDef.PageName = PageDefinition.Name;
                StepDef stepDef = new StepDef();
                stepDef.ID = startingShape.ID;
                stepDef.Name = startingShape.Name;
                stepDef.Text = startingShape.Text;
                stepDef.Type = ObjectType.Shape;
                totalNodeCollection.Add(startingShape.ID);
                scDef.Steps.Add(stepDef);
                //Start 
                ConnectDefList nextConnects = GetNextConnections(startingShape);
                int count = 0;
                foreach (ConnectDef connect in nextConnects)
                {
                    count++;

                    StringBuilder sb = new StringBuilder();
                    StringBuilder nameSb = new StringBuilder();

                    // With only the start shape visited, this skips just a self-loop on the start
                    // shape.
                    if (!totalNodeCollection.Contains(connect.DestinationShape.ID))
                    {
                        cloneTotalNodeCollection = CloneTotalCollection(totalNodeCollection);
                        cloneTotalRelationCollection = CloneTotalCollection(totalRelationCollection);
                        if (count > 1)
                        {
                            scDef = new ScenarioDef();
                            scDef.PageID = PageDefinition.ID;
                            scDef.PageName = PageDefinition.Name;
                        }
                        sb.Append(startShape).Append("->");
                        if (!startingShape.IsOriginalTextEmpty)
                        {
                            nameSb.Append(startShapeText).Append(" > ");
                        }

                        AddConnectionStep(connect, scDef, totalNodeCollection, totalRelationCollection, sb, nameSb);
                        sb.Append(connect.DestinationShape.ID).Append("->");
                        if (!connect.DestinationShape.IsOriginalTextEmpty)
                        {
                            if (!string.IsNullOrEmpty(connect.DestinationShape.Text))
                            {
                                nameSb.Append(connect.DestinationShape.Text).Append(" > ");
                            }
                            else
                            {
                                nameSb.Append(connect.DestinationShape.Name).Append(" > ");
                            }
                        }
                        // Same forward rule as the test-case walk, so bidirectional connectors and
                        // arrows at both ends are followed.
                        if (MoveForwardForTestCases(connect))
                        {
                            PrintUsageScenariosChildren(connect.DestinationShape, scDef, allScenarios, allNodes,
                            cloneTotalNodeCollection, cloneTotalRelationCollection, sb.ToString(), nameSb.ToString());
                        }
                    }
                }
            }
            return allScenarios;
        }

        /// <summary>
        /// Extends one path by shapeDef. A fresh destination is followed recursively. A destination
        /// already on the path ends the walk there with a scenario tagged Cyclic and Advanced, and
        /// a shape with no outgoing connectors ends it with one tagged Noncyclic and Basic. No
        /// shape is re-entered, so each cycle yields a scenario that stops at the repeated shape.
        /// </summary>
        private void PrintUsageScenariosChildren(ShapeDef shapeDef, ScenarioDef scDef, ScenarioDefList sc,
            System.Collections.Hashtable allNodes, System.Collections.ArrayList totalNodeCollection, System.Collections.ArrayList totalRelationCollection,
            string str, string nameStr)
        {
            StepDef stepDef = new StepDef();
            stepDef.ID = shapeDef.ID;
            stepDef.Name = shapeDef.Name;
            stepDef.Text = shapeDef.Text;
            stepDef.Type = ObjectType.Shape;
            System.Collections.ArrayList cloneTotalCollection = new System.Collections.ArrayList();
            // The caller passes its branch copy, so this mark stays on the current path.
            totalNodeCollection.Add(shapeDef.ID);
            System.Collections.ArrayList cloneTotalRelationCollection = new System.Collections.ArrayList();
            scDef.Steps.Add(stepDef);
            //Start
            ConnectDefList nextConnects = GetNextConnections(shapeDef);
            int count = 0;
            StringBuilder sb = new StringBuilder();
            StringBuilder nameSb = new StringBuilder();
            int sizeOfNodes = 0;
            if (nextConnects.Count != 0)
            {
                foreach (ConnectDef connect in nextConnects)
                {
                    sb = new StringBuilder();
                    nameSb = new StringBuilder();
                    count++;
                    bool _gotInto = false;
                    sizeOfNodes++;
                    // Fresh destination: copy the lists, extend both strings and recurse.
                    if (!totalNodeCollection.Contains(connect.DestinationShape.ID))
                    {
                        cloneTotalCollection = CloneTotalCollection(totalNodeCollection);
                        cloneTotalRelationCollection = CloneTotalCollection(totalRelationCollection);
                        sb.Append(str);
                        nameSb.Append(nameStr);
                        AddConnectionStep(connect, scDef, cloneTotalCollection, cloneTotalRelationCollection, sb, nameSb);
                        sb.Append(connect.DestinationShape.ID.ToString()).Append("->");
                        if (!connect.DestinationShape.IsOriginalTextEmpty)
                        {
                            if (!string.IsNullOrEmpty(connect.DestinationShape.Text))
                            {
                                nameSb.Append(connect.DestinationShape.Text).Append(" > ");
                            }
                            else
                            {
                                nameSb.Append(connect.DestinationShape.Name).Append(" > ");
                            }
                        }
                        if (MoveForwardForTestCases(connect))
                        {
                            PrintUsageScenariosChildren(connect.DestinationShape, scDef, sc, allNodes
                                , cloneTotalCollection, cloneTotalRelationCollection, sb.ToString(), nameSb.ToString());
                        }
                    }
                    else
                    {
                        // The destination is already on this path; none of the cases below
                        // recurses, so the path ends here.
                        sb.Append(str);
                        nameSb.Append(nameStr);
                        if (connect.ConnectionDirection.ToString() == ConnectionDirection.None.ToString() && connect.ArrowAssociation.ToString() == ArrowAssociation.None.ToString())
                        {
                            // Plain connector not yet used on this path: the path is closed with
                            // this connector and the repeated shape appended. Example: str
                            // "1->10->2->11->3->" and plain connector 12 back to shape 2 give
                            // "1->10->2->11->3->12->2->".
                            if (!totalRelationCollection.Contains(connect.ID))
                            {
                                AddConnectionStep(connect, scDef, cloneTotalCollection, cloneTotalRelationCollection, sb, nameSb);
                                sb.Append(connect.DestinationShape.ID.ToString()).Append("->");
                                if (!connect.DestinationShape.IsOriginalTextEmpty)
                                {
                                    if (!string.IsNullOrEmpty(connect.DestinationShape.Text))
                                    {
                                        nameSb.Append(connect.DestinationShape.Text).Append(" > ");
                                    }
                                    else
                                    {
                                        nameSb.Append(connect.DestinationShape.Name).Append(" > ");
                                    }
                                }
                                scDef = new ScenarioDef();
                                scDef.PageID = PageDefinition.ID;
                                scDef.PageName = PageDefinition.Name;
                                scDef.ScenarioString = sb.ToString();
                                scDef.ScenarioDescriptionString = nameSb.ToString();
                                scDef.Complexity = ScenarioComplexity.Cyclic;
                                scDef.Level = ScenarioLevel.Advanced;
                                stepDef = new StepDef();
                                stepDef.ID = connect.DestinationShape.ID;
                                stepDef.Name = connect.DestinationShape.Name;
                                stepDef.Text = connect.DestinationShape.Text;
                                stepDef.Type = ObjectType.Shape;
                                scDef.Steps.Add(stepDef);
                                sc.Add(scDef);

                                cloneTotalRelationCollection.Clear();
                                continue;
                            }
                            else
                            {
                                // Connector already used on this path, so it only leads back: it
                                // is skipped while the current shape still has unused connectors;
                                // otherwise the path is closed without appending it.
                                ConnectDefList nextNonDirectionalConnects = GetNextNonDirectionalConnections(connect.SourceShape, totalRelationCollection);
                                
                                if (nextNonDirectionalConnects.Count>0)
                                {
                                    continue;
                                }
                                scDef = new ScenarioDef();
                                scDef.PageID = PageDefinition.ID;
                                scDef.PageName = PageDefinition.Name;
                                scDef.ScenarioString = sb.ToString();
                                scDef.ScenarioDescriptionString = nameSb.ToString();
                                scDef.Complexity = ScenarioComplexity.Cyclic;
                                scDef.Level = ScenarioLevel.Advanced;
                                stepDef = new StepDef();
                                stepDef.ID = connect.DestinationShape.ID;
                                stepDef.Name = connect.DestinationShape.Name;
                                stepDef.Text = connect.DestinationShape.Text;
                                stepDef.Type = ObjectType.Shape;
                                scDef.Steps.Add(stepDef);
                                sc.Add(scDef);

                                cloneTotalRelationCollection.Clear();
                                continue;
                            }
                            
                        }
                        // A one-way connector back into the path yields a cyclic scenario that
                        // ends at the repeated shape.
                        if (connect.ConnectionDirection.ToString() == ConnectionDirection.Unidirectional.ToString())
                        {
                            AddConnectionStep(connect, scDef, cloneTotalCollection, cloneTotalRelationCollection, sb, nameSb);
                            sb.Append(connect.DestinationShape.ID.ToString()).Append("->");
                            if (!connect.DestinationShape.IsOriginalTextEmpty)
                            {
                                if (!string.IsNullOrEmpty(connect.DestinationShape.Text))
                                {
                                    nameSb.Append(connect.DestinationShape.Text).Append(" > ");
                                }
                                else
                                {
                                    nameSb.Append(connect.DestinationShape.Name).Append(" > ");
                                }
                            }
                            scDef = new ScenarioDef();
                            scDef.PageID = PageDefinition.ID;
                            scDef.PageName = PageDefinition.Name;
                            scDef.ScenarioString = sb.ToString();
                            scDef.ScenarioDescriptionString = nameSb.ToString();
                            scDef.Complexity = ScenarioComplexity.Cyclic;
                            scDef.Level = ScenarioLevel.Advanced;
                            stepDef = new StepDef();
                            stepDef.ID = connect.DestinationShape.ID;
                            stepDef.Name = connect.DestinationShape.Name;
                            stepDef.Text = connect.DestinationShape.Text;
                            stepDef.Type = ObjectType.Shape;
                            scDef.Steps.Add(stepDef);
                            sc.Add(scDef);
                        }
                        // Same as the unidirectional case; the two direction tests exclude each
                        // other, so at most one of them adds a scenario for a connector.
                        if (connect.ConnectionDirection.ToString() == ConnectionDirection.Bidirectional.ToString())
                        {
                            AddConnectionStep(connect, scDef, cloneTotalCollection, cloneTotalRelationCollection, sb, nameSb);
                            sb.Append(connect.DestinationShape.ID.ToString()).Append("->");
                            if (!connect.DestinationShape.IsOriginalTextEmpty)
                            {
                                if (!string.IsNullOrEmpty(connect.DestinationShape.Text))
                                {
                                    nameSb.Append(connect.DestinationShape.Text).Append(" > ");
                                }
                                else
                                {
                                    nameSb.Append(connect.DestinationShape.Name).Append(" > ");
                                }
                            }
                            scDef = new ScenarioDef();
                            scDef.PageID = PageDefinition.ID;
                            scDef.PageName = PageDefinition.Name;
                            scDef.ScenarioString = sb.ToString();
                            scDef.ScenarioDescriptionString = nameSb.ToString();
                            scDef.Complexity = ScenarioComplexity.Cyclic;
                            scDef.Level = ScenarioLevel.Advanced;
                            stepDef = new StepDef();
                            stepDef.ID = connect.DestinationShape.ID;
                            stepDef.Name = connect.DestinationShape.Name;
                            stepDef.Text = connect.DestinationShape.Text;
                            stepDef.Type = ObjectType.Shape;
                            scDef.Steps.Add(stepDef);
                            sc.Add(scDef);
                        }
                    }
                    if (_gotInto)
                    {
                        sc.Add(scDef);
                    }
                }
            }
            else
            {
                // Leaf of a path that met no repeated shape, hence Noncyclic and Basic.
                sb.Append(str);
                nameSb.Append(nameStr);
                scDef = new ScenarioDef();
                scDef.PageID = PageDefinition.ID;
                scDef.PageName = PageDefinition.Name;
                scDef.ScenarioString = sb.ToString();
                scDef.ScenarioDescriptionString = nameSb.ToString();
                scDef.Complexity = ScenarioComplexity.Noncyclic;
                scDef.Level = ScenarioLevel.Basic;
                sc.Add(scDef);
                cloneTotalRelationCollection.Clear();
            }
            
        }

        /// <summary>
        /// Forward rule for the use-case walk: the direction must be None or Unidirectional and the
        /// arrow None or Destination; bidirectional connectors and any other arrow setting stop the
        /// walk. Direction is compared by enum name, the arrow by value.
        /// </summary>
        private bool MoveForward(ConnectDef connect)
        {
            bool moveForward = false;
            if (((connect.ConnectionDirection.ToString() == ConnectionDirection.None.ToString()) ||
                (connect.ConnectionDirection.ToString() == ConnectionDirection.Unidirectional.ToString())))
            {
                if (connect.ArrowAssociation == ArrowAssociation.None || connect.ArrowAssociation == ArrowAssociation.Destination)
                {
                    moveForward = true;
                }
            }
            return moveForward;
        }
        /// <summary>
        /// Wider forward rule for the test-case and usage walks: it also accepts the Bidirectional
        /// direction and arrows at Both ends.
        /// </summary>
        private bool MoveForwardForTestCases(ConnectDef connect)
        {
            bool moveForward = false;
            if (((connect.ConnectionDirection.ToString() == ConnectionDirection.None.ToString()) ||
                (connect.ConnectionDirection.ToString() == ConnectionDirection.Unidirectional.ToString())
                || (connect.ConnectionDirection.ToString() == ConnectionDirection.Bidirectional.ToString())))
            {
                if (connect.ArrowAssociation == ArrowAssociation.None || connect.ArrowAssociation == ArrowAssociation.Destination
                    || connect.ArrowAssociation == ArrowAssociation.Both)
                {
                    moveForward = true;
                }
            }
            return moveForward;
        }
        /// <summary>
        /// Full scan returning every page connector whose source shape has this shape's ID, in
        /// Connects order; an empty list makes the shape a path end.
        /// </summary>
        private ConnectDefList GetNextConnections(ShapeDef shapeDef)
        {
            ConnectDefList connects = new ConnectDefList();
            foreach (ConnectDef connect in PageDefinition.Connects)
            {
                if (connect.SourceShape.ID == shapeDef.ID)
                {
                    connects.Add(connect);
                }
            }
            return connects;
        }
        /// <summary>
        /// Copies a list of boxed ints into a new ArrayList, so adding to the copy leaves the
        /// source unchanged. An element that isn't a boxed int makes the cast throw
        /// InvalidCastException; an empty list gives an empty copy.
        /// </summary>
        private System.Collections.ArrayList CloneTotalCollection(System.Collections.ArrayList totalNodeCollection)
        {
            System.Collections.ArrayList newArray = new System.Collections.ArrayList();
            for (int counter = 0; counter < totalNodeCollection.Count; counter++)
            {
                int tempInt = (int)totalNodeCollection[counter];
                newArray.Add(tempInt);
            }
            return newArray;
        }

        /// <summary>
        /// Returns the shape's outgoing connectors whose IDs are not in totalRelationCollection,
        /// meaning those not yet used on the path. Direction is not examined, and both callers use
        /// only the count.
        /// </summary>
        private ConnectDefList GetNextNonDirectionalConnections(ShapeDef shapeDef, System.Collections.ArrayList totalRelationCollection)
        {
            ConnectDefList connects = new ConnectDefList();
            foreach (ConnectDef connect in PageDefinition.Connects)
            {
                if (connect.SourceShape.ID == shapeDef.ID && !totalRelationCollection.Contains(connect.ID))
                {
                    connects.Add(connect);
                }
            }
            return connects;
        }
        /// <summary>
        /// Adds a connector step and extends the path state: the ID plus "-&gt;" goes on sb, the ID
        /// into totalRelationCollection and a label onto nameSb. Example: connector 7 with empty
        /// Text and Name "Yes" appends "7-&gt;" and "Yes &gt; ".
        /// </summary>
        private void AddConnectionStep(ConnectDef connect, ScenarioDef scDef, System.Collections.ArrayList totalNodeCollection, System.Collections.ArrayList totalRelationCollection,
            System.Text.StringBuilder sb, System.Text.StringBuilder nameSb)
        {
            StepDef stepDef = new StepDef();
            stepDef.ID = connect.ID;
            stepDef.Name = connect.Name;
            stepDef.Text = connect.Text;
            stepDef.Type = ObjectType.Connector;
            sb.Append(connect.ID.ToString()).Append("->");
            totalRelationCollection.Add(connect.ID);
            // IsOriginalTextEmpty suppresses the label entirely; otherwise Text is used, falling
            // back to Name when Text is empty.
            if (!connect.IsOriginalTextEmpty)
            {
                if (!string.IsNullOrEmpty(connect.Text))
                {
                    nameSb.Append(connect.Text).Append(" > ");
                }
                else
                {
                    nameSb.Append(connect.Name).Append(" > ");
                }
            }
            scDef.Steps.Add(stepDef);
        }

        /// <summary>
        /// Adds a connector step and appends its ID followed by " &gt; ", a separator that differs
        /// from the "-&gt;" used in the path strings elsewhere in this class.
        /// </summary>
        private void AddConnectionStep(ConnectDef connect, ScenarioDef scDef, System.Collections.ArrayList totalNodeCollection, System.Text.StringBuilder sb)
        {
            StepDef stepDef = new StepDef();
            stepDef.ID = connect.ID;
            stepDef.Name = connect.Name;
            stepDef.Text = connect.Text;
            stepDef.Type = ObjectType.Connector;
            sb.Append(connect.ID.ToString()).Append(" > ");

            scDef.Steps.Add(stepDef);
        }
    }
}
