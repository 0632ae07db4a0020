/*
 * Registers the Simulation MVC area with two routes. Both default to the FormJS controller's Index
 * action and look for controllers only in the Simulation controllers namespace.
 */
using System.Web.Mvc;

namespace torneTo.Web.UI.Areas.Simulation
{
    public class SimulationAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get
            {
                // This name must match the area value in both route defaults.
                return "Simulation";
            }
        }

        /// <summary>
        /// Order matters: the fixed module path also fits the general pattern, as controller
        /// Simulation and action Simulation, so it must be mapped first to reach FormJS Index.
        /// </summary>
        public override void RegisterArea(AreaRegistrationContext context)
        {
            // The extension host opens the module at /Simulation/Simulation/Simulation (VSOTorneTo4TFSController.AdminPagesAndHostHooks).
            context.MapRoute(
                "Simulation_module",
                "Simulation/Simulation/Simulation",
                new { area = "Simulation", controller = "FormJS", action = "Index" },
                new string[] { "torneTo.Web.UI.Simulation.Controllers" }
            );
            // The simulation module is FormJS (views under ~/Areas/Simulation/Views/FormJS); only its namespace is matched.
            context.MapRoute(
                "Simulation_default",
                "Simulation/{controller}/{action}/{id}",
                new { area = "Simulation", controller = "FormJS", action = "Index", id = UrlParameter.Optional },
                new string[] { "torneTo.Web.UI.Simulation.Controllers" }
            );
        }
    }
}
