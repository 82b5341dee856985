using Db.Utils;

namespace BridaRioServiceCommon.Classes
{
    /// <summary>
    /// Guards Start so OnStart runs only from the Stopped state; subclasses supply the real work.
    /// </summary>
    public abstract class ServiceModuleBase : IServiceModule
    {
        protected ServiceModuleStatus _status = ServiceModuleStatus.Stopped;
        protected SqlParams _mainSqlparams = new SqlParams();
        public virtual ServiceModuleStatus Status => _status;
        public virtual SqlParams MainSqlparams => _mainSqlparams;

        public bool Start()
        {
            bool started = false;

            if (_status == ServiceModuleStatus.Stopped)
            {
                // Status reads Started from the call of OnStart on and returns to Stopped only when
                // OnStart fails, so a second Start is blocked until Stop succeeds.
                _status = ServiceModuleStatus.Started;
                started = OnStart();
                if (!started) _status = ServiceModuleStatus.Stopped;
            }

            return started;
        }

        /// <summary>
        /// Calls OnStop regardless of current status; status becomes Stopped only when OnStop
        /// reports success.
        /// </summary>
        public bool Stop()
        {
            bool stopped = OnStop();
            if (stopped) _status = ServiceModuleStatus.Stopped;

            return stopped;
        }

        public void SetSqlParams(SqlParams mainSqlparams)
        {
            _mainSqlparams = mainSqlparams;
        }

        protected abstract bool OnStart();
        protected abstract bool OnStop();
    }
}
