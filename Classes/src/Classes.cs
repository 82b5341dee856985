/*
 * Holds plain data types for an operation outcome, SQL Server connection settings, SFTP settings
 * and a description of the machine and database. SqlParams and sFTPParams carry XmlSerializer
 * attributes that map each property to an element. MentesParams is a struct: its hardware
 * properties are worked out from the environment and WMI queries on every read, and callers set
 * the rest. MentesParamsXML has the same fields as a serializable class under the root element
 * COMMENT. Its memory property is named PhysMemory, not TotalPhysMem, so copying from MentesParams
 * has to map that one by name.
 */
using System;
using System.Globalization;
using System.Management;
using System.Text;
using System.Xml.Serialization;



namespace Classes
{
    /// <summary>
    /// Pairs a success flag with a message; msg starts as an empty string rather than null.
    /// </summary>
    public class Result
    {
        public Result(bool default_succes = false)
        {
            succes = default_succes;
            msg = "";
        }
        public bool succes { get; set; }
        public string msg { get; set; }
    }


    [XmlRoot(ElementName = "config/SqlParams")]
    public class SqlParams
    {
        /// <summary>
        /// Holds the password as UTF-8 bytes and is assigned only through the Pw setter.
        /// </summary>
        byte[] _pw;

        public SqlParams()
        {
            SqlServer = "";
            User = "";
            // Assigning Pw here fills _pw, so the getter has bytes to decode. Without it,
            // Encoding.GetString would get a null array and throw.
            Pw = "";
            // XmlSerializer runs this parameterless constructor before reading elements, so these
            // values stay in place for any element missing from the XML.
            InitialCatalog = "master";
            Sspi = false;
            AppName = "";
        }

        [XmlElement(ElementName = "SqlServer")]
        public string SqlServer { get; set; }

        [XmlElement(ElementName = "User")]
        public string User { get; set; }

        [XmlElement(ElementName = "Pw")]
        public string Pw
        {
            get { return Encoding.UTF8.GetString(_pw); }
            set
            {
                // Pw is kept as UTF-8 bytes and decoded on each read; assigning null throws here.
                _pw = Encoding.UTF8.GetBytes(value);
            }
        }


        [XmlElement(ElementName = "Sspi")]
        public bool Sspi { get; set; }

        [XmlElement(ElementName = "InitialCatalog")]
        public string InitialCatalog { get; set; }

        [XmlElement(ElementName = "AppName")]
        public string AppName { get; set; }

    }

    public class sFTPParams
    {
        public sFTPParams()
        {
            sFTPHost = "";
            // Port stays 0 when the XML has no sFTPPort element.
            sFTPPort = 0;
            sFTPPw = "";
            sFTPUser = "";
            sFTPRoot = "";
        }

        [XmlElement(ElementName = "sFTPHost")]
        public string sFTPHost { get; set; }

        [XmlElement(ElementName = "sFTPPort")]
        public int sFTPPort { get; set; }

        [XmlElement(ElementName = "sFTPPw")]
        public string sFTPPw { get; set; }

        [XmlElement(ElementName = "sFTPUser")]
        public string sFTPUser { get; set; }

        [XmlElement(ElementName = "sFTPRoot")]
        public string sFTPRoot { get; set; }
    }

    /// <summary>
    /// In default(MentesParams), the settable strings are null and ExpressEdition is false.
    /// </summary>
    public struct MentesParams
    {
        public string ComputerName 
        { 
            get { 
                return Environment.MachineName; 
            }                                       
        }
        public string UserName { get; set; }
        public string Megjegyzes { get; set; }
        public string PlatformId
        {
            get { 
                return Environment.OSVersion.VersionString; 
            }
        }
        /// <summary>
        /// Each read of these three properties runs a fresh WMI query, so repeated reads cost a
        /// query each time. CPURevision always returns an empty string.
        /// </summary>
        public string ProcessorType { get { return GetProcType(); } }
        public string TotalPhysMem { get { return GetMemorySize(); } }
        public string CPUSpeed { get { return GetCPUSpeed(); } }
        public string CPURevision { get { return ""; } }
        public string Cegneve { get; set; }
        public string AktualisEv { get; set; }
        public string VerzioSzam { get; set; }
        public string UgyfelSzam { get; set; }
        public string SQLServerVersion { get; set; }
        public string SQLServerCollation { get; set; }
        public string DBSize { get; set; }

