// Replacement for System.Management (WMI), which Mono leaves unimplemented: it answers the two
// WMI classes the backup's machine facts query, Win32_Processor (Name, CurrentClockSpeed) and
// Win32_OperatingSystem (TotalVisibleMemorySize), from this machine's /proc.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// An unknown property name throws KeyNotFoundException in this stub, unlike
        /// System.Management, where the indexer throws ManagementException.
        /// </summary>
        public object this[string propertyName] => _properties[propertyName];
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();
    }

    public class ManagementObjectSearcher
    {
        private readonly string _className;

        /// <summary>
        /// Takes a "select * from Class" query.
        /// </summary>
        public ManagementObjectSearcher(string queryString)
        {
            // Only the last space-separated word of the query is kept as the class name, so a
            // where clause or a property list is ignored, unlike WMI, which evaluates the whole
            // WQL query.
            _className = queryString.Split(' ').Last().Trim();
        }

        public ManagementObjectCollection Get()
        {
            var objects = new List<ManagementObject>();
            if (_className.Equals("Win32_Processor", StringComparison.OrdinalIgnoreCase))
            {
                // One object for each physical processor, as WMI gives.
                foreach (var cpu in ProcBlocks("/proc/cpuinfo").GroupBy(b => b.TryGetValue("physical id", out string id) ? id : "0"))
                {
                    var first = cpu.First();
                    objects.Add(new ManagementObject(new Dictionary<string, object>
                    {
                        ["Name"] = first.TryGetValue("model name", out string name) ? name : "",
                        ["CurrentClockSpeed"] = first.TryGetValue("cpu MHz", out string mhz) ? (uint)Math.Round(double.Parse(mhz, Globalization.CultureInfo.InvariantCulture)) : 0u,
                    }));
                }
            }
            else if (_className.Equals("Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
            {
                string memTotal = ProcBlocks("/proc/meminfo").First()["MemTotal"];
                objects.Add(new ManagementObject(new Dictionary<string, object>
                {
                    ["TotalVisibleMemorySize"] = ulong.Parse(memTotal.Split(' ')[0]),
                }));
            }
            else
                throw new NotSupportedException("Nem támogatott WMI osztály: " + _className);
            return new ManagementObjectCollection(objects);
        }

        /// <summary>
        /// The "key : value" lines of a /proc file, in blocks split at empty lines.
        /// </summary>
        private static List<Dictionary<string, string>> ProcBlocks(string path)
        {
            var blocks = new List<Dictionary<string, string>> { new Dictionary<string, string>() };
            foreach (string line in File.ReadAllLines(path))
            {
                int colon = line.IndexOf(':');
                if (colon < 0) { if (blocks.Last().Count > 0) blocks.Add(new Dictionary<string, string>()); continue; }
                blocks.Last()[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return blocks.Where(b => b.Count > 0).ToList();
        }
    }
}
