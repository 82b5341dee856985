/*
 * Builds a form document for the "08" report from database queries and, in "XML" mode, saves it to
 * resultPath. Make08Xml first adds the root element, then calls XmlForAnyk. That method loads the
 * header tables and the per-sheet lists, builds one M form per employee row, sorts those forms by
 * employee name, and then puts a single A form in front of them. Header values are read once into
 * aLapAdatok and reused by every form. The shared MezoHelper has its mezok pointed at each new
 * XmlBody before any fields are added, so all field calls land in the form currently being built.
 * GenerateXMLOf08Page decides, from the column name, how each database column becomes a field.
 */
using Db.Model.Ceg;
using Db.Utils;
using Helpers;
using Helpers.ANYK;
using Helpers.CSV;
using GlobalVars;
using LinqToDB.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using static Helpers.ANYK.AnykHelper;

namespace Utils._08XML
{
    /// <summary>
    /// Callers set javSorsz, honap, egyediTabla, resultPath and valtozat before calling Make08Xml.
    /// The tables and xDoc are filled during that call and are never reset.
    /// </summary>
    public class MakeXml
    {
        /// <summary>
        /// Passed into the SQL templates through string.Format. Its argument position differs
        /// between templates: it is second for the M query and first for the Nyugdijas and A-sheet
        /// queries.
        /// </summary>
        public string javSorsz { get; set; }
        /// <summary>
        /// The target file for xDoc.Save. It is also passed to AtadasAnykba when the config flag is
        /// on and the path is non-empty.
        /// </summary>
        public string resultPath { get; set; }
        public string honap { get; set; }
        /// <summary>
        /// Only the M and Nyugdijas queries take this value as a format argument.
        /// </summary>
        public string egyediTabla { get; set; }
        public string telephely { get; set; }
        public string szervezet { get; set; }
        /// <summary>
        /// "XML" builds and saves the document, and "Print" calls XmlForPdf. Any other value,
        /// including null, makes Make08Xml return true without doing anything.
        /// </summary>
        public string valtozat;
        /// <summary>
        /// Used as a running flag while sheet _04's columns are visited in order. S1A and every
        /// non-matching column clear it. A non-empty S301/S302/S305/S306/S312 column sets it, and
        /// an empty one leaves it as it was.
        /// </summary>
        public bool _vanadat = false;
        /// <summary>
        /// The last two characters of the current year string. It prefixes every form and sheet id
        /// (for example "YY08M") and is turned back into a full year as "20" + aktEvShort.
        /// </summary>
        string aktEvShort = Constants.AktualisEvStr.Substring(2);
        /// <summary>
        /// Each list is queried once in XmlForAnyk for all employees. MakeMPage then filters it by
        /// M08Azon for each employee.
        /// </summary>
        private List<T0804ext> dtT0804 { get; set; }
        private List<T0805> dtT0805 { get; set; }
        private List<T0806> dtT0806 { get; set; }
        private List<T0806E> dtT0806E { get; set; }
        private List<T0807ext> dtT0807 { get; set; }
        private List<T0808ext> dtT0808 { get; set; }
        private List<T0809ext> dtT0809 { get; set; }
        private List<T080901ext> dtT080901 { get; set; }
        private List<T080902ext> dtT080902 { get; set; }
        private List<T0810ext> dtT0810 { get; set; }
        private List<T0811ext> dtT0811 { get; set; }
        private List<T0812ext> dtT0812 { get; set; }
        /// <summary>
        /// XmlForAnyk replaces this with the sorted copy that SortUserInfo returns, so MakeAPage
        /// adds to that new document.
        /// </summary>
        XDocument xDoc = new XDocument();
        /// <summary>
        /// dt_08A supplies the header values and the A form, and dt_08M has one row per M form.
        /// dtNyugdijas is loaded only so that its row count can go into the A query.
        /// </summary>
        DataTable dt_08A = new DataTable();
        DataTable dt_08M = new DataTable();
        DataTable dtNyugdijas = new DataTable();
        /// <summary>
        /// The constructor loads mh.mdr. MakeMPage and MakeAPage each reassign mh.mezok, which
        /// redirects where every later field call writes.
        /// </summary>
        MezoHelper mh = new MezoHelper();
        /// <summary>
        /// Set by XmlForAnyk. Make08Xml saves the file only when this is true.
        /// </summary>
        bool Vanadat;
        /// <summary>
        /// The declaration order is the order sheets are written in. Each name becomes a sheet id
        /// once underscores become dashes, so _09_01 becomes "YY08M-09-01".
        /// </summary>
        enum Lapok { _04, _05, _06, _07, _08, _09, _09_01, _09_02, _10, _11, _12 }
        /// <summary>
        /// Filled from the first row of dt_08A. Every M form reads its employer and period values
        /// from here.
        /// </summary>
        Dictionary<string, string> aLapAdatok = new Dictionary<string, string>() 
        { {"adozo_adoazonosito_jel", ""},
            {"adozo_adoszam", ""},
            {"adozo_nev", ""},
            {"bevtol", ""},
            {"bevig", ""},
            {"csaladi_vnev", ""},
            {"csaladi_knev", ""}
        };
        /// <summary>
        /// The CSV table loaded here is what AddMezoByMdr uses through mh.
        /// </summary>
        public MakeXml()
        {
            mh.mdr = CsvReader.CsvToDataTable("mdf08.csv");
        }

