/*
 * Builds an XML form document from database rows and saves it to resultPath. Make1041Xml picks a
 * field-mapping CSV and creates the document root. XmlKeszit then runs resource SQL queries into
 * three DataTables and, when rows exist, calls MakeT1041Page or MakeT1042Page depending on
 * alkalmimv. The page builders add header elements, then pass every row and column through
 * GenerateXMLRows, GenerateXMLRowsT and GenerateXMLRowsP, which map each cell to a field name on
 * the shared mh helper. Set the public properties before calling Make1041Xml, because the queries
 * and the choice of page read them.
 */
using Db.Utils;
using LinqToDB;
using LinqToDB.Data;
using ANYK = Helpers.ANYK;
using CsvReader = Helpers.CSV.CsvReader;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Utils._T1041XML
{
    public class MakeT1041Xml
    {
        #region Variables
        #region 1041

        public bool _vanadat = false;
        public string resultPath { get; set; }
        public string honap { get; set; }
        public string egyediTabla { get; set; }
        public string tobbmunkaltato { get; set; }
        public string alkalmimv { get; set; }
        public string egynapos { get; set; }
        public string iktatoszam { get; set; }

        private DataTable dtCeg { get; set; }
        private bool Vanadat;

        
        #endregion

        private XDocument xDoc = new XDocument();

        private DataTable dt_T1041A = new DataTable();
        private DataTable dt_T1041M = new DataTable();
        private DataTable dt_T1041P = new DataTable();

        private ANYK.MezoHelper mh = new ANYK.MezoHelper();

        /// <summary>
        /// aktEvShort drops the first two characters of the year string, so a four-character year
        /// keeps its last two. A string shorter than two characters throws when the object is
        /// created.
        /// </summary>
        private string aktEvLong = GlobalVars.Constants.AktualisEvStr;
        private string aktEvShort = GlobalVars.Constants.AktualisEvStr.Substring(2);


        private string _aktEv = GlobalVars.Constants.AktualisEvStr;

        /// <summary>
        /// The root, header and adozo elements built here are qualified with this namespace.
        /// </summary>
        private static XNamespace ns = GlobalVars.Constants.AbevNameSpace;


        /// <summary>
        /// GenerateXMLRowsT sets this from the mdb column of the current 26 row, and MakeT1041Page
        /// reads it right afterwards as the loop count for the strpotlap26_m queries. If a row has
        /// no mdb column, the value from the previous row is kept.
        /// </summary>
        private int _munkaltatodb = 0;
        #endregion

        #region Main

        public MakeT1041Xml()
        {
        }

        /// <summary>
        /// Returns true only when data was found and the file was saved. Returns false when there
        /// was nothing to write or when an exception was raised inside the try block.
        /// </summary>
        public bool Make1041Xml()
        {  
            // The mapping CSV is loaded before the try block, so a failure while reading it goes
            // to the caller instead of being logged here. Any alkalmimv value other than "0"
            // selects the T1042 mapping.
            if (alkalmimv == "0")
                mh.mdr = CsvReader.CsvToDataTable("mdfT1041.csv");
            else
                mh.mdr = CsvReader.CsvToDataTable("mdfT1042.csv");
            try
            {
                // XDocument.Save writes the file using the encoding declared here.
                xDoc.Declaration = new XDeclaration("1.0", "windows-1250", "");

                // XmlKeszit checks that this root exists, and both page builders append to it, so
                // it must be created before they run.
                xDoc.Add(new XElement(ns + "nyomtatvanyok"));

              
                XmlKeszit();

                if (Vanadat)
                {
                    xDoc.Save(resultPath);

                    // The handover runs only after a successful save, and only when the config
                    // flag is on and a non-empty path was given.
                    if (GlobalVars.Singletons.CegCfg.AsBool("beallitasok.AtadasANYKba.T1041", false) && resultPath != string.Empty)
                        ANYK.AnykHelper.AtadasAnykba(resultPath);

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                GlobalVars.Singletons.Logger.WriteLog(DateTime.Now + ", T1041 Adatszolgáltatás hiba: " + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);

                MessageBox.Show(ex.ToString());
                return false;

            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Loads the detail tables before the strCeg query, because their row counts are
        /// substituted into that query's text. Sets Vanadat, which Make1041Xml uses to decide
        /// whether to save.
        /// </summary>
        private void XmlKeszit()
        {
                      
            if (alkalmimv == "0") //eseti mv
            {
                // string.Format fills the numbered placeholders of the SQL resource text with
                // egynapos, tobbmunkaltato and egyediTabla, in that order.
                using (DataReaderAsync dr = Connection.LinqCon.ExecuteReader(string.Format(SqlHelper.GetSqlFromResource("Utils._T1041XML.SQL.strpotlap13.sql"), egynapos, tobbmunkaltato, egyediTabla)))
                {
                    dt_T1041M.Load(dr.Reader);
                }

                //eseti mv-nél két munkáltatons létezik a 26 potlap
                if (tobbmunkaltato == "1")
                {
                    // This runs only when tobbmunkaltato is "1". Otherwise dt_T1041P stays empty
                    // and passes 0 as its count below.
                    using (DataReaderAsync dr = Connection.LinqCon.ExecuteReader(string.Format(SqlHelper.GetSqlFromResource("Utils._T1041XML.SQL.strpotlap26.sql"), egyediTabla)))
                    {
                        dt_T1041P.Load(dr.Reader);
                    }
                }

                // The placeholders receive the 13 row count, the 26 row count, 0 for the 23 count,
                // then tobbmunkaltato and iktatoszam. For example, 5 rows and 0 rows give 5, 0, 0.
                using (DataReaderAsync dr = Connection.LinqCon.ExecuteReader(string.Format(SqlHelper.GetSqlFromResource("Utils._T1041XML.SQL.strCeg.sql"), dt_T1041M.Rows.Count, dt_T1041P.Rows.Count, 0, tobbmunkaltato, iktatoszam)))
                {
                    dt_T1041A.Load(dr.Reader);
                }

                // Output needs a header row plus at least one row in either detail table.
                if (xDoc.Root != null && dt_T1041A.Rows.Count > 0 && (dt_T1041M.Rows.Count > 0 || dt_T1041P.Rows.Count > 0))
                {
                    Vanadat = true;
                    MakeT1041Page();
                }
                else
                {
                    Vanadat = false;
                }
            }
            else //alkalmi munkaviszony
            {
                using (DataReaderAsync dr = Connection.LinqCon.ExecuteReader(string.Format(SqlHelper.GetSqlFromResource("Utils._T1041XML.SQL.strpotlap23.sql"), egyediTabla)))
                {
                    dt_T1041M.Load(dr.Reader);
                }


                // Only the third count is filled in this branch: 0, 0, then the 23 row count.
                using (DataReaderAsync dr = Connection.LinqCon.ExecuteReader(string.Format(SqlHelper.GetSqlFromResource("Utils._T1041XML.SQL.strCeg.sql"), 0, 0, dt_T1041M.Rows.Count, tobbmunkaltato, iktatoszam)))
                {
                    dt_T1041A.Load(dr.Reader);
                }
            

                // Requires both a header row and at least one 23 row; otherwise nothing is saved.
                if (xDoc.Root != null && dt_T1041M.Rows.Count > 0 && dt_T1041A.Rows.Count > 0)
                {
                    Vanadat = true;
                    MakeT1042Page();
                }
                else
                {
                    Vanadat = false;
                }

            }
        }

        /// <summary>
        /// Builds one form. Header fields come from the first dt_T1041A row, then all 13 rows
        /// follow, then each 26 row together with its indexed detail rows. The sorted field list is
        /// then appended to the document root.
        /// </summary>
        private void MakeT1041Page()
        {
            ANYK.AnykHelper.XmlBody xml = new ANYK.AnykHelper.XmlBody();

            // Only the first header row is used, even if the query returns more.
            GenerateXMLRows(dt_T1041A, dt_T1041A.Rows[0], ref xml.mezok, "Folap", "T1041");

            xml.nyomtatvanyInfo.Add(new XElement(ns + "nyomtatvanyazonosito", aktEvShort + "T1041"));
            xml.nyomtatvanyInfo.Add(new XElement(ns + "nyomtatvanyverzio", GlobalVars.Singletons.CegCfg.AsString("NAV.XML.T1041Verzio", "")));
            xml.adozo.Add(new XElement(ns + "nev", dt_T1041A.Rows[0]["adozo_neve"]));
            xml.adozo.Add(new XElement(ns + "adoszam", dt_T1041A.Rows[0]["adoszam"]));
            xml.adozo.Add(new XElement(ns + "adoazonosito", dt_T1041A.Rows[0]["adoazonosito"]));
            xml.nyomtatvanyInfo.Add(xml.adozo);
            xml.nyomtatvany.Add(xml.nyomtatvanyInfo);
            xml.mezok = ANYK.AnykHelper.SortXmlElementByEazon(xml.mezok, "mezo");


            // mh is pointed at the sorted field element, so the row loops below map into the same
            // element.
            mh.mezok = xml.mezok;
            mh.kellNulla = new string[] { };
            if (dt_T1041M.Rows.Count > 0)
            {
                foreach (DataRow row in dt_T1041M.Rows)
                {
                    // rowNumber is the row's 1-based position and becomes the row index of each
                    // field; the first row gets 1.
                    int rowNumber = dt_T1041M.Rows.IndexOf(row) + 1;
                    foreach (DataColumn column in dt_T1041M.Columns)
                    {
                        GenerateXMLRowsT(column, row, rowNumber,"13.potlap", ref xml);
                    }
                }
            }
            if (dt_T1041P.Rows.Count > 0)
            {
                foreach (DataRow row in dt_T1041P.Rows)
                {
                    int rowNumber = dt_T1041P.Rows.IndexOf(row) + 1;

                    foreach (DataColumn column in dt_T1041P.Columns)
                    {
                        GenerateXMLRowsT(column, row, rowNumber, "26.potlap", ref xml);
                    }

                    // The GenerateXMLRowsT calls just above set _munkaltatodb from this row's mdb
                    // column, so the column loop must run before this loop.
                    for (int i = 0; i < _munkaltatodb; i++)
                    {
                        // The detail query index is 1-based: with _munkaltatodb set to 3, the
                        // query runs for indexes 1, 2 and 3.
                        int _MDetailP = i + 1;


                        DataTable dt_T1041PM = new DataTable();
                        using (DataReaderAsync dr = Connection.LinqCon.ExecuteReader(string.Format(SqlHelper.GetSqlFromResource("Utils._T1041XML.SQL.strpotlap26_m.sql"), egyediTabla, _MDetailP)))
                        {
                            dt_T1041PM.Load(dr.Reader);
                        }


                        if (dt_T1041PM.Rows.Count > 0)
                        {
                            // Only the row at the same position as the current 26 row is used. For
                            // example, for the second 26 row and index 3, the second row of the
                            // index-3 result is mapped with field suffix "3". If that result has
                            // fewer rows, nothing is added.
                            foreach (DataRow rowpm in dt_T1041PM.Rows.Cast<DataRow>().Skip(rowNumber - 1).Take(1))
                            {
                                // This equals rowNumber, because the row was taken at position
                                // rowNumber - 1.
                                int rowpmNumber = dt_T1041PM.Rows.IndexOf(rowpm) + 1;
                                foreach (DataColumn column in dt_T1041PM.Columns)
                                {
                                    GenerateXMLRowsP(column, rowpm, rowpmNumber, "26.potlap", ref xml, _MDetailP.ToString());
                                }
                            }
                        }
                    }

                }

            }

            // Sorting again orders the fields added by the row loops together with the header
            // fields.
            xml.mezok = ANYK.AnykHelper.SortXmlElementByEazon(xml.mezok, "mezo");
            xml.nyomtatvany.Add(xml.mezok);
            xDoc.Root.Add(xml.nyomtatvany);
        }

        /// <summary>
        /// Maps each column of one row to a field through mh, always with row index 1, and hands
        /// the resulting element back through mezok. With nyomtAzonosito "T1041", adoszam,
        /// adoazonosito and ugyintezo_nev are added under their own names; any other value maps
        /// them to fixed field names.
        /// </summary>
        private void GenerateXMLRows(DataTable dtColumns, DataRow row, ref XElement mezok, string lapAzonosito = "", string nyomtAzonosito = "")
        {
            int _rowNum = 1;
            mh.mezok = mezok;

            // dtype is never reset inside the loop. Once a DateTime kelt column sets it to "D",
            // any adoszam, adoazonosito or ugyintezo_nev column that comes later under T1041 also
            // passes "D".
            string dtype = "";
            foreach (DataColumn column in dtColumns.Columns)
            {
                switch (column.ColumnName.ToLower())
                {

                    case "adoszam":
                        //hiába töltjük ki minden kód "A" oldalt eltároljuk
                        if (nyomtAzonosito == "T1041")
                            mh.AddMezoWithColumName(row, column, column.ColumnName.ToLower(), _rowNum, lapAzonosito, "", dtype);
                        else
                            mh.AddMezoWithDirekt(row, column, "[folap]A1", _rowNum, lapAzonosito, "", "");
                        break;
                    case "adoazonosito":
                        //hiába töltjük ki minden kód "A" oldalt eltároljuk
                        if (nyomtAzonosito == "T1041")
                            mh.AddMezoWithColumName(row, column, column.ColumnName.ToLower(), _rowNum, lapAzonosito, "", dtype);
                        else
                            mh.AddMezoWithDirekt(row, column, "[folap]A2", _rowNum, lapAzonosito, "", "");
                        break;
                    case "potlapok13_szama":
                        mh.AddMezoWithDirekt(row, column, "13potlapok_szama", _rowNum, lapAzonosito, "", "");

                        break;
                    case "potlapok26_szama":
                        mh.AddMezoWithDirekt(row, column, "26potlapok_szama", _rowNum, lapAzonosito, "", "");
                        break;
                    case "potlapok23_szama":
                        mh.AddMezoWithDirekt(row, column, "[folap]A3", _rowNum, lapAzonosito, "", "");
                        break;
                    case "kelt":

                        if (column.DataType.Name == "DateTime")
                            dtype = "D";
                        mh.AddMezoWithColumName(row, column, column.ColumnName.ToLower(), _rowNum, lapAzonosito, "", dtype);
                        
                        break;
                    case "ugyintezo_nev":
                        if (nyomtAzonosito == "T1041")
                            mh.AddMezoWithColumName(row, column, column.ColumnName.ToLower(), _rowNum, lapAzonosito, "", dtype);
                        else
                            mh.AddMezoWithDirekt(row, column, "ugyintezo_neve", _rowNum, lapAzonosito, "", "");
                        break;
                    default:
                        // Caption equals ColumnName unless it is set otherwise. A column such as
                        // S12 is passed the form identifier; any other column gets an empty one.
                        if (column.Caption.StartsWith("S") && column.Caption.Any(char.IsDigit))
                            mh.AddMezoWithColumName(row, column, _rowNum, lapAzonosito, nyomtAzonosito, "");
                        else
                            mh.AddMezoWithColumName(row, column, _rowNum, lapAzonosito, "", "");
                        break;
                }
            }
            // mezok is a ref parameter, so this line puts the element mh ended with into the
            // caller's variable.
            mezok = mh.mezok;
        }
        /// <summary>
        /// Maps one cell of a detail row to one or two fields. Lapazonosito "23potlap" renames
        /// p13_adoszam, p13_adoazonosito and unlisted columns. The 13 and 26 callers pass
        /// "13.potlap" and "26.potlap", so they take the other branches.
        /// </summary>
        private void GenerateXMLRowsT(DataColumn column, DataRow row, int rowNum, string Lapazonosito, ref ANYK.AnykHelper.XmlBody xml)
        {
            string dtype = "";
            // The "D" type is applied only in the belepes and default branches.
            if (column.DataType.Name == "DateTime")
                dtype = "D";
            switch (column.ColumnName.ToLower())
            {

                case "p13_adozo_neve":
                    mh.AddMezoWithDirekt(row, column, "13P_adozo_neve", rowNum, Lapazonosito, "", "");
                    break;
                case "p13_adoszam":
                    if (Lapazonosito == "23potlap")
                        mh.AddMezoWithDirekt(row, column, "Kivon_fogl_adoszama", rowNum, Lapazonosito, "", "");
                    else
                        mh.AddMezoWithDirekt(row, column, "13P_adoszam", rowNum, Lapazonosito, "", "");
                    break;
                case "p13_adoazonosito":
                    if (Lapazonosito == "23potlap")
                        mh.AddMezoWithDirekt(row, column, "Kivon_fogl_adoazonosito", rowNum, Lapazonosito, "", "");
                    else
                        mh.AddMezoWithDirekt(row, column, "13P_adoazonosito", rowNum, Lapazonosito, "", "");
                    break;
                case "p26_adozo_neve":
                    mh.AddMezoWithDirekt(row, column, "26P_adozo_neve", rowNum, Lapazonosito, "", "");
                    break;
                case "p26_adoszam":
                    mh.AddMezoWithDirekt(row, column, "26P_adoszam", rowNum, Lapazonosito, "", "");
                    break;
                case "p26_adoazonosito":
                    mh.AddMezoWithDirekt(row, column, "26P_adoazonosito", rowNum, Lapazonosito, "", "");
                    break;
                case "adoazonositojel":
                    mh.AddMezoWithDirekt(row, column, "26P_dolgozo_adoazon", rowNum, Lapazonosito, "", "");
                    break;
                case "tajszam":
                    mh.AddMezoWithDirekt(row, column, "26P_dolgozo_taj", rowNum, Lapazonosito, "", "");
                    break;
                case "belepes":
                    mh.AddMezoWithDirekt(row, column, "26P_jogviszony_kezdet", rowNum, Lapazonosito, "", dtype);
                    break;
                case "mdb":
                    // This case stores a count instead of writing a field. Convert.ToInt16 throws
                    // on an empty or non-numeric value, and Make1041Xml's catch turns that into a
                    // false result.
                    _munkaltatodb = Convert.ToInt16(row["mdb"].ToString());
                    break;
                case "csaladi_utonev1":
                    // Splits the trimmed value at its first space into two fields. "Ab Cd Ef"
                    // gives "Ab" for this column and "Cd Ef" for csaladi_utonev2; a value without
                    // a space leaves the second field empty. The szulinev and anyja cases below
                    // split the same way.
                    mh.AddMezoWithValue(FirstFirstName(row[column].ToString().Trim()), column.ColumnName.ToLower(), rowNum, Lapazonosito, "");

                    mh.AddMezoWithValue(SecondFirstName(row[column].ToString().Trim()), "csaladi_utonev2", rowNum, Lapazonosito, "");
                    break;
                case "szulinev1":
                    mh.AddMezoWithValue(FirstFirstName(row[column].ToString().Trim()), column.ColumnName.ToLower(), rowNum, Lapazonosito, "");
                   

                    mh.AddMezoWithValue(SecondFirstName(row[column].ToString().Trim()), "szulinev2", rowNum, Lapazonosito, "");
                    break;
                case "anyja1":
                    mh.AddMezoWithValue(FirstFirstName(row[column].ToString().Trim()), column.ColumnName.ToLower(), rowNum, Lapazonosito, "");
                    
                    mh.AddMezoWithValue(SecondFirstName(row[column].ToString().Trim()), "anyja2", rowNum, Lapazonosito, "");
                    break;
                default:
                    // Unlisted columns use their own name as the field name, prefixed with "[p23]"
                    // on the 23 form.
                    if (Lapazonosito == "23potlap")
                        mh.AddMezoWithDirekt(row, column, "[p23]"+column.ColumnName, rowNum, Lapazonosito, "", dtype);
                    else
                        mh.AddMezoWithDirekt(row, column, column.ColumnName, rowNum, Lapazonosito, "", dtype);
                    break;
            }
        }

        /// <summary>
        /// Adds the detail index sorsz to each field name so that fields of different indexes stay
        /// apart. With sorsz "2", cimtipus becomes cim_SL_2, jelleg_nev becomes 26_jelleg2_nev and
        /// a column x becomes 26P_x2. Only cimtipus is passed without the date type.
        /// </summary>
        private void GenerateXMLRowsP(DataColumn column, DataRow row, int rowNum, string Lapazonosito, ref ANYK.AnykHelper.XmlBody xml, string sorsz)
        {
            string dtype = "";
            if (column.DataType.Name == "DateTime")
                dtype = "D";
            switch (column.ColumnName.ToLower())
            {

                case "cimtipus":
                    mh.AddMezoWithDirekt(row, column, "cim_SL_" + sorsz, rowNum, Lapazonosito, "", "");
                    break;
                case "jelleg_nev":
                    mh.AddMezoWithDirekt(row, column, "26_jelleg"+ sorsz + "_nev", rowNum, Lapazonosito, "",dtype);
                    break;
                default:
                    mh.AddMezoWithDirekt(row, column, "26P_"+column.ColumnName+ sorsz, rowNum, Lapazonosito, "", dtype);
                    break;
            }
        }
        #endregion
        /// <summary>
        /// Follows the same flow as MakeT1041Page for the other form. The header comes from the
        /// first dt_T1041A row, without a nev element, then every dt_T1041M row is mapped as
        /// "23potlap".
        /// </summary>
        private void MakeT1042Page()
        {
            ANYK.AnykHelper.XmlBody xml = new ANYK.AnykHelper.XmlBody();

            // Passing "T1042" makes GenerateXMLRows map adoszam, adoazonosito and ugyintezo_nev to
            // fixed field names.
            GenerateXMLRows(dt_T1041A, dt_T1041A.Rows[0], ref xml.mezok, "Folap", "T1042");

            xml.nyomtatvanyInfo.Add(new XElement(ns + "nyomtatvanyazonosito", aktEvShort + "T1042E"));
            xml.nyomtatvanyInfo.Add(new XElement(ns + "nyomtatvanyverzio", GlobalVars.Singletons.CegCfg.AsString("NAV.XML.T1042EVerzio", "")));
            xml.adozo.Add(new XElement(ns + "adoszam", dt_T1041A.Rows[0]["adoszam"]));
            xml.adozo.Add(new XElement(ns + "adoazonosito", dt_T1041A.Rows[0]["adoazonosito"]));
            xml.nyomtatvanyInfo.Add(xml.adozo);
            xml.nyomtatvany.Add(xml.nyomtatvanyInfo);
            xml.mezok = ANYK.AnykHelper.SortXmlElementByEazon(xml.mezok, "mezo");


            mh.mezok = xml.mezok;
            mh.kellNulla = new string[] { };
            if (dt_T1041M.Rows.Count > 0)
            {
                foreach (DataRow row in dt_T1041M.Rows)
                {
                    int rowNumber = dt_T1041M.Rows.IndexOf(row) + 1;
                    foreach (DataColumn column in dt_T1041M.Columns)
                    {
                        GenerateXMLRowsT(column, row, rowNumber, "23potlap", ref xml);
                    }
                }
            }
            xml.mezok = ANYK.AnykHelper.SortXmlElementByEazon(xml.mezok, "mezo");
            xml.nyomtatvany.Add(xml.mezok);
            xDoc.Root.Add(xml.nyomtatvany);
        }

        /// <summary>
        /// Returns the text before the first space, or the whole string when there is none. "Ab Cd"
        /// gives "Ab", and an empty string gives an empty string.
        /// </summary>
        string FirstFirstName(string AFullFirstName)
        {
            int LNameLength;
            bool LSpaceFound;
            string Result = AFullFirstName;

            LSpaceFound = false;
            LNameLength = AFullFirstName.Length;
            for (int i = 0; i < LNameLength; i++)
                if (((AFullFirstName.Substring(i, 1) == " " && !LSpaceFound)))
                {
                    Result = AFullFirstName.Substring(0, i);
                    LSpaceFound = true;
                    break;
                }

            return Result;
        }

        /// <summary>
        /// Returns the text after the first space, or an empty string when there is none. Only the
        /// first space is removed, so "Ab  Cd" with two spaces gives " Cd".
        /// </summary>
        string SecondFirstName(string AFullFirstName)
        {
            int LNameLength;
            bool LSpaceFound;
            string Result = "";

            LSpaceFound = false;
            LNameLength = AFullFirstName.Length;
            for (int i = 0; i < LNameLength; i++)
                if (((AFullFirstName.Substring(i, 1) == " " && !LSpaceFound)))
                {
                    Result = AFullFirstName.Substring(i + 1, LNameLength - i - 1);
                    LSpaceFound = true;
                    break;
                }

            return Result;
        }
    }

}
