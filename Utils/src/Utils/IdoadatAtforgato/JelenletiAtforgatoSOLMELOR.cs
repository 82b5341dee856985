/*
 * Converts an attendance export workbook into the semicolon-separated time import file, checking
 * each person against the employee master. JelenletiAtforgatoBFBform lets the user pick an .xlsx,
 * loads it through ExcelHelper and passes the table to FeldolgozasSOLMELOR. That method takes the
 * year from GlobalVars and the month from the database, pairs each person label row with the row
 * after the matching "Dátum" header, looks up the person's tax id among active master records, and
 * writes one line per day until an "Összesítés" row. Ids not found are collected and can be saved
 * as an Excel error list after the CSV.
 */
using ExcelHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LinqToDB.Data;

namespace Utils.IdoadatAtforgato
{
    public static class JelenletiAtforgatoSOLMELOR
    {
        public static int JelenletiAtforgatoBFBform(string guid)
        {
            List<string> txtlines = new List<string>();
            System.Data.DataTable Jelenlet = new System.Data.DataTable();
            var Jout = new Tuple<System.Data.DataTable, List<string>>(Jelenlet, txtlines);
            string path = string.Empty;
            string fileName = string.Empty;

            using (OpenFileDialog fileDialog = new OpenFileDialog())
            {
                fileDialog.Filter = "Excel fájlok (*.xlsx)|*.xlsx";
                fileDialog.FilterIndex = 2;
                fileDialog.CheckFileExists = true;
                fileDialog.CheckPathExists = true;
   
                try
                {
                    if (fileDialog.ShowDialog() == DialogResult.OK)
                    {

                        fileName = fileDialog.FileName;
                        Jelenlet = ExcelHelper.ExcelHelper.FillDataFromXls(fileName, 1);
                        FeldolgozasSOLMELOR(Jelenlet);
                        return 1;
                    }
                    else
                    {
                        // fileName is only set on the OK path, so on cancel it is still empty and
                        // the method returns 0.
                        if (fileName == string.Empty)
                        {
                            MessageBox.Show("Nincs kiválasztott fájl, az import nem lehetséges");
                            return 0;

                        }

                    }

                }
                catch (Exception ex)
                {

                    MessageBox.Show(ex.Message, "Hiba az import során!", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    return 0;
                }
                return 1;
            }
        }

        private static void FeldolgozasSOLMELOR(System.Data.DataTable dte)
        {
            List<string> txtlines = new List<string>();

            System.Data.DataTable Jelenlet = new System.Data.DataTable();
            DataTable dterror = new DataTable();
            dterror.Columns.Add("Azonosító", typeof(string));
            dterror.Columns.Add("Hiba", typeof(string));

            // The month comes from the database and the year from the global setting, not from the
            // workbook; month 3 yields the year followed by ".03.".
            int ho = Db.Utils.DBSupport.GetActMonth();

            int honapNapjai = DateTime.DaysInMonth(GlobalVars.Singletons.ActYear, ho);

            string evho = GlobalVars.Singletons.ActYear.ToString();
            if (ho < 10)
                evho = evho + ".0" + ho.ToString() + ".";
            else
                evho = evho + "." + ho.ToString() + ".";

            // Töltsük fel egy listba a gyűjtő koordinátákat
            List<string> bunitetoColl = new List<string>();
            List<int> bunitetoIntColl = new List<int>();
            // One pass fills two parallel lists: the column 2 text of each row whose first cell
            // equals the active year (a person label) and the index after each "Dátum" row (that
            // person's first day row). The i-th label is later paired with the i-th start index,
            // so both kinds of rows must appear in the same order.
            foreach (DataRow dr in dte.Rows)
            {
                int adatsor = dte.Rows.IndexOf(dr);
                if (dte.Rows[adatsor][0].ToString() == GlobalVars.Singletons.ActYear.ToString())
                    bunitetoColl.Add(dte.Rows[adatsor][2].ToString());

                if (dte.Rows[adatsor][0].ToString() == "Dátum")
                    bunitetoIntColl.Add(adatsor + 1);
            }

            // Loads tax id, exit date and the daily hours of the shift valid at the active month's
            // end; the left joins keep people with no schedule, whose hours come back null, and an
            // open-ended schedule stays valid through the ISNULL bound.
            String sqljegyzek = @"select t.adoazonositojel,t.kilepes, n.napioraszam from t_torzs as t JOIN (select dbo.ufn_GetActMonthEnd() As GetActMonthEnd) As X On 1 = 1 left join t_munkarendelozmeny as e on t.egyedijel=e.egyedijel and " +
                         " X.GetActMonthEnd BETWEEN e.Datum AND ISNULL(e.VegeDatum, '9999.12.31') left join s_muszakok as n on e.muszakokkod=n.muszakokkod " +
        "";

            using (var dta = Db.Utils.Connection.LinqCon.ExecuteReader(sqljegyzek))
            {
                Jelenlet.Load(dta.Reader);
            }
            //Fejléc hozzáadása
            string fejlec = "TORZSSZAM;DATUM;Munkanap;Szabadsag;tappenz;Tulora_100;Tulora_100_alap;Tulora_50;Tulora_50_alap;Vasarnapi_50;ugyelet_100;Muszakpotlek_30;ejszakai_15;home_office";
            txtlines.Add(fejlec);

            // Iteráljuk végig a gyűjtő-listát és a dataTable-t szűrjük is!
            int kezdosor = 0;

            for (int i = 0; i <= bunitetoColl.Count - 1; i++)
            {

                string azon = string.Empty;
                string datum = string.Empty;
                decimal datumalap = 0;
                string sqlwhere;


                // The dash is found in the trimmed label, then the 10 characters starting two past
                // it are taken from the original label, skipping the dash and the character after
                // it.
                int pos = bunitetoColl[i].Trim().LastIndexOf("-");
                azon = bunitetoColl[i].Substring(pos + 2, 10);
                // Doubling quotes keeps the id a literal inside the DataTable filter; only records
                // with no exit date match.
                sqlwhere = String.Format("Adoazonositojel ='{0}' and kilepes is null", azon.Replace("'", "''"));

                DataRow[] foundRows;
                foundRows = Jelenlet.Select(sqlwhere);
                // A person with no active master record gets an error row and no day lines.
                if (foundRows.Count() == 0)
                {
                    DataRow ujsor = dterror.NewRow();
                    ujsor["Azonosító"] = azon;
                    ujsor["Hiba"] = "Az adott azonosító nem szerepel a törzsben";
                    dterror.Rows.Add(ujsor);

                }
                else
                {
                    // Lookup by column name falls back to a case-insensitive match, so this reads
                    // the query's napioraszam; null hours become 0. The hours are then formatted
                    // as h:mm, e.g. 7.5 gives "7:30" and 8 gives "8:00".
                    datumalap = foundRows[0].Field<decimal?>("Napioraszam") ?? 0;
                    string datumalapstring = TimeSpan.FromHours((double)datumalap).ToString(@"h\:mm");

                    // A konkrét gyűjtőhöz tartozó napi értékek kiíratása 
                    kezdosor = bunitetoIntColl[i];
                    // The loop condition always holds, so the walk ends only at a row whose first
                    // cell is "Összesítés"; each person's block needs that closing row.
                    for (int j = kezdosor; j >= kezdosor; j++)
                    {
                        if (dte.Rows[j][0].ToString() == "Összesítés")
                            break;

                        string bent = string.Empty;
                        string hianyzas = string.Empty;
                        string beteg = string.Empty;
                        string szoveg = string.Empty;
                        string tulor = string.Empty;
                        string tulor_50 = string.Empty;
                        string ugyelet = string.Empty;
                        string muszakpotlek = string.Empty;
                        string ejszakai = string.Empty;
                        string tulor_50_alap = string.Empty;
                        string tulor_100_alap = string.Empty;
                        string tulor_100 = string.Empty;
                        string home_office = string.Empty;

                        int pos2 = dte.Rows[j][0].ToString().LastIndexOf(".");
                        // The day is the two characters starting two past the last period of the
                        // first cell, appended to the year-month prefix.
                        string nap = dte.Rows[j][0].ToString().Substring(pos2 + 2, 2);

                        
                        szoveg = azon + ";" + evho + nap + ";";

                        //Bent lévő idők (rendes + normál túlóra)
                        if (dte.Rows[j]["Column8"].ToString() != string.Empty)
                        {
                            // A Column8 value counts as worked time only when Column5 is filled;
                            // otherwise it goes to tulor_100_alap, where a Column17 value later
                            // overwrites it.
                            if (dte.Rows[j]["Column5"].ToString() != string.Empty)
                                bent = dte.Rows[j]["Column8"].ToString();
                            else
                                tulor_100_alap = dte.Rows[j]["Column8"].ToString();
                        }
                        else
                            bent = "0:00";

                        // Abszt, tappenz
                        if (dte.Rows[j]["Column6"].ToString() == "Szabadság")
                        {
                            //Ha a beadott szabadság érték nem zéró akkor SQL-ből lehozott, ha azt az értéket nem ismer az SQL akkor a
                            //Napi munkaidőből adjuk a napot
                            if (dte.Rows[j]["Column14"].ToString() != string.Empty)
                                hianyzas = dte.Rows[j]["Column14"].ToString();
                            else
                                hianyzas = datumalapstring;
                        }     
                        else if (dte.Rows[j]["Column6"].ToString() == "előző jogviszonyból áthozott szabadság")
                            hianyzas = dte.Rows[j]["Column14"].ToString();
                        else if (dte.Rows[j]["Column6"].ToString() == "Táppénz")
                            beteg = dte.Rows[j]["Column15"].ToString();
                        else if (dte.Rows[j]["Column6"].ToString() == "Betegszabadság")
                            beteg = dte.Rows[j]["Column15"].ToString();
                        else if (dte.Rows[j]["Column6"].ToString() == "Vélelmezett betegség")
                            beteg = dte.Rows[j]["Column15"].ToString();
                        else if (dte.Rows[j]["Column6"].ToString() == "Home office")
                            home_office = datumalapstring;
                        else
                        {
                            // Column6 names the absence type: Szabadság takes Column14 or, when
                            // empty, the daily hours; carried-over leave takes Column14 as is; the
                            // three sickness types take Column15; Home office gets the daily
                            // hours. Only this fallback sets both hianyzas and beteg to "0:00"; in
                            // the other branches the unset one stays empty.
                            hianyzas = "0:00";
                            beteg = "0:00";
                        }

                        if (dte.Rows[j]["Column17"].ToString() != string.Empty)
                        {
                            // Column17 fills both tulor and tulor_100_alap, and Column18 below
                            // fills both tulor_50 and tulor_100.
                            tulor = dte.Rows[j]["Column17"].ToString();
                            tulor_100_alap = dte.Rows[j]["Column17"].ToString();
                        }
                        else
                            tulor = "";

                        if (dte.Rows[j]["Column18"].ToString() != string.Empty)
                        {
                            tulor_50 = dte.Rows[j]["Column18"].ToString();
                            tulor_100 = dte.Rows[j]["Column18"].ToString();
                        }
                        else
                            tulor_50 = "";

                        if (dte.Rows[j]["Column19"].ToString() != string.Empty)
                            ugyelet = dte.Rows[j]["Column19"].ToString();
                        else
                            ugyelet = "";

                        if (dte.Rows[j]["Column20"].ToString() != string.Empty)
                            muszakpotlek = dte.Rows[j]["Column20"].ToString();
                        else
                            muszakpotlek = "";

                        if (dte.Rows[j]["Column21"].ToString() != string.Empty)
                            ejszakai = dte.Rows[j]["Column21"].ToString();
                        else
                            ejszakai = "";

                        if (dte.Rows[j]["Column22"].ToString() != string.Empty)
                            tulor_50_alap = dte.Rows[j]["Column22"].ToString();
                        else
                            tulor_50_alap = "";


                        // Fields follow the header only by position, twelve values after the id
                        // and date, with the trailing ';' adding one empty field; changing either
                        // order shifts every later column.
                        szoveg = szoveg + bent + ";" + hianyzas + ";" + beteg + ";" + tulor + ";" + tulor_100_alap + ";" + tulor_50 + ";" + tulor_100 + ";" + ugyelet + ";" + muszakpotlek + ";" + ejszakai + ";" + tulor_50_alap + ";" + home_office + ";";
                        txtlines.Add(szoveg);
                    }
                }


            }


            SaveFileDialog save = new SaveFileDialog();
            save.Filter = "Pontosvesszővel tagolt fájlok (*.csv)|*.csv";
            save.FileName = "Altalanos_idoimport_" + DateTime.Now.ToString("yyyyMMddHHmm");

            if (save.ShowDialog() == DialogResult.OK && save.FileName != "")
            {
                if (File.Exists(save.FileName))
                {
                    // If file found, delete it    
                    File.Delete(save.FileName);
                }

                using (System.IO.StreamWriter file = System.IO.File.CreateText(save.FileName))
                {

                    for (int i = 0; i <= txtlines.Count - 1; i++)
                    {
                        if (txtlines[i] != string.Empty)
                            file.WriteLine(txtlines[i].Replace("\n", ""));

                    }
                    file.WriteLine();
                }

            }
            // The error workbook is offered only when at least one id was missing, whether or not
            // the CSV was saved.
            if (dterror.Rows.Count < 1)
                return;
            else
            {
                string dirName = GlobalVars.Singletons.CegRovidNev;
                SaveFileDialog save2 = new SaveFileDialog();
                save2.Filter = "EXCEL fájlok (*.xlsx)|*.xlsx";
                // The suggested name starts with the company short name and ends with a
                // yyyyMMddHHmm timestamp.
                save2.FileName = dirName + "_Időimport_hibalista_ " + DateTime.Now.ToString("yyyyMMddHHmm");

                if (save2.ShowDialog() == DialogResult.OK && save2.FileName != "")
                {
                    if (File.Exists(save2.FileName))
                    {
                        // If file found, delete it    
                        File.Delete(save2.FileName);
                    }
                    dterror.TableName = "Eredmény lista";
                    ExcelHelper.ExcelHelper ex2 = new ExcelHelper.ExcelHelper();
                    // The confirmation appears only when both saving and header formatting return
                    // 1.
                    if (ex2.SaveDataSetAsExcel(dterror, save2.FileName, true) == 1)
                        if (ExcelHelper.ExcelHelper.FejlecFormaz(save2.FileName, dterror.TableName) == 1)
                            MessageBox.Show("A hibalista elkészült. ", "Kész",
                                            MessageBoxButtons.OK, MessageBoxIcon.Information);

                }
            }
        }

    }

}
