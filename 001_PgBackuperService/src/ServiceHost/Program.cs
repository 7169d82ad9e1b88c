/*
 * Entry point of the process: it hosts the backup service under the service control manager, first
 * routing otherwise unhandled exceptions to the Windows event log.
 */
using System;
using System.ServiceProcess;
using PgBackuperCore;
using PgBackuperService;

namespace ServiceHost
{
    internal static class ServiceBootstrap
    {
        static void Main()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                try
                {
                    // Logs the exception text, or the application name and version when the object
                    // is not an Exception; failures while logging are swallowed.
                    var ex = e.ExceptionObject as Exception;
                    string message = ex != null ? ex.ToString() : PgBackuperCore.AppInfo.ApplicationName + PgBackuperCore.AppInfo.ProgramVersion;
                    System.Diagnostics.EventLog.WriteEntry(ServiceNames.BackupServiceName, message, System.Diagnostics.EventLogEntryType.Error);
                }
                catch { }
            };
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                try { System.Diagnostics.EventLog.WriteEntry(ServiceNames.BackupServiceName, e.Exception.ToString(), System.Diagnostics.EventLogEntryType.Error); }
                catch { }
            };

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new BackupService()
            };
            // Blocks until the service stops.
            ServiceBase.Run(ServicesToRun);
        }
    }
}
