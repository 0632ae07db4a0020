namespace SFUtility
{
    /// <summary>Diagram file helpers.</summary>
    public class SFDiagramAPI
    {
        /// <summary>Content of a new, empty diagram file: no shapes and no connectors.</summary>
        public string GetDiagramBlankTemplateData()
        {
            return "{\"nodes\":[],\"connectors\":[]}";
        }
    }
}
