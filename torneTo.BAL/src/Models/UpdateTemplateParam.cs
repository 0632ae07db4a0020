namespace torneTo.BAL.Models
{
    /// <summary>
    /// Kind of template a file belongs to: work item templates, smart-report templates, uploaded
    /// Word and Excel templates, and company templates.
    /// </summary>
    public enum TemplateType
    {
        itemtemplate,
        smartreports,
        uploadedwordtemplate,
        uploadedexceltemplate,
        Company
    }

    /// <summary>
    /// A move, rename, delete or restore of a template file or folder: which item (file name, type,
    /// server paths), its scope and whether it is a folder or a meta template.
    /// </summary>
    public class UpdateTemplateParam
    {
        public string FileName { get; set; }

        public string FileType { get; set; }

        public TemplateType TemplateType { get; set; }

        public bool IsMetaTemplate { get; set; }

        public bool IsFolder { get; set; }

        public string RelServerPath { get; set; }

        public string ParentFolderPath { get; set; }

        public string NewFileName { get; set; }

        public string RestoreRelServerPath { get; set; }

        public string TempFileGuid { get; set; }

        public string ComponentName { get; set; }

        public bool DirPathWithComponentName { get; set; }
    }
}
