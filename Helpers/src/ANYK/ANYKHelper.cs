/*
 * Builds the field list of a namespaced form document and hands a finished XML file to an import
 * batch. MezoHelper looks up each value's field code (eazon) in the mdr table, either by a
 * letter-and-number column caption or by an Adoazon name. It then passes the value to AddMezo,
 * which formats numbers and dates, drops values that should not appear, fills in row numbers and
 * appends a mezo element to mezok. mezok, mdr and kellNulla must be set before any Add call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Classes;
using System.Windows.Forms;

namespace Helpers.ANYK
{
    public static class AnykHelper
    {
       
        /// <summary>
        /// Namespace shared by the elements built here; MezoHelper holds the same URI, so elements
        /// from both classes match.
        /// </summary>
        static XNamespace ns = "http://www.apeh.hu/abev/nyomtatvanyok/2005/01";
        /// <summary>
        /// Egy fileban van a csop összes adatra
        /// </summary>
        public static void AtadasAnykba(string fileName)
        {
            string cmdFile = "";
            try
            {
                // The batch is looked for in the folder from the beallitasok.ANYKUtvonal setting;
                // with an empty setting only the bare file name is left.
                cmdFile = Path.Combine(GlobalVars.Singletons.CegCfg.AsString("beallitasok.ANYKUtvonal", ""), "abevjava_start_import.bat");
                Process p = new Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = cmdFile;
                // Quoted, so a path with spaces reaches the batch as one argument.
                p.StartInfo.Arguments = "\"" + fileName + "\"";
                // The process is started and not waited for, so this returns before the import
                // ends; a failure to start, or to read the setting, lands in the catch below.
                p.Start();
            }
            catch
            {
                MessageBox.Show("Nincs feltöltve az ABEV útvonal mező, vagy nem jó helyre mutat. Az átadás nem lehetséges! \nABEV indító file: " + cmdFile + " XML file: " + fileName);
            }
        }

        /// <summary>
        /// Returns a new element with xe's name that holds every descendant, at any depth, named
        /// elementName. They are ordered by their eazon attribute as strings, so "10" sorts before
        /// "9" unless the codes have the same width. A matching descendant without eazon throws.
        /// The elements already have a parent, so LINQ to XML adds copies and xe is left unchanged.
        /// </summary>
        public static XElement SortXmlElementByEazon(XElement xe, string elementName)
        {
            return new XElement(xe.Name,
                    from child in xe.Descendants(ns + elementName)
                    orderby child.Attribute("eazon").Value
                    select child);
        }

        /// <summary>
        /// Skeleton of a form document: the fixed elements start empty in the shared namespace,
        /// while tol, ig, nev and adoazonosito stay null until the caller creates them.
        /// </summary>
        public class XmlBody
        {
            public XElement nyomtatvany = new XElement(ns + "nyomtatvany");
            public XElement nyomtatvanyInfo = new XElement(ns + "nyomtatvanyinformacio");
            public XElement adozo = new XElement(ns + "adozo");
            public XElement munkavallalo = new XElement(ns + "munkavallalo");
            public XElement idoszak = new XElement(ns + "idoszak");
            public XElement tol = null;
            public XElement ig = null;
            public XElement nev = null;
            public XElement adoazonosito = null;
            public XElement mezok = new XElement(ns + "mezok");

        }
    }

    /// <summary>
    /// Each public Add method builds a filter on mdr and takes the field code from column 9 of the
    /// first matching row; when nothing matches, no element is added.
    /// </summary>
    public class MezoHelper
    {
        /// <summary>
        /// The enum value of a caption's last letter is used as the Oszlop number, so X is 0, A is
        /// 1 and O is 15.
        /// </summary>
        enum Betuk {
            X,
            A,
            B,
            C,
            D,
            E,
            F,
            G,
            H,
            I,
            J,
            K,
            L,
            M,
            N,
            O
        };

        public XElement mezok { get; set; }
        public DataTable mdr { get; set; }
        /// <summary>
        /// Four-character codes compared with characters 8 to 11 of eazon; zero values of these
        /// fields are still written.
        /// </summary>
        public string[] kellNulla { get; set; }

        private XNamespace ns = "http://www.apeh.hu/abev/nyomtatvanyok/2005/01";


        /// <summary>
        /// Finds the field code for a caption. The last letter gives Oszlop and the characters
        /// between the first and the last give Sor, with one leading zero dropped. For example,
        /// "R012B" gives Oszlop 2, Sor 12, and "15A" gives Oszlop 1, Sor 5. A last character
        /// outside Betuk throws.
        /// </summary>
        public void AddMezoByMdr(DataRow row, DataColumn column, int rowNum, string LapAzonosito = "", string NyomtatvanyAzon = "", bool kelladat = false, string xtype = "")
        {
            string Sql = string.Format("Oszlop = '{0}' and Sor = '{1}'", ((int)Enum.Parse(typeof(Betuk), column.Caption[column.Caption.Length - 1].ToString())).ToString(), column.Caption.Substring(1).StartsWith("0") ? column.Caption.Substring(2, column.Caption.Length - 3) : column.Caption.Substring(1, column.Caption.Length - 2));

            // Lap and Nyomtatvany narrow the match only when given; empty strings leave them out.
            if (LapAzonosito != "")
                Sql = Sql + string.Format(" and Lap = '{0}'", LapAzonosito);

            if (NyomtatvanyAzon != "")
                Sql = Sql + string.Format(" and Nyomtatvany = '{0}'", NyomtatvanyAzon);


            DataRow[] foundrow = mdr.Select(Sql);
            if (foundrow.Any())
                AddMezo(row[column], foundrow[0][9].ToString(), rowNum, kelladat, xtype);
        }

        /// <summary>
        /// Matches the column's name, lower-cased, as Adoazon and writes that column's value with
        /// kelladat false.
        /// </summary>
        public void AddMezoWithColumName(DataRow row, DataColumn column, int rowNum, string LapAzonosito = "", string NyomtatvanyAzon = "", string xtype = "")
        {
            string Sql = string.Format("Adoazon = '{0}'", column.ColumnName.ToLower());
            if (LapAzonosito != "")
                Sql = Sql + string.Format(" and Lap = '{0}'", LapAzonosito);

            if (NyomtatvanyAzon != "")
                Sql = Sql + string.Format(" and Nyomtatvany = '{0}'", NyomtatvanyAzon);


            DataRow[] foundrow = mdr.Select(Sql);
            if (foundrow.Any())
                AddMezo(row[column], foundrow[0][9].ToString(), rowNum, false, xtype);
        }

        /// <summary>
        /// Same as the overload above, but matches the given columnName, also lower-cased, while
        /// the value still comes from column.
        /// </summary>
        public void AddMezoWithColumName(DataRow row, DataColumn column, string columnName, int rowNum, string LapAzonosito = "", string NyomtatvanyAzon = "", string xtype = "")
        {
            string Sql = string.Format("Adoazon = '{0}'", columnName.ToLower());
            if (LapAzonosito != "")
                Sql = Sql + string.Format(" and Lap = '{0}'", LapAzonosito);

            if (NyomtatvanyAzon != "")
                Sql = Sql + string.Format(" and Nyomtatvany = '{0}'", NyomtatvanyAzon);


            DataRow[] foundrow = mdr.Select(Sql);
            if (foundrow.Any())
                AddMezo(row[column], foundrow[0][9].ToString(), rowNum, false, xtype);
        }

        /// <summary>
        /// Writes a ready value, matching columnName exactly as given, with kelladat false and no
        /// date conversion.
        /// </summary>
        public void AddMezoWithValue(string value, string columnName, int rowNum, string LapAzonosito = "", string NyomtatvanyAzon = "")
        {
            string Sql = string.Format("Adoazon = '{0}'", columnName);
            if (LapAzonosito != "")
                Sql = Sql + string.Format(" and Lap = '{0}'", LapAzonosito);

            if (NyomtatvanyAzon != "")
                Sql = Sql + string.Format(" and Nyomtatvany = '{0}'", NyomtatvanyAzon);

            DataRow[] foundrow = mdr.Select(Sql);
            if (foundrow.Any())
                AddMezo(value, foundrow[0][9].ToString(), rowNum);
        }

        /// <summary>
        /// Like the named AddMezoWithColumName overload, but columnName is matched as given, not
        /// lower-cased.
        /// </summary>
        public void AddMezoWithDirekt(DataRow row, DataColumn column, string columnName, int rowNum, string LapAzonosito = "", string NyomtatvanyAzon = "", string xtype = "" )
        {
            string Sql = string.Format("Adoazon = '{0}'", columnName);
            if (LapAzonosito != "")
                Sql = Sql + string.Format(" and Lap = '{0}'", LapAzonosito);

            if (NyomtatvanyAzon != "")
                Sql = Sql + string.Format(" and Nyomtatvany = '{0}'", NyomtatvanyAzon);

            DataRow[] foundrow = mdr.Select(Sql);
            if (foundrow.Any())
                AddMezo(row[column], foundrow[0][9].ToString(), rowNum,false,xtype);
        }

        /// <summary>
        /// comma is the index of the first '.', or of ',' when there is no '.'. Without kelladat,
        /// an empty value is skipped, and a number with a separator after its first character is
        /// cut to its integer part. "12.50" gives "12", while "0.00" gives "" and is dropped,
        /// unless characters 8 to 11 of eazon (which must then be at least 12 long) are in
        /// kellNulla. A value with no separator, such as "0", stays as it is.
        /// </summary>
        public void AddMezo(object adat, string eazon, int rowNum = 1, bool kelladat = false, string xtype = "")
        {
            decimal dval;
            DateTime dt;
            int comma = adat.ToString().IndexOf(".");
            if (comma == -1)
                comma = adat.ToString().IndexOf(",");

            if (!adat.ToString().Equals(String.Empty) && !kelladat)
            {
                if (comma > 0 && Decimal.TryParse(adat.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out dval))
                    //ha van benne pont és nagyobb mint 0 vagy 0 de benne van a  kellnulla-ba akkor betesszük egybe
                    adat = ((dval != 0M) || ((dval == 0M) && kellNulla.Contains(eazon.Substring(8, 4)))) ? adat.ToString().Substring(0, comma) : "";

                // For date fields, a value DateTime can parse is written as yyyyMMdd; anything
                // else is written unchanged.
                if (xtype == "D")
                {
                    if (DateTime.TryParse(adat.ToString(), out dt))
                        adat = dt.ToString("yyyyMMdd");
                }
                    

                if (!adat.ToString().Equals(String.Empty))
                {
                    XElement mezo = new XElement(ns + "mezo", adat);
                    // A code holding XXXX marks a repeated row field: rowNum fills it as four
                    // digits, so rowNum 7 gives 0007.
                    mezo.SetAttributeValue("eazon", eazon.Contains("XXXX") ? eazon.Replace("XXXX", rowNum.ToString("D4")) : eazon);
                    mezok.Add(mezo);
                }
            }
            else if (kelladat)
            {
                if (comma > 0 && Decimal.TryParse(adat.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out dval))
                    adat = adat.ToString().Substring(0, comma);

                if (xtype == "D")
                {
                    if (DateTime.TryParse(adat.ToString(), out dt))
                        adat = dt.ToString("yyyyMMdd");
                }

                if (!adat.ToString().Equals(String.Empty))
                {
                    XElement mezo = new XElement(ns + "mezo", adat);
                    mezo.SetAttributeValue("eazon", eazon.Contains("XXXX") ? eazon.Replace("XXXX", rowNum.ToString("D4")) : eazon);
                    mezok.Add(mezo);
                }
            }
        }
    }
}
