/*
 * Static helpers that query, install, uninstall, start and stop a Windows service by name. Install
 * and uninstall run the service's own executable from the assembly folder with -install or
 * -uninstall, then poll the service list. After installing, sc.exe sets restart-on-failure and
 * automatic start. Each status query enumerates all services again, and no state is kept between
 * calls.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace Helpers
{
    public class ServiceHelper
    {
        /// <summary>
        /// Any failure while enumerating services is reported as not installed rather than thrown.
        /// </summary>
        public static bool ServiceIsInstalled(string serviceName)
        {
            // get list of Windows services
            try
            {
                // try to find service name
                ServiceController[] services = ServiceController.GetServices();
                bool installed = services.Any(s => s.ServiceName == serviceName);
                // Every controller from GetServices holds a handle, so all of them are disposed,
                // not only the match.
                foreach (ServiceController s in services) s.Dispose();
                return installed;
            }
            catch
            {
                return false;
            }
        }

        public static bool ServiceIsRunning(string serviceName)
        {
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                ServiceController service = services.FirstOrDefault(s => s.ServiceName == serviceName);
                // A missing service makes the null-conditional yield null, which is unequal to
                // Running, so the result is false.
                bool running = service?.Status == ServiceControllerStatus.Running;
                foreach (ServiceController s in services) s.Dispose();
                return running;
            }
            catch { return false; }
        }
        
        /// <summary>
        /// A service that is installed but in any other state, such as StartPending, gets the third
        /// message.
        /// </summary>
        public static string ServiceStatus(string serviceName)
        {
            if (!ServiceIsInstalled(serviceName)) return "Nincs telepítve!";
            if (ServiceIsRunning(serviceName)) return "Telepítve és fut!";
            return "Telepítve, de nem fut!";
        }

        #region Install / Uninstall Windows Service
        /// <summary>
        /// The installer runs through the shell and is not awaited. Registration is polled 5 times,
        /// 200 ms apart (about 1 s in total), and the method throws if the service is still absent
        /// at the check after the last pause.
        /// </summary>
        public static void InstallService(string serviceName)
        {
            if (!ServiceIsInstalled(serviceName))
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                
                // The executable must be named after the service and sit in the assembly folder,
                // e.g. service "Svc" maps to <assembly path>\Svc.exe.
                psi.FileName = $"{GlobalVars.Paths.GetAssemblyPath()}\\{serviceName}.exe";
                psi.Arguments = " -install";
                psi.UseShellExecute = true;
                // Disposing the Process object does not stop the started installer.
                Process.Start(psi)?.Dispose();
                int nRetry = 0;
                while (!ServiceIsInstalled(serviceName) && nRetry < 5)
                {
                    nRetry++;
                    Thread.Sleep(200);
                }
                if (!ServiceIsInstalled(serviceName)) throw new Exception("Service telepítése nem sikerült!");

                // The startup type is changed only when the recovery call returned 0; the exit
                // code of the last sc call decides which message is logged.
                int res = SetRecoveryOptions(serviceName);
                if (res == 0)
                {
                    res = ChangeStartUpTypeToAuto(serviceName);
                }
                // A nonzero sc exit code is logged as info and does not throw.
                GlobalVars.Singletons.Logger.serviceMode = true;

                if (res == 0)
                {
                    GlobalVars.Singletons.Logger.WriteLog("Service telepítése kész!", GlobalVars.Log.MsgTyp.info);
                }
                else
                {
                    GlobalVars.Singletons.Logger.WriteLog("Service telepítése kész, de a szolgáltatás helyreállítási beállítások" + Environment.NewLine +
                        "nem sikerültek (Hibakód: " + res.ToString() + ")", GlobalVars.Log.MsgTyp.info);
                }
            }
        }
        /// <summary>
        /// Runs sc failure and returns its exit code, 0 on success; restart/60000 asks the service
        /// manager to restart the service 60 000 ms after a failure. Quotes are stripped so the
        /// name stays one quoted argument.
        /// </summary>
        private static int SetRecoveryOptions(string serviceName)
        {
            int exitCode = -1;
            using (var process = new Process())
            {
                var startInfo = process.StartInfo;
                startInfo.FileName = "sc";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // tell Windows that the service should restart if it fails
                startInfo.Arguments = $"failure \"{serviceName?.Replace("\"", "")}\" reset= 0 actions= restart/60000";

                process.Start();
                process.WaitForExit();
                
                exitCode = process.ExitCode;
            }
            return exitCode;
        }

        /// <summary>
        /// Same sc pattern as SetRecoveryOptions, using config with start=auto; returns sc's exit
        /// code.
        /// </summary>
        private static int ChangeStartUpTypeToAuto(string serviceName)
        {
            int exitCode = -1;
            using (var process = new Process())
            {
                var startInfo = process.StartInfo;
                startInfo.FileName = "sc";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // set the start type of the service to automatic
                startInfo.Arguments = $"config \"{serviceName?.Replace("\"", "")}\" start=auto";

                process.Start();
                process.WaitForExit();

                exitCode = process.ExitCode;
            }
            return exitCode;
        }

        /// <summary>
        /// Mirrors InstallService: polls up to 5 times at 200 ms for the registration to disappear
        /// and throws if it is still listed. Does nothing for a service that is not installed.
        /// </summary>
        public static void UninstallService(string serviceName)
        {
            if (ServiceIsInstalled(serviceName))
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                
                psi.FileName = $"{GlobalVars.Paths.GetAssemblyPath()}\\{serviceName}.exe";
                psi.Arguments = " -uninstall";
                psi.UseShellExecute = true;
                Process.Start(psi)?.Dispose();
                int nRetry = 0;
                while (ServiceIsInstalled(serviceName) && nRetry < 5)
                {
                    nRetry++;
                    Thread.Sleep(200);
                }
                if (ServiceIsInstalled(serviceName)) throw new Exception("Service törlése nem sikerült!");
                GlobalVars.Singletons.Logger.serviceMode = true;
                GlobalVars.Singletons.Logger.WriteLog("Service törlése kész!", GlobalVars.Log.MsgTyp.info);
            }
        }
        public static void StartService(string serviceName)
        {
            if (ServiceIsInstalled(serviceName))
            {
                // Start only sends the request; the fixed 2 s pause gives the service time, but
                // its state is not checked afterwards.
                using (ServiceController service = new ServiceController(serviceName))
                    service.Start();
                Thread.Sleep(2000);
            }
        }
        public static void StopService(string serviceName)
        {
            if (ServiceIsInstalled(serviceName))
            {
                // Stop is sent only to a running service, and the method does not wait for the
                // stop to finish.
                if (ServiceIsRunning(serviceName))
                {
                    using (ServiceController service = new ServiceController(serviceName))
                    {
                        service.Stop();
                    }
                }
            }
        }
        #endregion
    }
}
