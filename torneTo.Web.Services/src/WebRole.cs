/*
 * Prepares an Azure web role instance at startup: outside the emulator it reconfigures every IIS
 * application pool of the role's site, first setting the account each pool runs under and then its
 * start, idle and recycling settings. It then mounts a file share as drive Z, writing progress and
 * any error to a fresh log file. Both pool helpers locate the site the same way and wrap each pool
 * update in a retry loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Web.Administration;
using Microsoft.WindowsAzure.ServiceRuntime;
using RedDog.Storage.Files;
using Trace = System.Diagnostics.Trace;
using IO = System.IO;

namespace torneTo.Web.Services
{
    public class WebRole : RoleEntryPoint
    {
        /// <summary>
        /// Called by Windows Azure to initialize the role instance.
        /// </summary>
        /// <returns>True if initialization succeeds; false if it fails.</returns>
        public override bool OnStart()
        {
            // The emulator's IIS setup differs, so pool changes are applied only on a real
            // instance.
            if (!RoleEnvironment.IsEmulated)
            {
                SetAppPoolIdentity();                
                SetAppPerformanceAttributes();
            }
            
            // Created on demand so the StreamWriter below has an existing folder to write into.
            string logFolder = @"C:\logs2";
            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }

            // Tick count in the file name gives each start its own log file rather than appending
            // to an earlier one.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(System.IO.Path.Combine(logFolder, DateTime.Now.Ticks + ".txt"));
            sw.AutoFlush = true;
            try
            {
                sw.WriteLine("Creating Z Drive");
                // Mount failures are caught and logged, not rethrown, so OnStart still reaches
                // base.OnStart and the role starts without drive Z.
                FilesMappedDrive.Mount("z:",
                    @"\\filestorage01.example\approot",
                    "filestorage01",
                    "<storage-account-key>",
                    true);
                sw.WriteLine("Z drive created successfully");
            }
            catch (Exception ex)
            {
                sw.WriteLine(string.Format("Error: {0}, Stack Trace:{1}", ex.Message, ex.StackTrace));
            }
            finally
            {
                // Runs on success and on failure, so the log file is always closed before
                // returning.
                sw.Flush();
                sw.Close();
            }

            return base.OnStart();
        }


        private void SetAppPoolIdentity()
        {
            // Applied once per pool name; a pool shared by several applications appears more than
            // once in the list and is updated each time.
            System.Action<string> SetAppPoolCreds = (appPoolName) =>
                {
                    var done = false;
                    // Retries with no limit or delay until CommitChanges succeeds; only
                    // FileLoadException leads to a retry, and any other exception leaves OnStart.
                    while (done != true)
                    {
                        try
                        {
                            // A new ServerManager on each attempt, so a failed commit's state is
                            // not carried into the next try.
                            using (var mgr = new ServerManager())
                            {
                                var appPool = mgr.ApplicationPools[appPoolName];
                                appPool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                                appPool.ProcessModel.UserName = "filestorage01";
                                appPool.ProcessModel.Password = "<storage-account-key>";
                                mgr.CommitChanges();
                                done = true;
                            }
                        }
                        catch (IO.FileLoadException fileLoadException)
                        {
                            System.Diagnostics.Trace.TraceError("Trying again because: " + fileLoadException.Message);
                        }
                    }
                };

            // Site name is the role instance id plus "_Web", e.g. instance "WebRole_IN_0" gives
            // "WebRole_IN_0_Web".
            string siteName = string.Format("{0}_{1}", RoleEnvironment.CurrentRoleInstance.Id, "Web");

            // Collects the pool names of all applications in the site, then updates each in turn.
            new ServerManager().Sites[siteName]
                .Applications.Select(
                    app => app.ApplicationPoolName)
                .ToList()
                .ForEach(SetAppPoolCreds);
        }

        /// <summary>
        /// Configures the application pools to always run, suspending after a day of idleness
        /// and disabling the periodic recycling.
        /// </summary>
        private void SetAppPerformanceAttributes()
        {
            System.Action<string> SetAppPerfAtts = (appPoolName) =>
            {
                var done = false;
                // Same retry rule as SetAppPoolIdentity: loop until the commit succeeds, retrying
                // only on FileLoadException.
                while (done != true)
                {
                    try
                    {
                        using (var mgr = new ServerManager())
                        {
                            var appPool = mgr.ApplicationPools[appPoolName];
                            // Starts the worker process without waiting for a first request.
                            appPool.Attributes["startMode"].Value = "AlwaysRunning";
                            appPool.ProcessModel.IdleTimeout = TimeSpan.FromHours(24);
                            // After 24 hours idle the process is suspended instead of shut down.
                            appPool.ProcessModel.Attributes["idleTimeoutAction"].Value = "Suspend";
                            // A zero interval turns off time-based recycling.
                            appPool.Recycling.PeriodicRestart.Time = TimeSpan.Zero;
                            mgr.CommitChanges();
                            done = true;
                        }
                    }
                    catch (IO.FileLoadException fileLoadException)
                    {
                        System.Diagnostics.Trace.TraceError("Trying again because: " + fileLoadException.Message);
                    }
                }

            };

            // Same site lookup as SetAppPoolIdentity, so both helpers touch the same set of pools.
            string siteName = string.Format("{0}_{1}", RoleEnvironment.CurrentRoleInstance.Id, "Web");

            new ServerManager().Sites[siteName]
                .Applications.Select(
                    app => app.ApplicationPoolName)
                .ToList()
                .ForEach(SetAppPerfAtts);
        }
    }
}
