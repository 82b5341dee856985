/*
 * Holds the XmlSerializer-shaped settings for automatic backups. AutoBackupConfig carries a list
 * of Years entries, and each entry holds one year's backup choices, its company database names,
 * its SQL parameters, target paths, timing text and its last and next run times. The constructors
 * create every list and nested object, so a newly built instance has no null collections to guard
 * against.
 */
using Db.Utils;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BridaRioServiceCommon
{
    public class AutoBackupConfig
    {
        /// <summary>
        /// Applied to a list, XmlElement writes each item as a repeated Years element directly
        /// under the parent, with no wrapping element.
        /// </summary>
        [XmlElement("Years")]
        public List<Years> Years { get; set; }

        public AutoBackupConfig()
        {
            Years = new List<Years>();
        }
    }

    [XmlRoot("config/Evek")]
    public class Years
    {
        [XmlElement("Year")]
        public int Year { get; set; }

        [XmlElement("AllCompanyDb")]
        public bool AllCompanyDb { get; set; }

        [XmlElement("CommonDb")]
        public bool CommonDb { get; set; }

        [XmlElement("SaveToSubDirectoryByDate")]
        public bool SaveToSubDirectoryByDate { get; set; }

        [XmlElement("CompanyDbs")]
        public CompanyDbs CompanyDbs { get; set; }

        [XmlElement("SqlParams")]
        public SqlParams sqlParams { get; set; }

        [XmlElement("SavePath")]
        public string SavePath { get; set; }

        [XmlElement("Timing")]
        public string Timing { get; set; }

        [XmlElement("TimingSetup")]
        public string TimingSetup { get; set; }

        [XmlElement("LastStart")]
        public DateTime LastStart { get; set; }
        [XmlElement("LastStop")]
        public DateTime LastStop { get; set; }
        [XmlElement("NextRun")]
        public DateTime NextRun { get; set; }

        [XmlElement("LocalPath")]
        public string LocalPath { get; set; }

        [XmlElement("NetworkPath")]
        public string NetworkPath { get; set; }

        public Years()
        {
            CompanyDbs = new CompanyDbs();
            sqlParams = new SqlParams();
        }
    }

    [XmlRoot("config/Year/CompanyDbs")]
    public class CompanyDbs
    {
        /// <summary>
        /// Each name becomes its own CompanyDb element, and an empty list writes none.
        /// </summary>
        [XmlElement("CompanyDb")]
        public List<string> CompanyDb { get; set; }

        public CompanyDbs()
        {
            CompanyDb = new List<string>();
        }
    }

}