        public string Naplo { get; set; }
        public string DBAzonosito { get; set; }
        public string Anonim { get; set; }

        public bool ExpressEdition { get; set; }


        /// <summary>
        /// Walks every Win32_Processor instance and keeps the Name of the last one. It returns an
        /// empty string if the query yields none.
        /// </summary>
        string GetProcType()
        { 

            string proc = "";
            ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_Processor");
            foreach (ManagementObject mo in mos.Get())
            {
                proc = mo["Name"].ToString();
            }

            return proc;
        }

        string GetMemorySize()
        {

            // The invariant culture's NumberFormatInfo is read-only and would throw on a setter,
            // so a clone is edited instead. With a space as the group separator, the "#,0" format
            // writes groups of three digits.
            NumberFormatInfo fi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            fi.NumberGroupSeparator = " ";
            string meminfo = "";
            ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
            // Only one operating system instance is expected, but the last one wins if there are
            // more. Convert.ToInt32 throws OverflowException above Int32.MaxValue KiB.
            foreach (ManagementObject mo in mos.Get())
            {
                // TotalVisibleMemorySize is reported in kilobytes. Example: 16 777 216 becomes
                // "16 777 216 KiB".
                meminfo = Convert.ToInt32(mo["TotalVisibleMemorySize"]).ToString("#,0", fi) + " KiB";
            }


            return meminfo;
        }


        string GetCPUSpeed()
        {
            NumberFormatInfo fi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
            fi.NumberGroupSeparator = " ";

            string speed = "";
            // As in GetProcType, the last processor's clock speed wins on machines with several
            // processors.
            ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_Processor");
            foreach (ManagementObject mo in mos.Get())
            {
                // CurrentClockSpeed is in MHz. Example: 2 600 becomes "2 600 Mhz".
                speed = Convert.ToInt32(mo["CurrentClockSpeed"]).ToString("#,0", fi) + " Mhz";
            }


            return speed;

        }

    }

    /// <summary>
    /// Uses the same element names as the MentesParams properties, except PhysMemory. The empty
    /// constructor lets XmlSerializer create instances.
    /// </summary>
    [XmlRoot(ElementName = "COMMENT")]
    public class MentesParamsXML
    {

        public MentesParamsXML() { }
       
        [XmlElement(ElementName = "ComputerName")]
        public string ComputerName {get;set; }
        [XmlElement(ElementName = "UserName")]
        public string UserName { get; set; }
        [XmlElement(ElementName = "Megjegyzes")]
        public string Megjegyzes { get; set; }
        [XmlElement(ElementName = "PlatformId")]
        public string PlatformId { get; set; }
        [XmlElement(ElementName = "ProcessorType")]
        public string ProcessorType { get; set; }
        /// <summary>
        /// Takes the TotalPhysMem value of MentesParams, for example "16 777 216 KiB".
        /// </summary>
        [XmlElement(ElementName = "PhysMemory")]
        public string PhysMemory { get; set; }
         [XmlElement(ElementName = "CPUSpeed")]
        public string CPUSpeed { get; set; }
        [XmlElement(ElementName = "CPURevision")]
        public string CPURevision { get; set; }
        [XmlElement(ElementName = "Cegneve")]
        public string Cegneve { get; set; }
        [XmlElement(ElementName = "AktualisEv")]
        public string AktualisEv { get; set; }
        [XmlElement(ElementName = "VerzioSzam")]
        public string VerzioSzam { get; set; }
        [XmlElement(ElementName = "UgyfelSzam")]
        public string UgyfelSzam { get; set; }
        [XmlElement(ElementName = "SQLServerVersion")]
        public string SQLServerVersion { get; set; }
        [XmlElement(ElementName = "SQLServerCollation")]
        public string SQLServerCollation { get; set; }
        [XmlElement(ElementName = "DBSize")]
        public string DBSize { get; set; }
        [XmlElement(ElementName = "Naplo")]
        public string Naplo { get; set; }
        [XmlElement(ElementName = "DBAzonosito")]
        public string DBAzonosito { get; set; }
        [XmlElement(ElementName = "Anonim")]
        public string Anonim { get; set; }

    }


}
