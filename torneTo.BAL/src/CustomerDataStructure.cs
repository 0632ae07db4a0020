/*
 * Models a flow diagram as data contracts: a page holds shapes and the connects that join a source
 * shape to a destination shape, and the list types give those collections their serialized names.
 * PageDef walks its own Shapes and Connects to pick start nodes and end nodes, and caches each
 * result in a field that every call rebuilds. Start nodes are shapes nothing points to that lead
 * out through a one-way connect; end nodes are shapes with no outgoing points. ScenarioDef holds
 * an ordered StepDef list and joins step ids or texts into "->"-separated strings. Shapes and
 * Connects must be set before detection runs.
 */
namespace torneTo.BAL
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The names "connects" and "shapes" are the same as the member names PageDef gives these
    /// lists.
    /// </summary>
    [CollectionDataContract(Name = "connects", Namespace = "")]
    public class ConnectDefList : List<ConnectDef>
    { }

    [CollectionDataContract(Name = "ScenarioDefList", Namespace = "")]
    public class ScenarioDefList : List<ScenarioDef>
    { }

    [CollectionDataContract(Name = "shapes", Namespace = "")]
    public class ShapeDefList : List<ShapeDef>
    { }

    [CollectionDataContract(Name = "StepDefList", Namespace = "")]
    public class StepDefList : List<StepDef>
    { }

    /// <summary>
    /// One edge of the diagram. Both ends are full ShapeDef objects, but PageDef compares only
    /// their ID values, so both ends must be set before detection runs.
    /// </summary>
    [DataContract(Name = "connectDef", Namespace = "")]
    public class ConnectDef
    {
        [DataMember(Name = "destinationShape")]
        public ShapeDef DestinationShape { get; set; }

        [DataMember(Name = "sourceShape")]
        public ShapeDef SourceShape { get; set; }

        [DataMember(Name = "id")]
        public int ID { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "connectionDirection")]
        public ConnectionDirection ConnectionDirection { get; set; }

        [DataMember(Name = "arrowAssociation")]
        public ArrowAssociation ArrowAssociation { get; set; }

        [DataMember(Name = "isOriginalTextEmpty")]
        public bool IsOriginalTextEmpty { get; set; }
    }

    public class DiagramConstants
    {
        /// <summary>
        /// Denotes the simple separator used to form scenario string
        /// </summary>
        public const string STEP_SEPARATOR = "->";

        /// <summary>
        /// Denotes the separator used to form scenario name
        /// </summary>
        public const string SEPARATOR = " > ";

        public const string DOT = ".";
    }

    [DataContract(Name = "pageDef", Namespace = "")]
    public class PageDef
    {
        /// <summary>
        /// Holds the result of the last DetectStartingNodes call, and endNodes below holds the last
        /// DetectEndNodes result. Neither has a DataMember, so serialization leaves them out.
        /// </summary>
        private ShapeDefList startNodes;

        [DataMember(Name = "id")]
        public int ID { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "shapes")]
        public ShapeDefList Shapes { get; set; }

        [DataMember(Name = "connects")]
        public ConnectDefList Connects { get; set; }

        private ShapeDefList endNodes;

        /// <summary>
        /// A shape is a start node when it has no incoming points, at least one connect leaves it
        /// as a unidirectional arrow toward its destination, and no connect anywhere names it as
        /// destination. Example: shapes 1 and 2 with one such connect from 1 to 2 give [1]; adding
        /// any connect from 2 to 1 leaves the list empty.
        /// </summary>
        public ShapeDefList DetectStartingNodes()
        {
            // Ids already added, so a shape with several qualifying connects appears once;
            // ArrayList.Contains compares the boxed int ids by value.
            ArrayList addedShapeIds = new ArrayList();
            // A new list on each call, so a list returned earlier is not changed by a later call.
            this.startNodes = new ShapeDefList();
            foreach (ShapeDef shape in this.Shapes)
            {
                // A null IncomingPoints counts the same as an empty one.
                if (shape.IncomingPoints == null || shape.IncomingPoints.Length == 0)
                {
                    foreach (ConnectDef connect in this.Connects)
                    {
                        // The pointed-to test rescans every connect for each candidate connect, so
                        // the cost grows with the square of the connect count.
                        if (((connect.SourceShape.ID == shape.ID) && 
                            (connect.ArrowAssociation == ArrowAssociation.Destination)) && 
                            (connect.ConnectionDirection == ConnectionDirection.Unidirectional) && 
                            (!this.RelationPointingToStartNode(shape.ID) && !addedShapeIds.Contains(shape.ID)))
                        {
                            addedShapeIds.Add(shape.ID);
                            this.startNodes.Add(shape);
                        }
                    }
                }
            }
            return this.startNodes;
        }

        /// <summary>
        /// Returns true when any connect has the given id as its destination; scanning on after a
        /// match changes only the cost, not the result.
        /// </summary>
        private bool RelationPointingToStartNode(int id)
        {
            bool isPointedTo = false;
            foreach (ConnectDef connect in this.Connects)
            {
                if (connect.DestinationShape.ID == id)
                {
                    isPointedTo = true;
                }
            }
            return isPointedTo;
        }

        /// <summary>
        /// Keeps shapes whose OutgoingPoints array is empty, once per id. OutgoingPoints must be
        /// non-null on every shape, because Count() needs a source; the null case is not treated as
        /// empty here the way the start check treats it.
        /// </summary>
        public ShapeDefList DetectEndNodes()
        {
            ArrayList addedShapeIds = new ArrayList();
            this.endNodes = new ShapeDefList();
            foreach (ShapeDef shape in this.Shapes)
            {
                // When two shapes share an ID, only the first in Shapes order is kept.
                if ((shape.OutgoingPoints.Count() == 0) && !addedShapeIds.Contains(shape.ID))
                {
                    addedShapeIds.Add(shape.ID);
                    this.endNodes.Add(shape);
                }
            }
            return this.endNodes;
        }

        public void ManipulateEndNodes()
        {
            // Runs start detection first, which also refreshes the startNodes field.
            ShapeDefList startShapes = this.DetectStartingNodes();
            // Gathers each connect whose source is a start shape, once per matching start shape.
            ConnectDefList startConnects = new ConnectDefList();
            foreach (ShapeDef startShape in startShapes)
            {
                foreach (ConnectDef connect in this.Connects)
                {
                    if (connect.SourceShape.ID == startShape.ID)
                    {
                        startConnects.Add(connect);
                    }
                }
            }
            foreach (ConnectDef startConnect in startConnects)
            {
                foreach (ShapeDef shape in this.Shapes)
                {
                    int destinationId = startConnect.DestinationShape.ID;
                    int shapeId = shape.ID;
                }
            }
        }
    }

    /// <summary>
    /// Only ScenarioStepString and ScenarioString carry DataMember, so a data-contract serializer
    /// writes just those two and leaves every other property at its default when reading.
    /// </summary>
    [DataContract(Name = "scenarioDef", Namespace = "")]
    public class ScenarioDef
    {
        /// <summary>
        /// The initializer gives a new instance an empty list, but DataContractSerializer creates
        /// instances without running field initializers, so Steps is null on a deserialized
        /// instance until it is set.
        /// </summary>
        private StepDefList _steps = new StepDefList();

        public string ScenarioName { get; set; }

        public StepDefList Steps
        {
            get
            {
                return this._steps;
            }
            set
            {
                this._steps = value;
            }
        }

        public string Description { get; set; }

        public int ID { get; set; }

        public int PageID { get; set; }

        public string PageName { get; set; }

        public ScenarioLevel Level { get; set; }

        public ScenarioComplexity Complexity { get; set; }

        [DataMember(Name = "scenarioStepString")]
        public string ScenarioStepString { get; set; }

        public string ScenarioNarrationString { get; set; }

        [DataMember(Name = "scenarioString")]
        public string ScenarioString { get; set; }

        public string ScenarioDescriptionString { get; set; }

        /// <summary>
        /// Appends each step ID plus "-&gt;" to the current value, then cuts the trailing
        /// separator. Example: steps 3 and 5 from a null start give "3-&gt;5-&gt;", LastIndexOf
        /// finds 4, and the result is "3-&gt;5". The value is not cleared first, so a second call
        /// appends to the first result.
        /// </summary>
        public void CreateScenarioStepString()
        {
            foreach (StepDef step in this.Steps)
            {
                this.ScenarioStepString = this.ScenarioStepString + step.ID + "->";
            }
            int index = this.ScenarioStepString.LastIndexOf("->", StringComparison.CurrentCulture);
            // With one step, "7->" trims to "7"; a string whose only separator sits at position 0
            // is left as it is.
            if (index > 0)
            {
                this.ScenarioStepString = this.ScenarioStepString.Substring(0, index);
            }
        }

        /// <summary>
        /// Joins the steps the same way as CreateScenarioStepString but uses each step's Text, or
        /// its Name when Text is null or empty; the literal "-&gt;" equals
        /// DiagramConstants.STEP_SEPARATOR.
        /// </summary>
        private void CreateScenarioNarrationString()
        {
            foreach (StepDef step in this.Steps)
            {
                if (!string.IsNullOrEmpty(step.Text))
                {
                    this.ScenarioNarrationString = this.ScenarioNarrationString + step.Text + "->";
                }
                else
                {
                    this.ScenarioNarrationString = this.ScenarioNarrationString + step.Name + "->";
                }
            }
            int index = this.ScenarioNarrationString.LastIndexOf("->", StringComparison.CurrentCulture);
            if (index > 0)
            {
                this.ScenarioNarrationString = this.ScenarioNarrationString.Substring(0, index);
            }
        }

        /// <summary>
        /// Example: PageName "Home" and ScenarioString "a" give "Home - [ a ]"; a null part joins
        /// as empty.
        /// </summary>
        private void CreateScenarioName()
        {
            this.ScenarioName = this.PageName + " - [ " + this.ScenarioString + " ]";
        }
    }

    /// <summary>
    /// A diagram node. In the code here, PageDef reads IncomingPoints and OutgoingPoints only to
    /// test whether they are empty. IsCyclic has no DataMember, so it is not serialized.
    /// </summary>
    [DataContract(Name = "shapeDef", Namespace = "")]
    public class ShapeDef
    {
        [DataMember(Name = "id")]
        public int ID { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "incomingPoints")]
        public int[] IncomingPoints { get; set; }

        [DataMember(Name = "outgoingPoints")]
        public int[] OutgoingPoints { get; set; }

        [DataMember(Name = "isOriginalTextEmpty")]
        public bool IsOriginalTextEmpty { get; set; }

        public bool IsCyclic { get; set; }
    }

    /// <summary>
    /// Plain class with no data contract. ScenarioDef uses ID for the step string, and Text or else
    /// Name for the narration.
    /// </summary>
    public class StepDef
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public ObjectType Type { get; set; }

        public string Text { get; set; }
    }
}
