/*
 * Contract for a service module that can be started and stopped, reports its status and receives
 * its main SQL parameters.
 */
using Db.Utils;

namespace BridaRioServiceCommon.Classes
{
    public interface IServiceModule
    {
        bool Start();
        bool Stop();
        ServiceModuleStatus Status { get; }
        SqlParams MainSqlparams { get; }
        void SetSqlParams(SqlParams _mainSqlparams);
    }

    public enum ServiceModuleStatus
    {
        Started = 0,
        Stopped = 1,
    }
}
