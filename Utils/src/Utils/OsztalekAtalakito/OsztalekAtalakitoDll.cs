/*
 * Converts an Excel sheet of dividend data into a 2108 declaration XML: one A page for the
 * employer, followed by one M page for each accepted row. Get08XmlFromXls loads the parameters by
 * guid into static fields, reads the sheet and hands it to CreateXml, which relies on those fields
 * and on the helper methods below. A row is dropped into an error table when its birth date fails
 * CheckDatum or when CheckKilepett's database query finds a match. If HONAP differs between rows,
 * no XML is written at all. A non-empty error table is saved as an xlsx next to the input and
 * reported in a message box.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using System.Xml.Linq;
using ExcelHelper;
using System;
using System.Reflection;
using System.Windows.Forms;
using Db.Model.Ceg;
using Db.Utils;
using Helpers;
using LinqToDB;
using LinqToDB.Data;

namespace Utils.OsztalekAtalakito
{
    /// <summary>
    /// Dll a hibatlanul beretkezett adatokat tartalmazó excel fájlból 08-as bevallást tartalmazó xml-é alakítja.
    /// </summary>
    public static class OsztalekAtalakitoDll
    {
        /// <summary>
        /// Set only by Get08XmlFromXls and read by CreateXml and its helpers, so they must be
        /// loaded before CreateXml runs.
        /// </summary>
        private static string _xlsPath;
        private static string _resultPath;
        private static string _verzio;
        private static string _adozoNev;
        private static string _adoszam;
        private static string _adozoAdoazonosito;
        private static int _aktualisEv;
        /// <summary>
        /// Holds every company row loaded by GetCegadat; only the first row is used.
        /// </summary>
        private static List<TCegadatok> dtCeg { get; set; }

        /// <summary>
        /// A függvény meghívása, az excel fájlból készít xml-t.
        /// </summary>
        /// <param name="guid">A paraméterek képzett xml guidja.</param>
        /// <returns>A művelet státusza.</returns>
        public static int Get08XmlFromXls(string guid)
        {
            // Any exception, including those rethrown by CreateXml, is shown in a message box and
            // yields 0 instead of 1.
            try
            {
                var xmlGuid = Connection.LinqCon.GetTable<QueueParamter>().Where(s => s.Id == Guid.Parse(guid)).ToList().FirstOrDefault();
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlGuid.Paramter);
                var paramElementList = xmlDoc.DocumentElement.SelectNodes("/XML");

                _xlsPath = paramElementList[0]["XlsPath"].InnerText;
                _resultPath = paramElementList[0]["ResultPath"].InnerText;
                _verzio = paramElementList[0]["Verzio"].InnerText;
                _adozoNev = paramElementList[0]["AdozoNev"].InnerText;
                // Dashes are stripped, so "12345678-1-12" is stored as "12345678112". Both the A
                // page and every M page use this form.
                _adoszam = paramElementList[0]["AdoSzam"].InnerText.Replace("-", "");
                _adozoAdoazonosito = paramElementList[0]["AdozoAdoazonosito"].InnerText;
                // int.Parse throws on a non-numeric year, which aborts the conversion through the
                // catch below.
                _aktualisEv = int.Parse(paramElementList[0]["AktualisEv"].InnerText);

                // The column names of this table must match the names used below, such as NEV,
                // ADOAZON, HONAP and SZULDAT; indexing a row by a missing name throws.
                var hibaExcessTable = ExcelHelper.ExcelHelper.FillDataFromXls(_xlsPath, 1, true);
                CreateXml(hibaExcessTable);
                return 1;
            }
            catch (Exception e)
            {
                MessageBox.Show(String.Format("Hiba az átalakítás során: {0}", e.Message));
                return 0;

            }
        }

        /// <summary>
        /// Az xml létrehozásáért felelős függvény.
        /// </summary>
        /// <param name="hibaExcel">A hibaExcess fájl table.</param>
        private static void CreateXml(DataTable hibaExcel)
        {
            var doc = new XDocument();
            doc.Declaration = new XDeclaration("1.0", "utf-8", "");
            doc.Add(new XElement(ns + "nyomtatvanyok"));
            var missing = Missing.Value;
            // Collects rejected rows with their reason. It is written to an xlsx only if it ends
            // up with at least one row.
            var hibor = new DataTable();
            hibor.Columns.Add("Nev");
            hibor.Columns.Add("Adoazonosito");
            hibor.Columns.Add("Honap");
            hibor.Columns.Add("Hiba");

            try
            {
                // Ensures the A page is added once, before the first M page, and that its period
                // comes from the first accepted row.
                var pageInProcess = false;

                // With mixed months the error table gets a single row that has only the Hiba
                // column filled, and no XML file is saved.
                if (CheckNemAzonosHonap(hibaExcel))
                {
                    var dr = hibor.NewRow();
                    dr["Hiba"] = String.Format("A HONAP oszlopban eltérő értékek szerepelnek, a bevallás nem készíthető el.");
                    hibor.Rows.Add(dr);
                }
                else
                {
                    foreach (DataRow drError in hibaExcel.Rows)
                    {

                        // CheckDatum has already added the error row, so the row is just skipped
                        // here.
                        if (CheckDatum(drError, hibor))
                        {
                            continue;
                        }

                        if (CheckKilepett(drError))
                        {

                            var xn = new XElement(ns + "nyomtatvany");
                            var xn2 = new XElement(ns + "nyomtatvanyinformacio");
                            var xn3 = new XElement(ns + "adozo");
                            var xn4 = new XElement(ns + "munkavallalo");
                            var xn5 = new XElement(ns + "idoszak");
                            XElement tol = null;
                            XElement ig = null;
                            XElement nev = null;
                            XElement adoazonosito = null;
                            XElement xn7 = null;


                            if (!pageInProcess)
                            {

                                if (doc.Root != null && hibaExcel.TableName != null)
                                {
                                    // The page count is set once the M pages are written, below.
                                    var aPage = GenerateAPageData(drError, hibaExcel.Rows.Count);
                                    doc.Root.Add(aPage);
                                    pageInProcess = true;
                                }
                            }

                            if (hibaExcel.TableName != null)
                            {
                                // Every M page starts with the employer's tax number and name, and
                                // then gets one field per recognised column.
                                xn7 = new XElement(ns + "mezok");
                                AddMezo(ref xn7, _adoszam, "0A0001C001A");
                                AddMezo(ref xn7, _adozoNev, "0A0001C003A");
                            }



                            // Fields are added in the order the columns appear in the sheet.
                            // Columns not named in the switch are ignored.
                            foreach (DataColumn dr in hibaExcel.Columns)
                            {


                                switch (dr.ColumnName)
                                {
                                    case "NEV":
                                        // Splits at the first space into surname and the rest,
                                        // e.g. "Kiss Anna Mária" gives "Kiss" and "Anna Mária". A
                                        // one-word name has no second part, and its field is left
                                        // empty.
                                        var splitNev = drError[dr].ToString().Trim(' ').Split(new[] { ' ' }, 2);
                                        nev = new XElement(ns + "nev", drError[dr].ToString().Trim(' '));
                                        xn4.AddFirst(nev);
                                        AddMezo(ref xn7, splitNev[0], "0A0001C018A");
                                        AddMezo(ref xn7, splitNev.ElementAtOrDefault(1), "0A0001C019A");


                                        break;
                                    case "ADOAZON":
                                        adoazonosito = new XElement(ns + "adoazonosito", drError[dr].ToString().Trim(' '));
                                        xn4.Add(adoazonosito);
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0A0001C007A");
                                        break;
                                    case "HONAP":
                                        // The period runs from the first to the last day of the
                                        // HONAP month in _aktualisEv. For example, HONAP 2 gives
                                        // the 1st and the 28th or 29th, depending on the year. A
                                        // HONAP outside 1 to 12 throws and aborts the whole
                                        // conversion.
                                        tol = new XElement(ns + "tol", new DateTime(_aktualisEv, Convert.ToInt32(drError[dr].ToString().Trim(' ')), 1).ToString("yyyyMMdd"));
                                        ig = new XElement(ns + "ig", new DateTime(_aktualisEv, Convert.ToInt32(drError[dr].ToString().Trim(' ')), 1).AddMonths(1).AddDays(-1).ToString("yyyyMMdd"));
                                        xn5.Add(tol);
                                        xn5.Add(ig);
                                        AddMezo(ref xn7, new DateTime(_aktualisEv, Convert.ToInt32(drError[dr].ToString().Trim(' ')), 1).ToString("yyyyMMdd"), "0A0001E001A");
                                        AddMezo(ref xn7, new DateTime(_aktualisEv, Convert.ToInt32(drError[dr].ToString().Trim(' ')), 1).AddMonths(1).AddDays(-1).ToString("yyyyMMdd"), "0A0001E002A");

                                        break;
                                    case "SZULNEV":
                                        // Birth name and mother's name are split the same way as
                                        // NEV, at the first space into two fields.
                                        var splitSzulNev = drError[dr].ToString().Trim(' ').Split(new[] { ' ' }, 2);
                                        AddMezo(ref xn7, splitSzulNev[0], "0A0001C023A");
                                        AddMezo(ref xn7, splitSzulNev.ElementAtOrDefault(1), "0A0001C024A");

                                        break;
                                    case "ANYJANEV":
                                        var splitAnyjNev = drError[dr].ToString().Trim(' ').Split(new[] { ' ' }, 2);
                                        AddMezo(ref xn7, splitAnyjNev[0], "0A0001C025A");
                                        AddMezo(ref xn7, splitAnyjNev.ElementAtOrDefault(1), "0A0001C026A");

                                        break;
                                    case "SZULDAT":
                                        // CheckDatum has already confirmed at least 8 characters
                                        // and a valid yyyyMMdd start, so a value in the form
                                        // yyyy.MM.dd. becomes yyyyMMdd. Anything after the eighth
                                        // character is dropped.
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' ').Replace(".", string.Empty).Substring(0, 8), "0A0001C028A");
                                        break;
                                    case "NEME":
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0A0001C008A");
                                        break;
                                    case "ALLAMPOLG":
                                        // Only the first two characters are kept; a value shorter
                                        // than two characters makes Substring throw.
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' ').Substring(0, 2), "0A0001C009A");
                                        break;
                                    case "SZULHELY":
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0A0001C027A");
                                        break;
                                    // Each amount column is written unchanged under two field ids,
                                    // so both fields always hold the same value.
                                    case "OSZTALÉK BR":
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0E0001C0364BA");
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0E0001C0369BA");
                                        break;
                                    case "OSZTALÉKADÓ":
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0E0001C0364DA");
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0E0001C0369DA");
                                        break;
                                    case "LEVONT OSZTADÓ":
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0E0001C0364EA");
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0E0001C0369EA");
                                        break;
                                    case "SZOCHO ALAP":
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0E0001D0385AA");
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0E0001D0385CA");
                                        break;
                                    case "SZOCHOLEVONT":
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0E0001D0386CA");
                                        AddMezo(ref xn7, drError[dr].ToString().Trim(' '), "0E0001D0386DA");
                                        break;
                                    default:
                                        break;
                                }
                            }

                            if (doc.Root != null)
                            {
                                // The M page header carries the form id, the version, the
                                // employer, the employee element filled from NEV and ADOAZON, and
                                // the period.
                                xn2.Add(new XElement(ns + "nyomtatvanyazonosito", "2108M"));
                                xn2.Add(new XElement(ns + "nyomtatvanyverzio", _verzio));
                                xn3.Add(new XElement(ns + "nev", _adozoNev));
                                xn3.Add(new XElement(ns + "adoszam", _adoszam));
                                xn3.Add(new XElement(ns + "adoazonosito", _adozoAdoazonosito));

                                xn2.Add(xn3);
                                xn2.Add(xn4);
                                xn2.Add(xn5);
                                xn.Add(xn2);
                                xn.Add(xn7);
                                doc.Root.Add(xn);
                            }
                        }
                        else
                        {
                            // Reached when CheckKilepett finds a matching record for this tax id
                            // and month.
                            var dr = hibor.NewRow();
                            dr["Nev"] = drError["NEV"].ToString();
                            dr["Adoazonosito"] = drError["ADOAZON"].ToString();
                            dr["Honap"] = drError["HONAP"].ToString();
                            dr["Hiba"] = String.Format("Ezzel az adóazonosítóval szerepel dolgozó az állományban. Kimarad a feldolgozásból.");
                            hibor.Rows.Add(dr);
                            continue;
                        }


                    }
                    // The A page's page count is the number of M pages written after it.
                    doc.Root.Descendants(ns + "mezo").FirstOrDefault(m => (string)m.Attribute("eazon") == "0A0001C044A")?.SetValue(doc.Root.Elements().Count() - 1);
                    // Saving happens only in the uniform-month branch and overwrites any existing
                    // file at _resultPath.
                    doc.Save(_resultPath);
                }

                // The error list is saved in the input's folder as hibalista_ plus the input file
                // name plus a 17-digit timestamp down to the millisecond. For example, data.xlsx
                // gives hibalista_data followed by the digits.
                if (hibor.Rows.Count >= 1)
                {
                    var e = new ExcelHelper.ExcelHelper();
                    var hibaPath = Path.GetDirectoryName(_xlsPath) + @"\hibalista_" + Path.GetFileNameWithoutExtension(_xlsPath) + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xlsx";
                    e.SaveDataSetAsExcel(hibor, hibaPath, true, null, null, null, false);
                    MessageBox.Show(String.Format(@"Az XML készítés befejeződött, de vannak hibás sorok, ezek kimaradnak a feldolgozásból. A hiba állomány megtalálható a(z) {0} útvonalon"
                       , hibaPath));
                }
                else
                    MessageBox.Show("Sikeres átalakítás!");

            }
            catch (Exception e)
            {
                // Only the message is passed on, and Get08XmlFromXls shows it in its message box.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Ellenőrzi, hogy a dokumentum rekordjai egy hónapra vannak-e szabályozva.
        /// </summary>
        /// <param name="dtXls">A feldolgozand dátum tábla.</param>
        /// <returns>Ellenőrzés státusza</returns>
        private static bool CheckNemAzonosHonap(DataTable dtXls)
        {
            // An empty table counts as uniform. Values are compared as trimmed text, so "1" and
            // "01" count as different months.
            if (dtXls.Rows.Count > 0)
            {
                var honap = dtXls.Rows[0]["HONAP"].ToString().Trim(' ');
                foreach (DataRow dr in dtXls.Rows)
                {
                    if (honap != dr["HONAP"].ToString().Trim(' ')) return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Ellenőrzi, hogy a dátum formátum megfelelő-e.
        /// </summary>
        /// <param name="drError">A dátum táblából a feldolgozandó sor.</param>
        /// <param name="hibaExcel">A hibák excelbe beiratása</param>
        /// <returns>Ellenőrzés státusza.</returns>
        private static bool CheckDatum(DataRow drError, DataTable hibaExcel)
        {
            var result = false;

            // The length check comes first so Substring cannot throw on short input. With dots
            // removed, the first 8 characters must parse exactly as yyyyMMdd in the invariant
            // culture.
            if (drError["SZULDAT"].ToString().Trim(' ').Replace(".", string.Empty).Length < 8
                || !DateTime.TryParseExact(drError["SZULDAT"].ToString().Trim(' ').Replace(".", string.Empty).Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var result2))
            {
                var dr = hibaExcel.NewRow();
                dr["Nev"] = drError["NEV"].ToString();
                dr["Adoazonosito"] = drError["ADOAZON"].ToString();
                dr["Honap"] = drError["HONAP"].ToString();
                dr["Hiba"] = "Hibás születési dátum formátum: " + drError["SZULDAT"].ToString().Trim(' ') + ". Kimarad a feldolgozásból.";
                hibaExcel.Rows.Add(dr);
                // True means the row was rejected and its error row is already in the table.
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Ellenőrzi, hogy a dolgozó nem lett-e feltüntetve klszetelkedettként.
        /// </summary>
        /// <param name="drError">A kilépett dolgozó ellenőrzése.</param>
        /// <returns>A visszatérítés eredménye.</returns>
        private static bool CheckKilepett(DataRow drError)
        {

            // Month(isnull(Kilepes, '2999-12-31')) treats a missing exit date as month 12. So a
            // t_torzs row with no Kilepes matches for any HONAP below 12, and the input row is
            // rejected. The query returns at most one row because of top 1.
            var query = "SELECT top 1 1 from t_torzs t left join t_Szamfejt sz on sz.Egyedijel = t.Egyedijel where (Month(isnull(Kilepes, '2999-12-31')) > @honap or not (sz.HokoziSzama = 5 and sz.Honap = @honap)) and AdoazonositoJel = @adoazon";
            // True, meaning the row is kept, only when the query finds no row. A tax id with no
            // t_torzs record is therefore always kept.
            return Connection.LinqCon.Query<int?>(query,
                new DataParameter("honap", drError["HONAP"].ToString()),
                new DataParameter("adoazon", drError["ADOAZON"].ToString())).FirstOrDefault() == null ? true : false;
        }

        /// <summary>
        /// Lekéri a cég adatait a céges adatbázisból.
        /// </summary>
        private static void GetCegadat()
        {
            // Reloaded on every call. GenerateAPageData runs it once per conversion, when the A
            // page is built.
            dtCeg = Connection.LinqCon.GetTable<TCegadatok>().ToList();
        }

        /// <summary>
        /// Létrehozza az xml A lapját.
        /// </summary>
        /// <param name="row">A hibás dátum tábla feldolgozandó sora.</param>
        /// <param name="mLapokSzama">A lapok számának tömbje.</param>
        /// <returns>Visszatér nyomtatvánnyal.</returns>
        private static XElement GenerateAPageData(DataRow row, int mLapokSzama)
        {
            // Builds the employer page with form id 2108A. The period comes from the given row's
            // HONAP, and the address and contact fields come from the first company row.
            var xn = new XElement(ns + "nyomtatvany");
            var xn2 = new XElement(ns + "nyomtatvanyinformacio");
            var xn3 = new XElement(ns + "adozo");
            var xn5 = new XElement(ns + "idoszak");
            XElement tol = null;
            XElement ig = null;
            XElement mezok = null;
            tol = new XElement(ns + "tol", new DateTime(_aktualisEv, Convert.ToInt32(row["HONAP"].ToString().Trim(' ')), 1).ToString("yyyyMMdd"));
            ig = new XElement(ns + "ig", new DateTime(_aktualisEv, Convert.ToInt32(row["HONAP"].ToString().Trim(' ')), 1).AddMonths(1).AddDays(-1).ToString("yyyyMMdd"));
            xn5.Add(tol);
            xn5.Add(ig);
            GetCegadat();
            // With an empty company table cegDto is null, and the first field read below throws.
            TCegadatok cegDto = dtCeg.FirstOrDefault();

            mezok = new XElement(ns + "mezok");
            AddMezo(ref mezok, _adoszam, "0A0001C002A");
            AddMezo(ref mezok, _adozoAdoazonosito, "0A0001C004A");
            AddMezo(ref mezok, _adozoNev, "0A0001C014A");
            AddMezo(ref mezok, cegDto.CIrsz, "0A0001C017A");
            AddMezo(ref mezok, cegDto.CHely, "0A0001C018A");
            AddMezo(ref mezok, cegDto.CUtca, "0A0001C019A");
            AddMezo(ref mezok, cegDto.CKozterJelleg, "0A0001C020A");
            AddMezo(ref mezok, cegDto.CHazszam, "0A0001C021A");
            AddMezo(ref mezok, cegDto.LevIrsz, "0A0001C028A");
            AddMezo(ref mezok, cegDto.LevHely, "0A0001C029A");
            AddMezo(ref mezok, cegDto.LevUtca, "0A0001C030A");
            AddMezo(ref mezok, cegDto.LevKozterJelleg, "0A0001C031A");
            AddMezo(ref mezok, cegDto.LevHazszam, "0A0001C032A");
            AddMezo(ref mezok, cegDto.KapcsolattartoNeve, "0A0001C037A");
            AddMezo(ref mezok, cegDto.KapcsolattartoTel, "0A0001C038A");
            AddMezo(ref mezok, new DateTime(_aktualisEv, Convert.ToInt32(row["HONAP"].ToString().Trim(' ')), 1).ToString("yyyyMMdd"), "0A0001C039A");
            AddMezo(ref mezok, new DateTime(_aktualisEv, Convert.ToInt32(row["HONAP"].ToString().Trim(' ')), 1).AddMonths(1).AddDays(-1).ToString("yyyyMMdd"), "0A0001C040A");
            // The total input row count goes in here as an initial value. CreateXml later replaces
            // it after all M pages are written.
            AddMezo(ref mezok, mLapokSzama, "0A0001C044A");
            xn2.Add(new XElement(ns + "nyomtatvanyazonosito", "2108A"));
            xn2.Add(new XElement(ns + "nyomtatvanyverzio", _verzio));
            xn3.Add(new XElement(ns + "nev", _adozoNev));
            xn3.Add(new XElement(ns + "adoszam", _adoszam));
            xn3.Add(new XElement(ns + "adoazonosito", _adozoAdoazonosito));
            xn2.Add(xn3);
            xn2.Add(xn5);
            xn.Add(xn2);
            xn.Add(mezok);
            return xn;
        }

        /// <summary>
        /// Adatot ad minden egyes mezőhöz.
        /// </summary>
        /// <param name="parentTag">A szülő.</param>
        /// <param name="adat">Az érték.</param>
        /// <param name="eazon">Az000teri kereső azonosító.</param>
        private static void AddMezo(ref XElement parentTag, object adat, string eazon)
        {
            // LINQ to XML ignores null content, so a null value, such as the missing second part
            // of a one-word name, gives an empty mezo element that still carries its eazon
            // attribute.
            var oszlop = new XElement(ns + "mezo", adat);
            oszlop.SetAttributeValue("eazon", eazon);
            parentTag.Add(oszlop);
        }

        /// <summary>
        /// Az xml névtere.
        /// </summary>
        private static XNamespace ns = GlobalVars.Constants.AbevNameSpace;
    }
}
