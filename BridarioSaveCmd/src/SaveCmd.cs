/*
 * Runs one backup from the command line. It parses the arguments, starts the backup only if
 * parsing succeeded, and prints any failure to the console under a version header.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using AutoBackupServicePlugin;
using BridaRioServiceCommon.Configs;
using Classes;
using static BridarioSaveCmd.CmdParameters;

namespace BridarioSaveCmd
{
    public class SaveCmd
    {
        public static void Save(string[] args)
        {
            ConfigAutoBackup.Years years = new ConfigAutoBackup.Years();

            try
            {
                Result result = SaveParameters(args, ref years);
                if (!result.succes)
                    throw new Exception(result.msg);

                // Reached only with validated settings. A backup failure is prefixed with its own
                // heading.
                result = BackUp.BackCmd(years);
                if (!result.succes)
                    throw new Exception($"Hiba a mentés közben:\n{result.msg}");

            }
            catch (Exception ex)
            {
                // The header fields come from the version resource of the running executable's
                // assembly.
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                Console.WriteLine($"{fileVersionInfo.FileDescription} [ver: {fileVersionInfo.FileVersion}] - {fileVersionInfo.Comments}\n\n{ex.Message}");
            }
        }
    }
}
