using System;
using System.IO;
using Classes;

namespace Helpers
{
    public static class IoHelper
    {
        /// <summary>
        /// The folder of the settings files and logs: the folder the assemblies run from.
        /// </summary>
        public static string BasePath { get; set; } = GlobalVars.Paths.GetAssemblyPath();
    }

    public static class CreateDir
    {
        /// <summary>
        /// Creates the folder with its parents; an empty path is left alone. Never throws.
        /// </summary>
        public static Result Create(string path)
        {
            Result result = new Result(true);
            try
            {
                if (!string.IsNullOrEmpty(path))
                    Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                result.succes = false;
                result.msg = string.Format("A könyvtár nem hozható létre: {0}\n{1}", path, ex.Message);
            }
            return result;
        }
    }

    public static class ErrorHelper
    {
        /// <summary>
        /// Writes the error, behind the caller's prefix, into the common log.
        /// </summary>
        public static void Loggolas(Exception ex, string prefix)
        {
            GlobalVars.Singletons.Logger.WriteLog(prefix + ex.ToString(), GlobalVars.Log.MsgTyp.error);
        }
    }
}
