/*
 * Wraps a single Windows service, identified by its service name and executable path, in an
 * instance that reports, installs, uninstalls, starts and stops it. Status queries enumerate
 * services again and record the result in the private _serviceStatus field. serviceStatusMessage
 * reads that field right after GetServiceStatus refreshes it. Install and uninstall run the
 * executable with -install or -uninstall; start and stop go through ServiceController and wait up
 * to 30 s. The four lifecycle methods catch exceptions, store the message in a static field shared
 * by all instances, and return false.
 */
using Classes;
using GlobalVars;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.ServiceProcess;

namespace Helpers
{
    public class ServiceHelperPrireDor
    {
        /// <summary>
        /// Settings supplied by the caller; when ServiceUniqueName is non-empty,
        /// ServiceHelperSetting appends it to the service name. LocalSystem defaults to true.
        /// </summary>
        public class ServiceSetting
        {
            public ServiceSetting()
            {
                ServiceUniqueName = "";
                LocalSystem = true;
                Password = "";
            }

            public ServiceSetting(string serviceUniqueName)
            {
                LocalSystem = true;
                ServiceUniqueName = serviceUniqueName;
                Password = "";
            }

            public string ServiceUniqueName { get; set; }
            public bool LocalSystem { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            /*
             * enum ServiceStartMode.Disabled(4): the service is disabled, so that it cannot be started by a user or application
             * enum ServiceStartMode.Manual(3):   a service started by the service control manager when a process calls the StartService function
             * enum ServiceStartMode.Automatic(2): a service started by the service control manager during system startup
             */
            public int StartType { get; set; }
        }

        /// <summary>
        /// Resolved settings built from a ServiceSetting: the final service name and the executable
        /// file name relative to the assembly folder.
        /// </summary>
        public class ServiceHelperSetting
        {
            public ServiceHelperSetting()
            {
                LocalSystem = true;
                ServiceName = "";
                ServiceFileName = "";
                Password = "";
            }

            public ServiceHelperSetting(ServiceSetting serviceSetting, string serviceName, string serviceFileName)
            {
                // Appends the unique name in brackets only when it is non-empty, e.g. "Svc" with
                // "A" gives "Svc [A]" and with "" stays "Svc"; a null unique name is not equal to
                // string.Empty and gives "Svc []".
                ServiceName = string.Format("{0}{1}",serviceName, serviceSetting.ServiceUniqueName == string.Empty ? "" : string.Format(" [{0}]",serviceSetting.ServiceUniqueName));
                ServiceFileName = serviceFileName; 
                LocalSystem = serviceSetting.LocalSystem;
                Username = serviceSetting.Username;
                Password = serviceSetting.Password; 
                StartType = serviceSetting.StartType;
            }

            public string ServiceName { get; set; }
            public string ServiceFileName { get; set; }
            public bool LocalSystem { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            /*
             * enum ServiceStartMode.Disabled(4): the service is disabled, so that it cannot be started by a user or application
             * enum ServiceStartMode.Manual(3):   a service started by the service control manager when a process calls the StartService function
             * enum ServiceStartMode.Automatic(2): a service started by the service control manager during system startup
             */
            public Int32 StartType { get; set; }
            public DateTime RestartTime { get; set; }
        }

        /// <summary>
        /// Plain data holder; only the two strings get defaults, and the DateTime properties start
        /// at DateTime.MinValue.
        /// </summary>
        public class ServiceTimer
        {
            public ServiceTimer()
            {
                Timing = "";
                TimingSetup = "";
            }
            public string Timing { get; set; }
            public string TimingSetup { get; set; }

            public DateTime LastStart { get; set; }
            public DateTime LastStop { get; set; }
            public DateTime NextRun { get; set; }
        }

        public enum ServiceStatus
        {
            not_installed, not_running, running
        }

        /// <summary>
        /// Per-instance target: the service name and full executable path, fixed in the
        /// constructor.
        /// </summary>
        string _serviceName;
        string _serviceFileName;
        string _Username;
        string _Password;
        /// <summary>
        /// Static, so an error from any instance overwrites the message seen through every other
        /// instance's LastErrorMsg.
        /// </summary>
        private static string _lastErrorMsg;

        public string LastErrorMsg
        {
            get { return _lastErrorMsg; }
        }