        /// <summary>
        /// MakeMPage reassigns this to the same four codes on every call.
        /// </summary>
        public string[] Nyugdijkodok { get; set; }
        private static XNamespace ns = Constants.AbevNameSpace;
        /// <summary>
        /// Returns true only when a file was saved in XML mode or when another mode was requested.
        /// It returns false when there was no data or an exception was caught.
        /// </summary>
        public bool Make08Xml()
        {
            if (valtozat == "XML")
            {
                try
                {
                    // The root element must exist before XmlForAnyk runs, because XmlForAnyk only
                    // builds forms when xDoc.Root is not null.
                    xDoc.Declaration = new XDeclaration("1.0", "windows-1250", "");
                    xDoc.Add(new XElement(ns + "nyomtatvanyok"));
                    XmlForAnyk();
                    if (Vanadat)
                    {
                        xDoc.Save(resultPath);
                        // The file is always written first, and the transfer runs only after that
                        // and only when both conditions hold.
                        if (Singletons.CegCfg.AsBool("beallitasok.AtadasANYKba.08", false) && resultPath != string.Empty) AtadasAnykba(resultPath);
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    // Any failure while loading or building is logged with its stack trace and
                    // shown to the user. It is not rethrown, and the method returns false.
                    Singletons.Logger.WriteLog($"{DateTime.Now}, 08 Adatszolgáltatás hiba: {Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.StackTrace}");
                    MessageBox.Show(ex.ToString());
                    return false;
                }
            }
            else if (valtozat == "Print")
            {       
                XmlForPdf();
                return true;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// The M and Nyugdijas queries must run before the A query, because their row counts are
        /// format arguments to it. Every form is built only when the A query returns at least one
        /// row.
        /// </summary>
        private void XmlForAnyk()
        {
            using (DataReaderAsync reader = Db.Utils.Connection.LinqCon.ExecuteReader(
                    string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08M.sql"), honap, javSorsz, egyediTabla, "order by nev")))
            { dt_08M.Load(reader.Reader); }

            using (DataReaderAsync reader = Db.Utils.Connection.LinqCon.ExecuteReader(
                    string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08MNyugdijas.sql"), javSorsz, honap, egyediTabla)))
            { dtNyugdijas.Load(reader.Reader); }

            // The A query receives dt_08M.Rows.Count and dtNyugdijas.Rows.Count as its third and
            // fourth format arguments.
            using (DataReaderAsync reader = Db.Utils.Connection.LinqCon.ExecuteReader(
                   string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08A.sql"), honap, javSorsz, dt_08M.Rows.Count, dtNyugdijas.Rows.Count)))
            { dt_08A.Load(reader.Reader); }
           
            if (xDoc.Root != null && dt_08M.TableName != null && dt_08A.Rows.Count > 0)
            {
                Vanadat = true;
                // Only the first A row is read. Any further A rows are used later, in MakeAPage.
                aLapAdatok["adozo_adoszam"] = dt_08A.Rows[0]["adoszam"].ToString();
                aLapAdatok["adozo_adoazonosito_jel"] = dt_08A.Rows[0]["adoazonosito_jel"].ToString();
                aLapAdatok["adozo_nev"] = dt_08A.Rows[0]["nev"].ToString();
                // The period start is the first day of the month taken from column Honap, which is
                // trimmed of spaces before parsing. For example, a Honap value of " 3" gives
                // "20YY0301".
                aLapAdatok["bevtol"] = new DateTime(Int32.Parse("20" + aktEvShort), Convert.ToInt32(dt_08A.Rows[0]["Honap"].ToString().Trim(' ')), 1).ToString("yyyyMMdd");
                // The period end is the first day of the month, plus one month, minus one day,
                // which is the last day of that month. For example, month 2 gives the 28th or the
                // 29th, depending on the year.
                aLapAdatok["bevig"] = new DateTime(Int32.Parse("20" + aktEvShort), Convert.ToInt32(dt_08A.Rows[0]["Honap"].ToString().Trim(' ')), 1).AddMonths(1).AddDays(-1).ToString("yyyyMMdd");
                aLapAdatok["csaladi_vnev"] = dt_08A.Rows[0]["csaladi_vnev"].ToString();
                aLapAdatok["csaladi_knev"] = dt_08A.Rows[0]["csaladi_knev"].ToString();

                // Soronkénti lapok
                string m04 = string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_04.sql"), honap, javSorsz);
                // All sheet lists are loaded here, before any M form is built, because MakeMPage
                // reads them for every employee.
                dtT0804 = Db.Utils.Connection.LinqCon.Query<T0804ext>(m04).ToList();
                string m05 = string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_05.sql"), honap, javSorsz);
                dtT0805 = Db.Utils.Connection.LinqCon.Query<T0805>(m05).ToList();
                string m06 = string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_06.sql"), honap, javSorsz);
                dtT0806 = Db.Utils.Connection.LinqCon.Query<T0806>(m06).ToList();
                string m07 = string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_07.sql"), honap, javSorsz);
                dtT0807 = Db.Utils.Connection.LinqCon.Query<T0807ext>(m07).ToList();
                string m08 = string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_08.sql"), honap, javSorsz);
                dtT0808 = Db.Utils.Connection.LinqCon.Query<T0808ext>(m08).ToList();
                string m09 = string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_09.sql"), honap, javSorsz);
                dtT0809 = Db.Utils.Connection.LinqCon.Query<T0809ext>(m09).ToList();
                string m09_01 = string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_09_01.sql"), honap, javSorsz);
                dtT080901 = Db.Utils.Connection.LinqCon.Query<T080901ext>(m09_01).ToList();
                string m09_02 = string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_09_02.sql"), honap, javSorsz);
                dtT080902 = Db.Utils.Connection.LinqCon.Query<T080902ext>(m09_02).ToList();
                string m10 = string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_10.sql"), honap, javSorsz);
                dtT0810 = Db.Utils.Connection.LinqCon.Query<T0810ext>(m10).ToList();
                string m11 = string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_11.sql"), honap, javSorsz);
                dtT0811 = Db.Utils.Connection.LinqCon.Query<T0811ext>(m11).ToList();
                string m12 = string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_12.sql"), honap, javSorsz);
                dtT0812 = Db.Utils.Connection.LinqCon.Query<T0812ext>(m12).ToList();


                // Each dt_08M row produces one nyomtatvany element appended to the root.
                foreach (DataRow row in dt_08M.Rows)
                {
                    MakeMPage(row);                 
                }
                // Sorting must happen before MakeAPage. SortUserInfo reads munkavallalo/nev from
                // every form, and only M forms have munkavallalo. MakeAPage then adds the A form
                // to the front of the sorted document.
                xDoc = SortUserInfo(xDoc);
                MakeAPage();
            }
            else
            {
                Vanadat = false;
            }
        }
        private void XmlForPdf()
        {
            
        }
        /// <summary>
        /// Builds one M form for a single employee row. It writes the employer and period header,
        /// the row's own columns on page 1, and then, for each Lapok sheet, that employee's rows
        /// from the matching list. Sheet 06 also gets extra queried fields.
        /// </summary>
        private void MakeMPage(DataRow row)
        {
            // The keys with values here are copied onto every row of every sheet under a sheet
            // suffix. bevtol and bevig stay empty strings but are still written.
            Dictionary<string, string> PdfDict = new Dictionary<string, string>() 
            { {"bevtol", ""},
                {"bevig", ""},
                {"adoazonosito_jel", ""},
                {"adozo_adoszam", ""},
                {"adoszam", ""},
                {"csaladi_titulus", ""},
                {"csaladi_vnev", ""},
                {"csaladi_knev", ""},
            };

            // The employee key. Each sheet list is filtered by comparing M08Azon.ToString() to
            // this value.
            string Azon = row["M08_Azon"].ToString();
            AnykHelper.XmlBody XML = new XmlBody();
            // From here on, every mh call writes into this XmlBody's mezok until MakeAPage
            // reassigns it.
            mh.mezok = XML.mezok;
            mh.kellNulla = new string[] { "330B", "331B", "678A", "678C", "324B", "633C", "626C", "629C", "634C", "316D" };
            Nyugdijkodok = new string[] { "0", "4", "5", "11" };

            mh.AddMezoWithValue(aLapAdatok["adozo_adoszam"], "adozo_adoszam", 1, "", "");
            mh.AddMezoWithValue(aLapAdatok["adozo_adoazonosito_jel"], "adozo_adoazonosito_jel", 1, "", "");
            // When the employer tax id from the A row is empty, the employer name is written.
            // Otherwise the family and given names are written.
            if (aLapAdatok["adozo_adoazonosito_jel"] == "")
            {
                mh.AddMezoWithValue(aLapAdatok["adozo_nev"], "adozo_nev", 1, "", "");
            }
            else
            {
                mh.AddMezoWithValue(aLapAdatok["csaladi_vnev"], "adozo_csaladi_vnev", 1, "", "");
                mh.AddMezoWithValue(aLapAdatok["csaladi_knev"], "adozo_csaladi_knev", 1, "", "");
            }

            XML.tol = new XElement(ns + "tol", aLapAdatok["bevtol"]);
            XML.ig = new XElement(ns + "ig", aLapAdatok["bevig"]);
            XML.idoszak.Add(XML.tol);
            XML.idoszak.Add(XML.ig);

            // These values come from the employee row. The employer tax number comes from the
            // header.
            PdfDict["adoazonosito_jel"] = row["adoazonosito_jel"].ToString();
            PdfDict["adoszam"] = row["Adoszam"].ToString();
            PdfDict["adozo_adoszam"] = aLapAdatok["adozo_adoszam"];
            PdfDict["csaladi_titulus"] = row["csaladi_titulus"].ToString();
            PdfDict["csaladi_vnev"] = row["csaladi_vnev"].ToString();
            PdfDict["csaladi_knev"] = row["csaladi_knev"].ToString();

            // Every column of the M table goes to page 1 with sheet id "YY08M". The nev and
            // adoazonosito_jel columns also fill the munkavallalo element.
            foreach (DataColumn column in dt_08M.Columns)
            {
                GenerateXMLOf08Page(column, row, 1, aktEvShort + "08M", ref XML);
            }
            foreach (Lapok Lap in Enum.GetValues(typeof(Lapok)))
            {
                DataTable Table = new DataTable();

                // For example, Lap _09_02 gives "YY08M-09-02" and Lap _10 gives "YY08M-10".
                string LapName = (aktEvShort + $"08M{Lap}").Replace("_", "-");
                #region Soronkénti lapok
                if (Lap.ToString() == "_04")
                {
                    Table.Clear();
                    Table = Helpers.IEnumToDataTable.IEnumToDataTable.ListToDataTable(dtT0804.Where(x => x.M08Azon.ToString() == Azon).ToList());
                }

                if (Lap.ToString() == "_05")
                {
                    Table.Clear();
                    Table = Helpers.IEnumToDataTable.IEnumToDataTable.ListToDataTable(dtT0805.Where(x => x.M08Azon.ToString() == Azon).ToList());
                }

                if (Lap.ToString() == "_06")
                {
                    Table.Clear();
                    Table = Helpers.IEnumToDataTable.IEnumToDataTable.ListToDataTable(dtT0806.Where(x => x.M08Azon.ToString() == Azon).ToList());
                }

                if (Lap.ToString() == "_07")
                {
                    Table.Clear();
                    Table = Helpers.IEnumToDataTable.IEnumToDataTable.ListToDataTable(dtT0807.Where(x => x.M08Azon.ToString() == Azon).ToList());
                }

                if (Lap.ToString() == "_08")
                {
                    Table.Clear();
                    Table = Helpers.IEnumToDataTable.IEnumToDataTable.ListToDataTable(dtT0808.Where(x => x.M08Azon.ToString() == Azon).ToList());
                }

                if (Lap.ToString() == "_09")
                {
                    Table.Clear();
                    Table = Helpers.IEnumToDataTable.IEnumToDataTable.ListToDataTable(dtT0809.Where(x => x.M08Azon.ToString() == Azon).ToList());
                }

                if (Lap.ToString() == "_09_01")
                {
                    Table.Clear();
                    Table = Helpers.IEnumToDataTable.IEnumToDataTable.ListToDataTable(dtT080901.Where(x => x.M08Azon.ToString() == Azon).ToList());
                }

                if (Lap.ToString() == "_09_02")
                {
                    Table.Clear();
                    Table = Helpers.IEnumToDataTable.IEnumToDataTable.ListToDataTable(dtT080902.Where(x => x.M08Azon.ToString() == Azon).ToList());
                }

                if (Lap.ToString() == "_10")
                {
                    Table.Clear();
                    Table = Helpers.IEnumToDataTable.IEnumToDataTable.ListToDataTable(dtT0810.Where(x => x.M08Azon.ToString() == Azon).ToList());
                }

                if (Lap.ToString() == "_11")
                {
                    Table.Clear();
                    Table = Helpers.IEnumToDataTable.IEnumToDataTable.ListToDataTable(dtT0811.Where(x => x.M08Azon.ToString() == Azon).ToList());
                }

                if (Lap.ToString() == "_12")
                {
                    Table.Clear();
                    Table = Helpers.IEnumToDataTable.IEnumToDataTable.ListToDataTable(dtT0812.Where(x => x.M08Azon.ToString() == Azon).ToList());
                }
                #endregion
                // Sheets with no rows for this employee add no fields, not even the PdfDict
                // copies.
                if (Table.Rows.Count > 0)
                {
                    foreach (DataRow r in Table.Rows)
                    {
                        // The row number is 1-based and follows the order of rows in the filtered
                        // list.
                        int RowNum = Table.Rows.IndexOf(r) + 1;                    
                        if (LapName != aktEvShort + "08A")
                        {
                            foreach (var PdfLine in PdfDict)
                            {
                                // The field name is the lowercased key plus a sheet suffix. For
                                // "09-" sheets the suffix is the last five characters without the
                                // dash, so "YY08M-09-01" gives "0901". Otherwise it is the last
                                // two characters, so "YY08M-05" gives "csaladi_vnev_05".
                                mh.AddMezoWithValue(PdfLine.Value, PdfLine.Key.ToLower() + "_" + (LapName.Contains("09-") ? LapName.Substring(LapName.Length - 5).Replace("-", "") : LapName.Substring(LapName.Length - 2)), RowNum, LapName, "");
                            }
                        }
                        #region Lapokra valo benntelévő mezők
                        // For some sheets, certain columns go through the six-argument overload
                        // with its flag set to true. The condition is usually that a related
                        // column in the same row is non-empty.
                        switch (Lap)
                        {
                            case Lapok._04:
                                foreach (DataColumn column in Table.Columns)
                                {
                                    // Every column name on this sheet other than S1A must be at
                                    // least four characters long, or Substring throws.
                                    if (column.ColumnName == "S1A") { _vanadat = false; }
                                    else if (column.ColumnName.Substring(0, 4) == "S301" || column.ColumnName.Substring(0, 4) == "S302" || column.ColumnName.Substring(0, 4) == "S305" || column.ColumnName.Substring(0, 4) == "S306" || column.ColumnName.Substring(0, 4) == "S312")
                                    {
                                        // Worked case: S301A non-empty sets the flag, so a
                                        // following empty S301B is still passed true. A later
                                        // non-matching column then clears the flag.
                                        if (!r[column].ToString().Equals(string.Empty)) { _vanadat = true; }
                                        
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML, _vanadat);
                                    }
                                    else
                                    {
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML);
                                        _vanadat = false;
                                    }
                                }
                                break;
                            case Lapok._05:
                                foreach (DataColumn column in Table.Columns)
                                {
                                    // Because && binds tighter than ||, this reads as (S323B or
                                    // S322B) with S322A non-empty, or S321B with S321A non-empty.
                                    if ((column.ColumnName == "S323B" || column.ColumnName == "S322B") && !r["S322A"].ToString().Equals(string.Empty) || column.ColumnName == "S321B" && !r["S321A"].ToString().Equals(string.Empty))
                                    {
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML, true);
                                    }
                                    else
                                    {
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML);
                                    }
                                }
                                break;
                            case Lapok._07:
                                foreach (DataColumn column in Table.Columns)
                                {
                                    // When S385C is non-empty, S386C is flagged and S386D goes
                                    // through the normal path. In GenerateXMLOf08Page, S386D is
                                    // kept out of the mdr branch and ends up as the lowercased
                                    // field "s386d".
                                    if ((column.ColumnName == "S386C" || column.ColumnName == "S386D") && !r["S385C"].ToString().Equals(string.Empty))
                                        if (column.ColumnName == "S386C")
                                        {
                                            GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML, true);
                                        }
                                        else
                                        {
                                            GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML);
                                        }
                                    else
                                    {
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML);
                                    }
                                }
                                break;
                            case Lapok._09_01:
                                foreach (DataColumn column in Table.Columns)
                                {
                                    // S605C is flagged only when S604C in the same row has a
                                    // value.
                                    if (column.ColumnName == "S605C" && !r["S604C"].ToString().Equals(string.Empty))
                                    {
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML, true);
                                    }
                                    else
                                    {
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML);
                                    }
                                }
                                break;
                            case Lapok._09_02:
                                foreach (DataColumn column in Table.Columns)
                                {
                                    // S630C is flagged only when S07A is exactly "I". S640C and
                                    // S643C are always flagged.
                                    if ((column.ColumnName == "S630C" && r["S07A"].ToString() == "I")
                                        || column.ColumnName == "S640C" || column.ColumnName == "S643C")
                                    {
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML, true);
                                    }
                                    else
                                    {
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML);
                                    }
                                }
                                break;
                            case Lapok._11:
                                foreach (DataColumn column in Table.Columns)
                                {
                                    // Each C column is flagged when its A column in the same row
                                    // is non-empty.
                                    if (column.ColumnName == "S676C" && !r["S676A"].ToString().Equals(string.Empty) || column.ColumnName == "S677C" && !r["S677A"].ToString().Equals(string.Empty))
                                    {
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML, true);
                                    }
                                    else
                                    {
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML);
                                    }
                                }
                                break;
                            case Lapok._12:
                                foreach (DataColumn column in Table.Columns)
                                {
                                    // This matches columns whose fifth character is E and whose F
                                    // counterpart has a value. For a column named like S701E, the
                                    // code checks S701F. S5A and names starting with "l7" are
                                    // excluded first, so Substring(4, 1) is not reached for them.
                                    // Every other name must be at least five characters long.
                                    if (column.ColumnName != "S5A" && column.ColumnName.Substring(0, 2) != "l7" && column.ColumnName.Substring(4, 1) == "E" && !r[column.ColumnName.Substring(0, 4) + "F"].ToString().Equals(string.Empty))
                                    {
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML, true);
                                    }
                                    else
                                    {
                                        GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML);
                                    }
                                }
                                break;
                            default:
                                // Sheets 06, 08, 09 and 10 have no special columns and write every
                                // column through the five-argument overload.
                                foreach (DataColumn column in Table.Columns)
                                {
                                    GenerateXMLOf08Page(column, r, RowNum, LapName, ref XML);
                                }
                                break;
                        }
                        #endregion
                        #region T0806 EPB igazolások
                        // For sheet 06, a row with a non-empty t0806kod runs four more queries (E0
                        // to E3) with that code. Only the first row of each result is written,
                        // under the same row number and sheet.
                        if (Lap == Lapok._06)
                        {
                            // Calling Any() on the string is true only when it has at least one
                            // character.
                            if (r["t0806kod"].ToString().Any())
                            {
                                for (int i = 0; i < 4; i++)
                                {
                                    DataTable vTable = new DataTable();
                                    using (DataReaderAsync reader = Db.Utils.Connection.LinqCon.ExecuteReader(
                                        string.Format(SqlHelper.GetSqlFromResource($"Utils._08XML.SQL.08XMLDataModule_str08_06_E{i}.sql"), r["t0806kod"].ToString())))
                                    { vTable.Load(reader.Reader); }
                                    if (vTable.Rows.Count > 0)
                                    {
                                        foreach (DataColumn column in vTable.Columns)
                                        {
                                            GenerateXMLOf08Page(column, vTable.Rows[0], RowNum, LapName, ref XML);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                    }
                }
            }
            #region Mezok het
            // Puts the form together: the id and version, the employer block, the munkavallalo
            // block (filled by the nev and adoazonosito_jel cases), the period, and then the
            // fields sorted with AnykHelper.
            XML.nyomtatvanyInfo.Add(new XElement(ns + "nyomtatvanyazonosito", aktEvShort + "08M"));
            XML.nyomtatvanyInfo.Add(new XElement(ns + "nyomtatvanyverzio", Singletons.CegCfg.AsString("NAV.XML.08Verzio", "")));
            XML.adozo.Add(new XElement(ns + "nev", aLapAdatok["adozo_nev"]));
            XML.adozo.Add(new XElement(ns + "adoszam", aLapAdatok["adozo_adoszam"]));
            XML.adozo.Add(new XElement(ns + "adoazonosito", aLapAdatok["adozo_adoazonosito_jel"]));
            XML.nyomtatvanyInfo.Add(XML.adozo);
            XML.nyomtatvanyInfo.Add(XML.munkavallalo);
            XML.nyomtatvanyInfo.Add(XML.idoszak);
            XML.nyomtatvany.Add(XML.nyomtatvanyInfo);
            XML.mezok = AnykHelper.SortXmlElementByEazon(XML.mezok, "mezo");
            XML.nyomtatvany.Add(XML.mezok);
            // Appended in dt_08M order. SortUserInfo reorders the forms afterwards.
            xDoc.Root.Add(XML.nyomtatvany);
            #endregion
        }
        /// <summary>
        /// Builds the single A form from every dt_08A row and the three extra queries, then inserts
        /// it as the first child of the root. It needs dt_08A to have at least one row, which
        /// XmlForAnyk guarantees before calling it.
        /// </summary>
        private void MakeAPage()
        {
            XmlBody XML = new XmlBody();
            // Redirects mh to the A form's fields, so nothing more is written into the last M
            // form.
            mh.mezok = XML.mezok;

            foreach (DataRow row in dt_08A.Rows)
            {
                foreach (DataColumn column in dt_08A.Columns)
                {
                    // When MunkaadoFormakod is "E" and a tax id exists, the name field is skipped.
                    // This matches the header choice of family and given names over the plain
                    // name.
                    if (column.ColumnName == "nev" && row["MunkaadoFormakod"].ToString() == "E" && row["Adoazonosito_jel"].ToString() != "") { continue; }
                    // Every dt_08A row is written with row number 1.
                    GenerateXMLOf08Page(column, row, 1, aktEvShort + "08A", ref XML);
                }
            }
                
            #region A oldalhoz lévő további NYUGDíjasok oldalai            
            // Each row becomes one numbered entry on sheet "YY08A-01-03". Its row number is its
            // 1-based position in the result.
            DataTable tNyugdijasok_01 = new DataTable();
            using (DataReaderAsync reader = Db.Utils.Connection.LinqCon.ExecuteReader(
                    string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_01_03.sql"), javSorsz, honap)))
            { tNyugdijasok_01.Load(reader.Reader); }
            if (tNyugdijasok_01.Rows.Count > 0)
            {
                foreach (DataRow r in tNyugdijasok_01.Rows)
                {
                    int RowNum = tNyugdijasok_01.Rows.IndexOf(r) + 1;
                    string k = r[$"t_08_01_03_kod"].ToString();
                    foreach (DataColumn column in tNyugdijasok_01.Columns)
                    {
                        GenerateXMLOf08Page(column, r, RowNum, aktEvShort + "08A-01-03", ref XML);
                    }
                    // When the row's code is non-empty, three more queries (E0 to E2) add the
                    // first row of each result to the same entry.
                    if (k.Any())
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            DataTable vTable = new DataTable();
                            using (DataReaderAsync reader = Db.Utils.Connection.LinqCon.ExecuteReader(
                                string.Format(SqlHelper.GetSqlFromResource($"Utils._08XML.SQL.08XMLDataModule_str08_01_03_E{i}.sql"), k)))
                            { vTable.Load(reader.Reader); }
                            if (vTable.Rows.Count > 0)
                            {
                                foreach (DataColumn column in vTable.Columns)
                                {
                                    GenerateXMLOf08Page(column, vTable.Rows[0], RowNum, aktEvShort + "08A-01-03", ref XML);
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            #region A oldal 3. szelvénye            
            // All rows here are written as row 1 on sheet "YY08A-03-01". Columns whose names start
            // with "S" are passed with the flag set to true.
            DataTable tTilosSzam_a08 = new DataTable();
            using (DataReaderAsync reader = Db.Utils.Connection.LinqCon.ExecuteReader(
                    string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_03.sql"), javSorsz, honap)))
            { tTilosSzam_a08.Load(reader.Reader); }
            if (tTilosSzam_a08.Rows.Count > 0)
            {
                foreach (DataRow r in tTilosSzam_a08.Rows)
                {
                    foreach (DataColumn column in tTilosSzam_a08.Columns)
                    {
                        if (column.ColumnName.Substring(0, 1) == "S")
                        {
                            GenerateXMLOf08Page(column, r, 1, aktEvShort + "08A-03-01", ref XML, true);
                        }
                        else
                        {
                            GenerateXMLOf08Page(column, r, 1, aktEvShort + "08A-03-01", ref XML);
                        }
                    }
                }
            }
            // These columns are written as row 1 with the plain "YY08A" id. That id sends S-named
            // columns to AddMezoByMdr with an empty sheet id.
            DataTable tNyugdijasok_03 = new DataTable();
            using (DataReaderAsync reader = Db.Utils.Connection.LinqCon.ExecuteReader(
                    string.Format(SqlHelper.GetSqlFromResource("Utils._08XML.SQL.08XMLDataModule_str08_03_03.sql"), javSorsz, honap)))
            { tNyugdijasok_03.Load(reader.Reader); }
            if (tNyugdijasok_03.Rows.Count > 0)
            {
                foreach (DataRow r in tNyugdijasok_03.Rows)
                {
                    foreach (DataColumn column in tNyugdijasok_03.Columns)
                    {
                        GenerateXMLOf08Page(column, r, 1, aktEvShort + "08A", ref XML);
                    }
                }
            }
            #endregion
            #region mezok hozzad

            XML.nyomtatvanyInfo.Add(new XElement(ns + "nyomtatvanyazonosito", aktEvShort + "08A"));

            XML.nyomtatvanyInfo.Add(new XElement(ns + "nyomtatvanyverzio", Singletons.CegCfg.AsString("NAV.XML.08Verzio", "")));
            // The employer block is read straight from the first A row, not from aLapAdatok. The
            // period values are still taken from aLapAdatok.
            XML.adozo.Add(new XElement(ns + "nev", dt_08A.Rows[0]["nev"]));
            XML.adozo.Add(new XElement(ns + "adoszam", dt_08A.Rows[0]["adoszam"]));
            XML.adozo.Add(new XElement(ns + "adoazonosito", dt_08A.Rows[0]["adoazonosito_jel"]));
            XML.tol = new XElement(ns + "tol", aLapAdatok["bevtol"]);
            XML.ig = new XElement(ns + "ig", aLapAdatok["bevig"]);
            XML.idoszak.Add(XML.tol);
            XML.idoszak.Add(XML.ig);
            XML.nyomtatvanyInfo.Add(XML.adozo);
            XML.nyomtatvanyInfo.Add(XML.idoszak);
            XML.nyomtatvany.Add(XML.nyomtatvanyInfo);
            XML.mezok = AnykHelper.SortXmlElementByEazon(XML.mezok, "mezo");
            XML.nyomtatvany.Add(XML.mezok);
            // AddFirst places the A form before all the sorted M forms.
            xDoc.Root.AddFirst(XML.nyomtatvany);
            #endregion
        }
        /// <summary>
        /// Turns one cell into one or more fields, choosing by the lowercased column name. Page ids
        /// equal to "YY08A" get special handling in several cases. Names not listed fall through to
        /// a pattern-based default.
        /// </summary>
        private void GenerateXMLOf08Page(DataColumn column, DataRow row, int rowNum, string _08PageId,ref XmlBody xml)
        {
            string fld_type = "";
            // "D" marks DateTime columns. Only the mdr branch on non-A pages and the final
            // fallback pass it on.
            if (column.DataType.Name == "DateTime")
            {
                fld_type = "D";
            }
            switch (column.ColumnName.ToLower())
            {
                case "nev":
                    // On M pages the name becomes the first child of munkavallalo, which
                    // SortUserInfo sorts by. On the A page it becomes an ordinary field.
                    if (_08PageId != aktEvShort + "08A")
                    {
                        xml.nev = new XElement(ns + "nev", row[column].ToString().Trim(' '));
                        xml.munkavallalo.AddFirst(xml.nev);
                    }
                    else
                    {
                       mh.AddMezoWithColumName(row,column,rowNum,_08PageId,"","");
                    }
                    break;
                case "adoazonosito_jel":
                    if (_08PageId != aktEvShort + "08A")
                    {
                        xml.adoazonosito = new XElement(ns + "adoazonosito", row[column].ToString().Trim(' '));
                        xml.munkavallalo.Add(xml.adoazonosito);
                        // On M pages the tax id is both a munkavallalo child and a field under
                        // "YY08M", whatever the current sheet is.
                        mh.AddMezoWithColumName(row, column, "adoazonosito_jel", rowNum, aktEvShort + "08M", "", "");
                    }
                    else
                    {
                        // On the A page, the same tax id value is copied onto the main sheet and
                        // ten more A sheets, each under its own suffixed field name.
                        mh.AddMezoWithColumName(row, column, "adoazonosito_jel", rowNum, _08PageId, "", "");
                        mh.AddMezoWithColumName(row, column, "adoazonosito_jel_0101", rowNum, aktEvShort + "08A-01-01", "", "");
                        mh.AddMezoWithColumName(row, column, "adoazonosito_jel_0102", rowNum, aktEvShort + "08A-01-02", "", "");
                        mh.AddMezoWithColumName(row, column, "adoazonosito_jel_0201", rowNum, aktEvShort + "08A-02-01", "", "");
                        mh.AddMezoWithColumName(row, column, "adoazonosito_jel_0202", rowNum, aktEvShort + "08A-02-02", "", "");
                        mh.AddMezoWithColumName(row, column, "adoazonosito_jel_0203", rowNum, aktEvShort + "08A-02-03", "", "");
                        mh.AddMezoWithColumName(row, column, "adoazonosito_jel_EUNY", rowNum, aktEvShort + "08A-EUNY", "", "");
                        mh.AddMezoWithColumName(row, column, "adoazonosito_jel_0103", rowNum, aktEvShort + "08A-01-03", "", "");
                        mh.AddMezoWithColumName(row, column, "adoazonosito_jel_0301", rowNum, aktEvShort + "08A-03-01", "", "");
                        mh.AddMezoWithColumName(row, column, "adoazonosito_jel_0302", rowNum, aktEvShort + "08A-03-02", "", "");
                        mh.AddMezoWithColumName(row, column, "adoazonosito_jel_0303", rowNum, aktEvShort + "08A-03-03", "", "");
                    }
                    break;
                case "adoszam":
                    // The tax number is written only for the A page. M pages get it through
                    // PdfDict and the header instead.
                    if (_08PageId == aktEvShort + "08A")
                    {
                        mh.AddMezoWithColumName(row, column, "adoszam", rowNum, _08PageId, "", "");
                        mh.AddMezoWithColumName(row, column, "adoszam_0101", rowNum, aktEvShort + "08A-01-01", "", "");
                        mh.AddMezoWithColumName(row, column, "adoszam_0102", rowNum, aktEvShort + "08A-01-02", "", "");
                        mh.AddMezoWithColumName(row, column, "adoszam_0201", rowNum, aktEvShort + "08A-02-01", "", "");
                        mh.AddMezoWithColumName(row, column, "adoszam_0202", rowNum, aktEvShort + "08A-02-02", "", "");
                        mh.AddMezoWithColumName(row, column, "adoszam_0203", rowNum, aktEvShort + "08A-02-03", "", "");
                        mh.AddMezoWithColumName(row, column, "adoszam_EUNY", rowNum, aktEvShort + "08A-EUNY", "", "");
                        mh.AddMezoWithColumName(row, column, "adoszam_0103", rowNum, aktEvShort + "08A-01-03", "", "");
                        mh.AddMezoWithColumName(row, column, "adoszam_0301", rowNum, aktEvShort + "08A-03-01", "", "");
                        mh.AddMezoWithColumName(row, column, "adoszam_0302", rowNum, aktEvShort + "08A-03-02", "", "");
                        mh.AddMezoWithColumName(row, column, "adoszam_0303", rowNum, aktEvShort + "08A-03-03", "", "");
                    }
                    break;
                case "lapszam_0103":
                    mh.AddMezoWithColumName(row, column, "lapszam_0103", rowNum, aktEvShort + "08A-01-03", "", "");
                    break;
                case "ismetelt_onellenorzes":
                    mh.AddMezoWithColumName(row, column, "ismetelt_onellenorzes", rowNum, aktEvShort + "08A-03-01", "", "");
                    break;
                case "oldalszam_08":
                case "oldalszam_09":
                case "oldalszam_0901":
                case "oldalszam_0902":
                case "oldalszam_10":
                case "oldalszam_11":
                case "oldalszam_12":
                    // The page number written is the row number, not the cell's value. For
                    // example, the third row of a sheet gets "3".
                    mh.AddMezoWithValue(rowNum.ToString(), column.ColumnName, rowNum, _08PageId, "");
                    break;
                case "_08_nem_biztositott":
                case "_0102bevallas_oka":
                case "_0102_elszamolo_x":
                    // The leading underscore is dropped. For example, "_08_nem_biztositott"
                    // becomes "08_nem_biztositott", and it is written with an empty sheet id.
                    mh.AddMezoWithColumName(row, column, column.ColumnName.Substring(1).ToLower(), rowNum, "", "", "");
                    break;
                case "_08_tbj_27":
                    // The name is formed the same way as in the cases above, but the current sheet
                    // id is kept.
                    mh.AddMezoWithColumName(row, column, column.ColumnName.Substring(1).ToLower(), rowNum, _08PageId, "", "");
                    break;
                case "bevtol":
                    // The cell value is ignored, and the period start from aLapAdatok is written
                    // instead.
                    mh.AddMezoWithValue(aLapAdatok["bevtol"], column.ColumnName.ToLower(), rowNum, _08PageId, "");
                    break;
                case "bevig":
                    mh.AddMezoWithValue(aLapAdatok["bevig"], column.ColumnName.ToLower(), rowNum, _08PageId, "");
                    break;
                case "lapszam_euny":
                case "nev_euny":
                    // The sheet id goes into the fifth argument instead of the fourth.
                    mh.AddMezoWithColumName(row, column, column.ColumnName.ToLower(), rowNum, "", _08PageId, "");
                    break;
                case "_08_art1_11":
                    // These three columns get fixed field names through AddMezoWithDirekt.
                    mh.AddMezoWithDirekt(row, column, "08_Art1_11", rowNum, _08PageId, "", "");
                    break;
                case "ekho_jelolje_10":
                    mh.AddMezoWithDirekt(row, column, "ekho_jelolje_10", rowNum, _08PageId, "", "");
                    break;
                case "sportolo_jelolese_10":
                    mh.AddMezoWithDirekt(row, column, "sportolo_jelolese_10", rowNum, _08PageId, "","");
                    break;
                default:
                    // Columns whose Caption starts with "S" and contains a digit are mapped
                    // through the mdr table. On the A page the sheet id and field type are left
                    // empty.
                    if (column.Caption.StartsWith("S") && column.Caption.Any(char.IsDigit) && column.ColumnName != "S386D")
                    {
                        if (_08PageId == aktEvShort + "08A")
                             mh.AddMezoByMdr(row, column, rowNum, "", "", false, "");
                        else
                            mh.AddMezoByMdr(row, column, rowNum, _08PageId, "", false, fld_type);
                        
                    }
                    else if (column.ColumnName == "S386A")
                    {
                        mh.AddMezoWithDirekt(row, column, "A386", rowNum, _08PageId, "", "");
                    }
                    else if(column.ColumnName.Substring(0, 4) == "EUNY")
                    {
                        // Column names reaching this point must be at least four characters long,
                        // or Substring throws. For example, "EUNY12" becomes "[EUNY]12", and the
                        // name must have at least six characters.
                        mh.AddMezoWithDirekt(row, column, "[EUNY]" + column.ColumnName.Substring(4, 2), rowNum, _08PageId, "", "");
                    }
                    else if (column.ColumnName.Substring(0,2) == "l7")
                    {
                        // For example, a name starting "l7ab" becomes "l7ab". Any name that gets
                        // here needs at least four characters.
                        mh.AddMezoWithDirekt(row, column, "l7" + column.ColumnName.Substring(2, 2), rowNum, _08PageId, "", "");
                    }
                    else
                    {
                        // Any other column becomes a field named after its lowercased column name,
                        // carrying the "D" type when it is a date.
                        mh.AddMezoWithColumName(row,column,column.ColumnName.ToLower(),rowNum,_08PageId,"",fld_type);
                    }
                    break;             
            }
        }
        /// <summary>
        /// Ignores xml and sends the cell to AddMezoByMdr with the given flag and no field type,
        /// whatever the column name.
        /// </summary>
        private void GenerateXMLOf08Page(DataColumn column, DataRow row, int rowNum, string _08PageId, ref XmlBody xml, bool vanadat)
        {
            mh.AddMezoByMdr(row, column, rowNum, _08PageId, "", vanadat, "");
        }
        /// <summary>
        /// Builds a new document with the same declaration and root name. It contains the
        /// nyomtatvany elements ordered by munkavallalo/nev, and a missing nev sorts first. Every
        /// form must contain nyomtatvanyinformacio/munkavallalo, or the chained Element calls
        /// throw.
        /// </summary>
        private XDocument SortUserInfo(XDocument UserInfo)
        {
            return new XDocument(UserInfo.Declaration,
                new XElement(UserInfo.Root.Name,
                    from user in UserInfo.Root.Descendants(ns + "nyomtatvany")
                    orderby (string)user.Element(ns + "nyomtatvanyinformacio").Element(ns + "munkavallalo").Element(ns + "nev")
                    select user));
        }

    }
}
