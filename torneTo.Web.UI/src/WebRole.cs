/*
 * Azure web role start-up. Outside the emulator it reconfigures every IIS application pool used by
 * this instance's site: the pools run under a specific account, start always running, suspend
 * after 24 idle hours, and have time-based recycling turned off. It then mounts a network file
 * share as drive z: and writes the outcome to a new log file in C:\logs2; a mount failure is
 * logged and start-up continues.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Microsoft.WindowsAzure.ServiceRuntime;

using Microsoft.WindowsAzure.Storage;

using Microsoft.Web.Administration;

using RedDog.Storage.Files;

namespace torneTo.Web.UI
{
    public class WebRole : RoleEntryPoint
    {
        public override bool OnStart()
        {
            // The emulator skips all IIS changes; only the drive mount runs there.
            if (!RoleEnvironment.IsEmulated)
            {
                SetAppPoolIdentity();
                SetAppPerformanceAttributes();
            }

            // The folder is created if missing, and each start writes a new file named by the
            // current tick count, so earlier logs are not overwritten.
            string logsDirectoryPath = "C:\\logs2";
            if (!Directory.Exists(logsDirectoryPath))
            {
                Directory.CreateDirectory(logsDirectoryPath);
            }

            StreamWriter sw = new StreamWriter(Path.Combine(logsDirectoryPath,DateTime.Now.Ticks + ".txt"));
            // Each line is flushed as it is written, so the log keeps its last line even if the
            // mount call stops the process.
            sw.AutoFlush = true;

            try
            {
                sw.WriteLine("Creating Z Drive");
                // Any exception from the mount is caught and written with its stack trace; OnStart
                // still returns the base result.
                FilesMappedDrive.Mount("z:", @"\\filestorage.example\approot", "filestorageaccount", "<storage-account-key>", true);
                sw.WriteLine("Z drive created successfully");
            }
            catch (Exception e)
            {
                sw.WriteLine(string.Format("Error: {0}, Stack Trace:{1}", e.Message, e.StackTrace));
            }
            finally
            {
                sw.Flush();
                sw.Close();
            }
            
            return base.OnStart();
        }

        private void SetAppPoolIdentity()
        {
            // Retries each pool until a commit succeeds; only FileLoadException leads to another
            // try, and any other exception ends start-up with an error.
            Action<string> updateIdentity = (appPoolName) =>
            {
                bool updateComplete = false;
                while (!updateComplete)
                {
                    try
                    {
                        // A new ServerManager is opened on each attempt, so a failed attempt's
                        // pending changes are discarded.
                        using (ServerManager iisManager = new ServerManager())
                        {
                            ApplicationPool appPool = iisManager.ApplicationPools[appPoolName];
                            appPool.ProcessModel.IdentityType = ProcessModelIdentityType.SpecificUser;
                            appPool.ProcessModel.UserName = "filestorageaccount";
                            appPool.ProcessModel.Password = "<storage-account-key>";
                            appPool.Attributes["startMode"].Value = "AlwaysRunning";
                            appPool.ProcessModel.IdleTimeout = new TimeSpan(24, 0, 0);
                            appPool.ProcessModel.Attributes["idleTimeoutAction"].Value = "Suspend";

                            iisManager.CommitChanges();
                            updateComplete = true;
                        }
                    }
                    catch (System.IO.FileLoadException exception)
                    {
                        Trace.TraceError("Trying again because: " + exception.Message);
                    }
                } // end while
            };

            // The site is found by the name formed from the role instance id plus "_Web".
            string siteName = RoleEnvironment.CurrentRoleInstance.Id + "_Web";
            var sm = new ServerManager();
            var names = from app in sm.Sites[siteName].Applications select app.ApplicationPoolName;

            // The query is materialized first; a pool shared by several applications is updated
            // once for each of them.
            names.ToList().ForEach(updateIdentity);
        }

        /// <summary>
        /// Uses the same retry pattern as SetAppPoolIdentity and sets the same start mode and idle
        /// settings again, then also sets the periodic restart time to zero.
        /// </summary>
        private void SetAppPerformanceAttributes()
        {
            Action<string> updateAppPoolAttributes = (appPoolName) =>
            {
                bool updateComplete = false;

                while (!updateComplete)
                {
                    try
                    {
                        using (ServerManager iisManager = new ServerManager())
                        {
                            ApplicationPool appPool = iisManager.ApplicationPools[appPoolName];

                            appPool.Attributes["startMode"].Value = "AlwaysRunning";
                            appPool.ProcessModel.IdleTimeout = new TimeSpan(24, 0, 0);
                            appPool.ProcessModel.Attributes["idleTimeoutAction"].Value = "Suspend";

                            //Disable appPool restart
                            appPool.Recycling.PeriodicRestart.Time = new TimeSpan(0);

                            iisManager.CommitChanges();
                            updateComplete = true;
                        }
                    }
                    catch (System.IO.FileLoadException exception)
                    {
                        Trace.TraceError("Trying again because: " + exception.Message);
                    }
                } // end while
            };

            string siteName = RoleEnvironment.CurrentRoleInstance.Id + "_Web";
            var sm = new ServerManager();
            var names = from app in sm.Sites[siteName].Applications select app.ApplicationPoolName;

            names.ToList().ForEach(updateAppPoolAttributes);
        }
    }
}
