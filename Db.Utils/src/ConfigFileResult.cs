/*
 * Reports the outcome of SerializeToXml: not succeeded and an empty message until set.
 */
namespace Db.Utils
{
    public class ConfigFileResult
    {
        public ConfigFileResult() { succes = false;  msg = ""; }

        public bool succes { get; set; }

        public string msg { get; set; }
    }
}
