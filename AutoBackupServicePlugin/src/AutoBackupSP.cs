/*
 * Runs the automatic backup once each time the service host starts this exported module. Stopping
 * needs no cleanup, so OnStop only reports success.
 */
using BridaRioServiceCommon.Classes;
using BridaRioServiceCommon.Configs;
using GlobalVars;
using System;
using System.ComponentModel.Composition;

namespace AutoBackupServicePlugin
{
    [Export(typeof(IServiceModule))]
    //interface-t exportálunk, hogy a ServiceHost fel tudja használni a pluginokat
    public class AutoBackupSP : ServiceModuleBase, IServiceModule
    {
        protected override bool OnStart()
        {
            // Each start makes one synchronous pass over every configured year. Any exception that
            // escapes, including one thrown while the config loads in the constructor, is logged
            // with its stack trace and reported to the host as a failed start.
            try { ConfigAutoBackup.autoBackupLogger.Logger.serviceMode = true; new BackUp().Execute(); }
            catch (Exception ex) { ConfigAutoBackup.autoBackupLogger.Logger.WriteLog("Hiba az automata mentés indítása közben: " + ex.Message + "\n" + ex.StackTrace, Log.MsgTyp.error); return false; }
            return true;
        }

        protected override bool OnStop()
        {
            return true;
        }
    }
}
