/*
 * Holds process-wide shared objects: four config accessors and a Log, each created on first read
 * under double-checked locking on _lock. It also holds company and year values read from DBSupport
 * on first access and cached as strings. An empty cached string means not yet loaded, so after
 * ResetVars clears them the next read queries the database again; the config and logger instances
 * are kept. SingeltonModulLogger gives the same lazy Log per instance, with its own log path.
 */
using Db.Utils;
using static Db.Utils.DBSupport;

namespace GlobalVars
{
	public static class Singletons
	{
		private static object _lock = new object();

		/// <summary>
		/// If DBSupport returns an empty value, the cache stays empty and every read queries again.
		/// </summary>
		private static string _CegNev = string.Empty;
		private static string _CegRovidNev = string.Empty;
		private static string _ActYear = string.Empty;
		private static string _ElozoEviCegAdatbazisNev = string.Empty;
		private static string _magnet = string.Empty;
		private static string _salarify = string.Empty;
        private static CegConfig _instance_CegCfg;
        private static KozosConfig _instance_KozosCfg;
        private static CegConfigXML _instance_CegCfgXml;
        private static KozosConfigXML _instance_KozosCfgXml;
        private static Log _instance_Logger;


        /// <summary>
        /// Felhasználói képernyőn tud üzenni.
        /// </summary>
        public static bool ResetVars(out string errorMsg)
		{
			// errorMsg holds the cached values before clearing and, after a newline, after
			// clearing, when every one is empty. The method always returns true.
			errorMsg = $"cegnev: {_CegNev}, cegrovidnev: {_CegRovidNev}, actyear: {_ActYear}, elozoevicegadatbazis: {_ElozoEviCegAdatbazisNev}, magnet: {_magnet}, salarify: {_salarify}";
			
			_CegNev = string.Empty;
			_CegRovidNev = string.Empty;
			_ActYear = string.Empty;
			_ElozoEviCegAdatbazisNev = string.Empty;
			_magnet = string.Empty;
			_salarify = string.Empty;

			errorMsg = $"{errorMsg}\n{$"cegnev: {_CegNev}, cegrovidnev: {_CegRovidNev}, actyear: {_ActYear}, elozoevicegadatbazis: {_ElozoEviCegAdatbazisNev}, magnet: {_magnet}, salarify: {_salarify}"}";
			return true;
		}

		public static CegConfig CegCfg
        {
            get
            {
                // The unlocked check skips the lock once the instance exists.
                if (_instance_CegCfg == null)
                {
                    // Checked again inside the lock, so two threads cannot each create an instance.
                    lock (_lock)
                    {
                        if (_instance_CegCfg == null) _instance_CegCfg = new CegConfig();
                    }
                }
                return _instance_CegCfg;
            }
        }

        public static KozosConfig KozosCfg
        {
            get
            {
                if (_instance_KozosCfg == null)
                {
                    lock (_lock)
                    {
                        if (_instance_KozosCfg == null) _instance_KozosCfg = new KozosConfig();
                    }
                }
                return _instance_KozosCfg;
            }
        }

        public static CegConfigXML CegCfgXml
        {
            get
            {
                if (_instance_CegCfgXml == null)
                {
                    lock (_lock)
                    {
                        if (_instance_CegCfgXml == null) _instance_CegCfgXml = new CegConfigXML();
                    }
                }
                return _instance_CegCfgXml;
            }
        }

        public static KozosConfigXML KozosCfgXml
        {
            get
            {
                if (_instance_KozosCfgXml == null)
                {
                    lock (_lock)
                    {
                        if (_instance_KozosCfgXml == null) _instance_KozosCfgXml = new KozosConfigXML();
                    }
                }
                return _instance_KozosCfgXml;
            }
        }

        public static Log Logger
        {
            get
            {
                if (_instance_Logger == null)
                {
                    lock (_lock)
                    {
                        // Built with an empty path, so its writes go to the Logs folder beside the
                        // assembly.
                        if (_instance_Logger == null) _instance_Logger = new Log();
                    }
                }
                return _instance_Logger;
            }
        }

        public static string CegNev
		{
			get
			{
				// Loaded once and kept until ResetVars; the cached values below follow the same
				// pattern.
				if (_CegNev == string.Empty)
				{
					lock (_CegNev)
					{
						_CegNev = DBSupport.GetAktualisCegNeve();
					}
				}
				return _CegNev;
			}
		}

		public static string CegRovidNev
		{
			get
			{
				if (_CegRovidNev == string.Empty)
				{
					lock (_CegRovidNev)
					{
						_CegRovidNev = DBSupport.GetAktualisCegRovidNeve();
					}
				}
				return _CegRovidNev;
			}
		}

		public static int ActYear
		{
			get
			{
				if (_ActYear == string.Empty)
				{
					lock (_ActYear)
					{
						_ActYear = DBSupport.GetActYear().ToString();
					}
				}

				// The cached text is parsed on every read; text that is not a number gives 0.
				int rt = 0;
				int.TryParse(_ActYear, out rt);
				return rt;
			}
		}

		public static string ElozoEviCegAdatbazisNev
		{
			get
			{
				if (_ElozoEviCegAdatbazisNev == string.Empty)
				{
					lock (_ElozoEviCegAdatbazisNev)
					{
						_ElozoEviCegAdatbazisNev = DBSupport.GetElozoEviCegAdatbazisNev();
					}
				}
				return _ElozoEviCegAdatbazisNev;
			}
		}

		public static int MagnetInterface
		{
			get
			{
				if (_magnet == string.Empty)
				{
					lock (_magnet)
					{
						_magnet = DBSupport.GetMagnetInterface().ToString();
					}
				}

				// Only the exact text "1" gives 1; any other loaded value gives 0.
				if (_magnet == "1")
					return 1;
				else return 0;
			}
		}

		public static int SalarifyInterface
		{
			get
			{
				if (_salarify == string.Empty)
				{
					lock (_salarify)
					{
						_salarify = DBSupport.GetSalarifyInterface().ToString();
					}
				}

				if (_salarify == "1")
					return 1;
				else return 0;
			}
		}

    }

	/// <summary>
	/// Unlike Singletons.Logger, each instance keeps its own Log and lock. The Log is built on the
	/// first read of Logger, with the path given to the constructor.
	/// </summary>
	public class SingeltonModulLogger
	{
		private string _logFilePath;
		private Log _instance_Logger;
		private object _lock = new object();

		public SingeltonModulLogger(string LogFilePath)
		{
			_logFilePath = LogFilePath;
		}
		public Log Logger
		{
			get
			{
				if (_instance_Logger == null)
				{
					lock (_lock)
					{
						if (_instance_Logger == null) _instance_Logger = new Log(_logFilePath);
					}
				}
				return _instance_Logger;
			}
		}
	}
}
