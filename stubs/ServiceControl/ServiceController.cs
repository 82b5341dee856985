// Stand-in for the Windows service manager's ServiceController, which Mono leaves unimplemented:
// the members ServiceHelper and ServiceHelperPrireDor call. Each installed service is a folder
// under $SC_SERVICES (default <temp>/sc-services), made and removed by the sc stand-in beside
// this file; the folder's "status" file holds the service's state.
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    /// <summary>
    /// Only two states. The framework's enum also has pending and paused states, so a status file
    /// naming one of those makes Status throw here.
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController : IDisposable
    {
        private static string Root => Environment.GetEnvironmentVariable("SC_SERVICES") ?? Path.Combine(Path.GetTempPath(), "sc-services");

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        private string StatusFile => Path.Combine(Root, ServiceName, "status");

        public static ServiceController[] GetServices()
        {
            if (!Directory.Exists(Root)) return new ServiceController[0];
            return Directory.GetDirectories(Root).Select(d => new ServiceController(Path.GetFileName(d))).ToArray();
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!File.Exists(StatusFile))
                    throw new InvalidOperationException($"Service {ServiceName} was not found on computer '.'.");
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllText(StatusFile).Trim());
            }
        }

        /// <summary>
        /// The status becomes Running at once, whereas the framework's Start returns while the
        /// service is still start-pending.
        /// </summary>
        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException($"Cannot start service {ServiceName} on computer '.'. An instance of the service is already running.");
            File.WriteAllText(StatusFile, ServiceControllerStatus.Running + "\n");
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
                throw new InvalidOperationException($"Cannot stop {ServiceName} service on computer '.'. The service has not been started.");
            File.WriteAllText(StatusFile, ServiceControllerStatus.Stopped + "\n");
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
                Thread.Sleep(250);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// There is no service handle to release here, unlike the framework, which closes its
        /// handle.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }
}
