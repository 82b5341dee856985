/*
 * Reads embedded resources from the assembly that calls each method and returns them as a string
 * or a byte array, or copies them into a caller's MemoryStream. A name that matches no resource
 * yields an empty string, null, or an untouched stream.
 */
using System.IO;
using System.Reflection;

namespace Helpers
{
    public static class ResourceHelper
    {
        /// <summary>
        /// Kiolvassa egy embedded resource stringjét
        /// </summary>
        /// <param name="resourceName">pl.: Helpers.Res.sp_000_init_sqlaudit_log.sql</param>
        /// <returns>a System.String object az embedded resource tartalmával</returns>
        public static string GetStrFromResource(string resourceName)
        {
            // resourceName példa: "Helpers.Res.sp_000_init_sqlaudit_log.sql"
            string result = string.Empty;
            // GetCallingAssembly resolves to the assembly whose code calls this method, so the
            // resource has to be embedded there, not necessarily in Helpers.
            using (Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    // Reads the whole resource as text, using the reader's default UTF-8 decoding
                    // with byte-order-mark detection.
                    result = new StreamReader(stream).ReadToEnd();
                }
            }
            return result;
        }


        /// <summary>
        /// Kiolvassa egy embedded resource tartalmát
        /// </summary>
        /// <param name="resourceName">pl.: ClassLibrary1.Res.lenovo_m53-win7-x64.bin</param>
        /// <returns>egy byte tömb az embedded resource tartalmával</returns>
        public static byte[] GetArrayFromResource(string resourceName)
        {
            byte[] fileContent = null;
            // példa: "ClassLibrary1.Res.resource.txt";
            using (Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        fileContent = ms.ToArray();
                    }
                }
            }
            // Null, not an empty array, when no resource of that name exists.
            return fileContent;
        }

        public static void GetMemStreamFromResource(this MemoryStream memStream, string resourceName)
        {
            // példa: "ClassLibrary1.Res.resource.txt";
            using (Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    stream.CopyTo(memStream);
                    // CopyTo writes at the stream's current position; rewinding afterwards lets
                    // the caller read everything from the start.
                    memStream.Position = 0;
                }
            }
        }
    }
}
