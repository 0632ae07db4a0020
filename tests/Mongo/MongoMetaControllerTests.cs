/*
 * Uses two controllers on the same fresh collection: one typed on the whole MetaFile<string>, the
 * other on the model string. Together they add, update, soft-delete and then delete a meta file.
 */
using System;
using System.Collections.Generic;
using Integration.Mongo.MongoMeta;
using torneTo.Web.Common;
using torneTo.Web.Common.Mongo;
using Xunit;

namespace torneTo.Tests.Mongo
{
    public class MongoMetaControllerTests
    {
        [Fact]
        public void MetaFileModelIsUpdatedInItsProjectAndDeleted()
        {
            string collection = "MetaTests" + Guid.NewGuid().ToString("N");
            Guid project = Guid.NewGuid(), fileId = Guid.NewGuid();
            var files = new MongoMetaController<MetaFile<string>>(collection);
            var models = new MongoMetaController<string>(collection);

            files.AddMetaFile(new MetaFile<string> { FileId = fileId, ProjectId = project, MetaModel = "first" }, false);
            // An update under another project id fails, because the file is matched within its own
            // project.
            Assert.Equal(OperationStatusTypes.Failed, models.UpdateMetaFile(Guid.NewGuid(), fileId, "other project", null).OperationStatus);
            // The model-typed controller replaces the MetaModel of the stored file, which the
            // file-typed controller then reads back.
            Assert.Equal(OperationStatusTypes.Success, models.UpdateMetaFile(project, fileId, "second", null).OperationStatus);
            Assert.Equal("second", ((MetaFile<string>)files.GetMetaFile(project, fileId).Tag).MetaModel);

            // With true, the file is only marked isDeleted and can still be read. With false, it
            // is removed and the lookup fails.
            files.DeleteMetaFile(project, new List<Guid> { fileId }, true);
            Assert.True(((MetaFile<string>)files.GetMetaFile(project, fileId).Tag).isDeleted);
            files.DeleteMetaFile(project, new List<Guid> { fileId }, false);
            Assert.Equal(OperationStatusTypes.Failed, files.GetMetaFile(project, fileId).OperationStatus);
        }
    }
}