        /// <summary>
        /// Last status found; each query resets it to not_installed first and raises it as each
        /// check succeeds.
        /// </summary>
        private ServiceStatus _serviceStatus = ServiceStatus.not_installed;
        public static Result install_error = new Result(false);

        /// <summary>
        /// Each read enumerates the system's services up to three times: once for the install check
        /// and twice inside ServiceIsRunning.
        /// </summary>
        public ServiceStatus serviceStatus
        {
            get 
            {
                return GetServiceStatus();
            }
        }

        public string serviceStatusMessage
        {
            get
            {
                // The return value is ignored; the call is needed because it refreshes
                // _serviceStatus, which the switch reads.
                GetServiceStatus();
                switch (_serviceStatus)
                {
                    case ServiceStatus.not_installed:
                        return string.Format("A szolgáltatás [{0}] nincs telepítve", _serviceName);
                    case ServiceStatus.not_running:
                        return string.Format("A szolgáltatás [{0}] nem fut", _serviceName);
                    case ServiceStatus.running:
                        return string.Format("A szolgáltatás [{0}] fut", _serviceName);
                    default: break;
                }
                return "";
            }
        }


        public ServiceHelperPrireDor(string serviceName)
        {
            _serviceName = serviceName;
            // The executable is <assembly path>\<service name>.exe, e.g. name "Svc" gives
            // ...\Svc.exe; this constructor leaves the credentials null.
            _serviceFileName = string.Format(@"{0}\{1}.exe", GlobalVars.Paths.GetAssemblyPath(), serviceName);

            _Username = null;
            _Password = null;
        }

        public ServiceHelperPrireDor(string serviceName, string Username, string Password)
        {
            _serviceName = serviceName;
            _serviceFileName = string.Format(@"{0}\{1}.exe", GlobalVars.Paths.GetAssemblyPath(), serviceName);

            _Username = Username;
            _Password = Password;
        }

        public ServiceHelperPrireDor(ServiceHelperSetting serviceSetting)
        {
            _serviceName = serviceSetting.ServiceName;
            // ServiceFileName is used as given, with no .exe added, and the bracketed service name
            // plays no part in the path.
            _serviceFileName = string.Format(@"{0}\{1}", GlobalVars.Paths.GetAssemblyPath(), serviceSetting.ServiceFileName);

            _Username = serviceSetting.Username;
            _Password = serviceSetting.Password;
        }

        //--------------------------------------------------
        private ServiceStatus GetServiceStatus()
        {
            // Order matters: ServiceIsInstalled lowers the status to not_running when the service
            // is found, and ServiceIsRunning raises it to running; if neither succeeds it stays
            // not_installed.
            _serviceStatus = ServiceStatus.not_installed;
            if (ServiceIsInstalled())
                ServiceIsRunning();
            return _serviceStatus;
        }
        //--------------------------------------------------

        //--------------------------------------------------
        public bool ServiceIsInstalled()
        {
            _serviceStatus = ServiceStatus.not_installed;
            // get list of Windows services
            // try to find service name
            ServiceController[] services = ServiceController.GetServices();
            ServiceController service = services.FirstOrDefault(s => s.ServiceName == _serviceName);
            // All controllers are disposed before service is tested; afterwards only whether it is
            // null is used.
            foreach (ServiceController s in services) s.Dispose();
            if (service == null)
            {
                return false;
            }
            else
            {
                _serviceStatus = ServiceStatus.not_running;
                return true;
            }
        }

