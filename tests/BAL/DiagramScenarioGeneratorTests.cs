/*
 * Checks how DiagramScenarioGenerator turns a hand-built page of shapes and connectors into
 * scenarios. GetTestCases should give one case for each path from the start shape to an end shape,
 * described by the shape texts. GetUseCases should give step strings made of shape and connector
 * ids. Each test builds its PageDef with the Connect helper and reads the generator's output in
 * list order.
 */
using System.Linq;
using torneTo.BAL;
using Xunit;

namespace torneTo.Tests.BAL
{
    public class DiagramScenarioGeneratorTests
    {
        /// <summary>
        /// Builds a one-way connector with its arrow at the destination and empty text, so the
        /// descriptions show only the shape texts.
        /// </summary>
        private static ConnectDef Connect(int id, ShapeDef from, ShapeDef to)
        {
            return new ConnectDef { ID = id, Name = "c" + id, Text = string.Empty, SourceShape = from, DestinationShape = to, ConnectionDirection = ConnectionDirection.Unidirectional, ArrowAssociation = ArrowAssociation.Destination, IsOriginalTextEmpty = true };
        }

        [Fact]
        public void BranchingDiagramGivesOneTestCasePerPath()
        {
            var start = new ShapeDef { ID = 1, Name = "s1", Text = "Start" };
            var check = new ShapeDef { ID = 2, Name = "s2", Text = "Check" };
            var accept = new ShapeDef { ID = 3, Name = "s3", Text = "Accept" };
            var reject = new ShapeDef { ID = 4, Name = "s4", Text = "Reject" };
            var page = new PageDef { ID = 7, Name = "Order", Shapes = new ShapeDefList { start, check, accept, reject },
                Connects = new ConnectDefList { Connect(10, start, check), Connect(11, check, accept), Connect(12, check, reject) } };

            // Start leads to Check, which splits into Accept and Reject, so two paths are
            // expected, in the order of connectors 11 and 12. Each description ends with a
            // trailing "> " separator.
            ScenarioDefList cases = new DiagramScenarioGenerator(page).GetTestCases();

            Assert.Equal(2, cases.Count);
            Assert.Equal("Start > Check > Accept > ", cases[0].ScenarioDescriptionString);
            Assert.Equal("Start > Check > Reject > ", cases[1].ScenarioDescriptionString);
        }

        [Fact]
        public void StartShapeSentWithEmptyIncomingPointsStillStartsThePath()
        {
            // The start shape has an empty IncomingPoints array rather than none, and it is still
            // expected to begin the only path.
            var start = new ShapeDef { ID = 1, Name = "s1", Text = "Start", IncomingPoints = new int[0], OutgoingPoints = new[] { 10 } };
            var end = new ShapeDef { ID = 2, Name = "s2", Text = "End", IncomingPoints = new[] { 10 }, OutgoingPoints = new int[0] };
            var page = new PageDef { ID = 8, Name = "Login", Shapes = new ShapeDefList { start, end }, Connects = new ConnectDefList { Connect(10, start, end) } };

            ScenarioDefList cases = new DiagramScenarioGenerator(page).GetTestCases();

            Assert.Equal("Start > End > ", Assert.Single(cases).ScenarioDescriptionString);
        }

        [Fact]
        public void BranchReachingAVisitedShapeKeepsItsUseCase()
        {
            var start = new ShapeDef { ID = 1, Name = "s1", Text = "Start" };
            var check = new ShapeDef { ID = 2, Name = "s2", Text = "Check" };
            var review = new ShapeDef { ID = 3, Name = "s3", Text = "Review" };
            var done = new ShapeDef { ID = 4, Name = "s4", Text = "Done" };
            var page = new PageDef { ID = 7, Name = "Order", Shapes = new ShapeDefList { start, check, review, done },
                Connects = new ConnectDefList { Connect(10, start, check), Connect(11, check, review), Connect(12, review, done), Connect(13, check, done) } };

            ScenarioDefList cases = new DiagramScenarioGenerator(page).GetUseCases();

            // The branch from Check through connector 13 reaches Done, which the longer path also
            // visits. That branch is kept as the short step string "13->4", connector then shape,
            // and is listed before the full path "1->10->2->11->3->12->4", where shape and
            // connector ids alternate.
            Assert.Equal(new[] { "13->4", "1->10->2->11->3->12->4" }, cases.Select(c => c.ScenarioStepString));
        }
    }
}
