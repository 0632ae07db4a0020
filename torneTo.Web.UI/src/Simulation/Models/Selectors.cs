namespace  torneTo.Web.UI.Simulation.Models {
    /// <summary>
    /// Extension is an array, so several extensions can be matched at once.
    /// </summary>
    public class Selectors {
        public string Url { get; set; }
        public string[] Extension { get; set; }
        public bool IsHierArchy { get; set; }
        public bool IsAbsolutePath { get; set; }
    }
}
