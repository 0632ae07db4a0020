/*
 * Checks that a generic Mongo search over the "Files" collection filters stored files by a list of
 * search parts, where parameter clauses alternate with operators between clauses, and that a
 * projection fills only the named fields. Two files are stored under one project folder through
 * the source controller. They are then searched with a project-equality clause joined by And to a
 * name-in-list clause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Integration.Mongo.Search;
using Integration.Mongo.SourceControl;
using torneTo.Web.Common;
using torneTo.Web.Common.Mongo;
using Xunit;

namespace torneTo.Tests.Mongo
{
    public class MongoSearchControllerTests
    {
        [Fact]
        public void SearchPartsSelectAndProjectStoredFiles()
        {
            Guid project = Guid.NewGuid();
            var source = new MongoSourceController(new TfsUserInfo { AccountName = "carol" }, project);
            var root = (Folder)source.CreateFolder("P", null).Tag;
            source.AddFile("a.txt", new byte[] { 1 }, root);
            source.AddFile("b.txt", new byte[] { 2 }, root);
            // Only a.txt both belongs to the project and appears in the In list; c.txt was never
            // stored, so exactly one result is expected.
            var parts = new List<ISearchPart>
            {
                new SearchParam { Name = "ProjectId", Operator = OperatorInParam.Equal, Value = project, TypeofValue = typeof(Guid) },
                new SearchOperator { OperatorBtwClauses = OperatorBtwClause.And },
                new SearchParam { Name = "Name", Operator = OperatorInParam.In, Value = new List<string> { "a.txt", "c.txt" }, TypeofValue = typeof(List<string>) }
            };
            var search = new MongoSearchController<File>("Files");

            Assert.Equal("a.txt", search.Search(parts).Single().Name);
            File projected = search.SearchAndProject(parts, new List<string> { "Name" }, false).Single();
            Assert.Equal("a.txt", projected.Name);
            // Only Name is projected, so FileContentId comes back at its default, Guid.Empty.
            Assert.Equal(Guid.Empty, projected.FileContentId);
        }
    }
}
