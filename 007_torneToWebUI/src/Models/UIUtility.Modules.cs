using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using torneTo.Web.Common;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// The file kind (FileType name) that each component keeps on the server, and the way back.
    /// </summary>
    public static partial class UIUtility
    {
        private static readonly Dictionary<string, FileType> ComponentFileTypes = new Dictionary<string, FileType>(System.StringComparer.OrdinalIgnoreCase)
        {
            { ComponentName.torneToWebBaseline.ToString(), FileType.Baselining },
            { ComponentName.torneToWebSimulation.ToString(), FileType.Simulation },
            { ComponentName.torneToWebUsecase.ToString(), FileType.Usecase },
            { ComponentName.torneToWebTraceability.ToString(), FileType.Traceability },
            { ComponentName.torneToWebReviewManagement.ToString(), FileType.ReviewManagement },
            { ComponentName.torneToWebModel.ToString(), FileType.Diagram },
            { ComponentName.torneToVstsQueriesSmartReport.ToString(), FileType.VstsQueriesSmartReport },
            { ComponentName.torneToVstsBacklogsSmartReport.ToString(), FileType.VstsBacklogsSmartReport },
            { ComponentName.torneToVstsTestPlanSmartReport.ToString(), FileType.VstsTestPlanSmartReport },
            { ComponentName.torneToWebQWizard.ToString(), FileType.QWizard },
            { ComponentName.torneToWebReporting.ToString(), FileType.Reporting },
            { ComponentName.torneToWebSmartNote.ToString(), FileType.SmartNote },
            { ComponentName.torneToWebSmartDocs.ToString(), FileType.SmartDocs },
            { ComponentName.torneToWebAliceBot.ToString(), FileType.AliceBot },
            { ComponentName.torneToWebVersionPackages.ToString(), FileType.VariantManagement }
        };

        /// <summary>The component's work-item hooks; null when it has none.</summary>
        public static IWIManagment GetWIManagementComponent(string componentName, ControllerContext controllerContext) => GetComponent<IWIManagment>(componentName, controllerContext);

        /// <summary>The FileType name of the component's files; empty for an unknown component.</summary>
        public static string GetFileTypesByComponent(string componentName)
        {
            FileType fileType;
            return componentName != null && ComponentFileTypes.TryGetValue(componentName, out fileType) ? fileType.ToString() : string.Empty;
        }

        /// <summary>The component whose files are of this kind; empty when none is.</summary>
        public static string GetComponentNameByFileType(FileType fileType)
        {
            return ComponentFileTypes.Where(x => x.Value == fileType).Select(x => x.Key).FirstOrDefault() ?? string.Empty;
        }
    }
}
