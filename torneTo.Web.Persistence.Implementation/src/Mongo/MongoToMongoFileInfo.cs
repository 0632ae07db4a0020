/*
 * Carries one file's project, team and file identifiers, its content stream and its file type,
 * plus a list type for passing several such records together.
 */
using System;
using torneTo.Web.Common;
using System.Collections.Generic;
using System.IO;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    public class MongoToMongoFileInfo
    {
        public Guid ProjectId { get; set; }
        public Guid TeamId { get; set; }
        public Guid FileId { get; set; }
        public Stream FileContent { get; set; }
        public FileType Type { get; set; }
    }

    public class MongoToMongoFileInfoCollection : List<MongoToMongoFileInfo>
    {
    }
}