        public bool ServiceIsRunning()
        {
            // This call also sets _serviceStatus to not_running when the service is found, so a
            // stopped service ends as not_running.
            if (!ServiceIsInstalled())
                return false;
            ServiceController[] services = ServiceController.GetServices();
            // Looks the service up in a fresh enumeration to read its current Status.
            bool running = services.FirstOrDefault(s => s.ServiceName == _serviceName).Status == ServiceControllerStatus.Running;
            foreach (ServiceController s in services) s.Dispose();
            if (running)
            {
                _serviceStatus = ServiceStatus.running;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the characters into a SecureString and makes it read-only; a null password throws
        /// ArgumentNullException, and an empty one gives an empty SecureString.
        /// </summary>
        public static SecureString ConvertToSecureString(string password)
        {
            if (password == null)
                throw new ArgumentNullException("password");

            var securePassword = new SecureString();

            foreach (char c in password)
                securePassword.AppendChar(c);

            securePassword.MakeReadOnly();
            return securePassword;
        }

        /// <summary>
        /// Runs the executable with -install and waits up to 50 s; an already installed service is
        /// left alone, but success is still logged and true returned.
        /// </summary>
        public bool InstallService()
        {
            try
            {
                if (!ServiceIsInstalled())
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = _serviceFileName;
                    psi.Arguments = " -install";
                    psi.UseShellExecute = false;
                    using (Process proc = Process.Start(psi))
                    {
                        proc.WaitForExit(50000);
                    }
                    // An install_error.txt beside the executable counts as failure: its text
                    // becomes the error message, and the file is deleted before throwing so a
                    // later install does not read it again.
                    var err_file_path = Path.GetDirectoryName(_serviceFileName) + @"\install_error.txt";
                    if (File.Exists(err_file_path))
                    {
                        _lastErrorMsg = File.ReadAllText(err_file_path);
                        File.Delete(err_file_path);
                        throw new Exception(_lastErrorMsg);
                    }
                    // Set without asking the service manager again; the next status read
                    // enumerates services anyway.
                    _serviceStatus = ServiceStatus.not_running;
                }
                GlobalVars.Singletons.Logger.WriteLog("Szolgáltatás telepítve!");
                return true;
            }
            catch (Exception ex)
            {
                // Install failures are stored but not logged, unlike the other lifecycle methods.
                _lastErrorMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Waits at most 5 s for the uninstaller, then sets _serviceStatus to not_installed without
        /// checking the service list; an absent service still logs success.
        /// </summary>
        public bool UninstallService()
        {
            try
            {
                if (ServiceIsInstalled())
                {
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.FileName = _serviceFileName;
                    psi.Arguments = " -uninstall";
                    psi.UseShellExecute = true;
                    using (Process proc = Process.Start(psi))
                    {
                        proc.WaitForExit(5000);
                    }
                    _serviceStatus = ServiceStatus.not_installed;
                }
                GlobalVars.Singletons.Logger.WriteLog("Szolgáltatás törölve!");
                return true;
            }
            catch (Exception ex)
            {
                _lastErrorMsg = ex.Message;
                GlobalVars.Singletons.Logger.WriteLog(_lastErrorMsg, GlobalVars.Log.MsgTyp.error);
                return false;
            }
        }

        public bool StartService()
        {
            try
            {
                // Installs on demand; if that fails, ServiceIsRunning returns false and Start then
                // throws, which the catch turns into false.
                if (!ServiceIsInstalled())
                    InstallService();
                if (!ServiceIsRunning())
                {
                    using (ServiceController service = new ServiceController(_serviceName))
                    {
                        service.Start();
                        // Waits at most 30 s, the service manager's own start timeout. A service
                        // that does not reach Running by then makes the start fail.
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                    _serviceStatus = ServiceStatus.running;
                }
                GlobalVars.Singletons.Logger.WriteLog("Szolgáltatás elindítva az alkalmazásból!");
                return true;
            }
            catch (Exception ex)
            {
                _lastErrorMsg = ex.Message;
                // Appends the inner exception's full ToString, including its stack trace, after a
                // newline.
                if (ex.InnerException!=null)
                    _lastErrorMsg += "\n"+ex.InnerException?.ToString();
                GlobalVars.Singletons.Logger.WriteLog(_lastErrorMsg, GlobalVars.Log.MsgTyp.error);
                return false;
            }
        }
        /// <summary>
        /// Stops only an installed, running service; otherwise nothing is sent, but success is
        /// still logged and true returned.
        /// </summary>
        public bool StopService()
        {
            try
            {
                if (ServiceIsInstalled() && ServiceIsRunning())
                {
                    using (ServiceController service = new ServiceController(_serviceName))
                    {
                        service.Stop();
                        // Waits at most 30 s. A service that does not reach Stopped by then makes
                        // the stop fail.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                    _serviceStatus = ServiceStatus.not_running;
                }
                GlobalVars.Singletons.Logger.WriteLog("Szolgáltatás leállítva az alkalmazásból!");
                return true;
            }
            catch (Exception ex)
            {
                _lastErrorMsg = ex.Message;
                GlobalVars.Singletons.Logger.WriteLog(_lastErrorMsg, GlobalVars.Log.MsgTyp.error);
                return false;
            }
        }
    }
}
