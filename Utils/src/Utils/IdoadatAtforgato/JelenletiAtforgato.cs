/*
 * Converts an attendance workbook into a semicolon-separated time import file.
 * JelenletiAtforgatoform lets the user pick an .xlsx, reads it through ExcelHelper into a table of
 * daily rows plus a list of text cells, and passes both to Feldolgozas. That method derives the
 * year-month from the first list entry, treats the remaining non-empty entries as per-person
 * collector labels, and writes one line per person per table row to a path chosen in a save
 * dialog; cancelling that dialog writes nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Utils.IdoadatAtforgato
{
    public static class JelenletiAtforgato
    {
        public static int JelenletiAtforgatoform(string guid)
        {
            List<string> txtlines = new List<string>();
            System.Data.DataTable Jelenlet = new System.Data.DataTable();
            var Jout = new Tuple<System.Data.DataTable, List<string>> (Jelenlet, txtlines);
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

                        Jout = ExcelHelper.ExcelHelper.FillTwoDataFromXls(fileName, 4);
                        Jelenlet = Jout.Item1;
                        txtlines = Jout.Item2;
                        Feldolgozas(Jelenlet, txtlines);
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

        private static void Feldolgozas(System.Data.DataTable dte, System.Collections.Generic.List<string> coll)
        {
            //Meghátározzuk az év és hónap paramétereket
            List<string> txtlines = new List<string>();
            // coll[0] must hold a four-character year, one separator character, then a month name
            // that parses as a HonapNevek member; Enum.Parse throws otherwise, and the caller's
            // catch shows the message.
            string segedmezo = coll[0];
            string ev = segedmezo.Substring(0, 4);
            segedmezo = segedmezo.Substring(5, segedmezo.Length - 5);
            int ho = (int)(GlobalVars.Constants.HonapNevek)Enum.Parse(typeof(GlobalVars.Constants.HonapNevek), segedmezo);
            string evho;
            // Builds the prefix with a two-digit month, e.g. month 3 gives the year followed by
            // ".03.".
            if (ho < 10)
                evho = ev + ".0" + ho.ToString() + ".";
            else
                evho = ev + "." + ho.ToString() + ".";

            // Töltsük fel egy listba a gyűjtő koordinátákat
            List<string> bunitetoColl = new List<string>();
            // Entry 0 is the year-month, so collectors start at index 1; dropping empty cells
            // keeps the list order equal to the column block order used below.
            for (int i = 1; i < coll.Count; i++)
            {
                if (coll[i] != string.Empty)
                    bunitetoColl.Add(coll[i]);
            }
            string fejlec = "TORZSSZAM;DATUM;Ledolgozott;SzabadsagAlap;Tulora;Beteg";
            txtlines.Add(fejlec);

            // Iteráljuk végig a gyűjtő-listát
            for (int i = 0; i <= bunitetoColl.Count - 1; i++)
            {
                string azon = string.Empty;
                string datum = string.Empty;
                string bent = string.Empty;
                string hianyzas = string.Empty;
                string tulor = string.Empty;
                string beteg = string.Empty;
                string szoveg = string.Empty;
                // The last space is searched in the trimmed, newline-flattened text, and that
                // position is applied to the original label to take 11 characters as the
                // identifier.
                int pos = bunitetoColl[i].Trim().Replace("\n", " ").LastIndexOf(" ");
                azon = bunitetoColl[i].Substring(pos, 11);
                szoveg = azon + ";";

                //Inicializáljuk a konkrét gyűjtőhöz tartozó értéket
                int gyujtosor = 0;
                int i_segment = i + 1;

                // Each collector occupies an 8-column block starting at column 6: i = 1 gives 2 *
                // 7 + 2 - 2 = 14, i = 2 gives 22; the formula would also give 6 for i = 0.
                if (i == 0)
                    gyujtosor = 6;
                else
                    gyujtosor = i_segment * 7 + i_segment - 2;

                // A konkrét gyűjtőhöz tartozó napi értékek kiíratása 
                foreach (System.Data.DataRow dr in dte.Rows)
                {
                    szoveg = azon + ";";
                    // Rows are taken as consecutive days from 1, so row index 0 becomes day "01"
                    // and row 11 becomes "12"; the table must start with the month's first day.
                    int z = dte.Rows.IndexOf(dr) + 1;
                    int sor = dte.Rows.IndexOf(dr);
                    if (z < 10)
                        datum = evho + "0" + z.ToString();
                    else
                        datum = evho + z.ToString();

                    szoveg = szoveg + datum + ";";

                    // Empty cells default to "0:00"; block offsets 0 to 3 are read as worked time,
                    // sick time, absence and overtime.
                    if (dte.Rows[sor][gyujtosor].ToString() != string.Empty)
                        bent = dte.Rows[sor][gyujtosor].ToString();
                    else
                        bent = "0:00";

                    if (dte.Rows[sor][gyujtosor + 1].ToString() != string.Empty)
                        beteg = dte.Rows[sor][gyujtosor + 1].ToString();
                    else
                        beteg = "0:00";

                    if (dte.Rows[sor][gyujtosor + 2].ToString() != string.Empty)
                        hianyzas = dte.Rows[sor][gyujtosor + 2].ToString();
                    else
                        hianyzas = "0:00";

                    if (dte.Rows[sor][gyujtosor + 3].ToString() != string.Empty)
                        tulor = dte.Rows[sor][gyujtosor + 3].ToString();
                    else
                        tulor = "0:00";
                    // The written order is offsets 0, 2, 3, 1, matching the header's
                    // Ledolgozott;SzabadsagAlap;Tulora;Beteg order.
                    szoveg = szoveg + bent + ";" + hianyzas + ";" + tulor + ";" + beteg;

                    txtlines.Add(szoveg);
                }
            }
            SaveFileDialog save = new SaveFileDialog();
            save.Filter = "Pontosvesszővel tagolt fájlok (*.csv)|*.csv";
            save.FileName = "Altalanos_idoimport_" + DateTime.Now.ToString("yyyyMMddHHmm");

            if (save.ShowDialog() == DialogResult.OK && save.FileName != "")
            {
                // An existing file of the chosen name is removed so CreateText starts from an
                // empty file.
                if (File.Exists(save.FileName))
                {
                    // If file found, delete it    
                    File.Delete(save.FileName);
                }

                using (System.IO.StreamWriter file = System.IO.File.CreateText(save.FileName))
                {

                    for (int i = 0; i <= txtlines.Count - 1; i++)
                    {
                        // Empty lines are skipped and embedded newlines stripped so each record
                        // stays on one line; a final empty line ends the file.
                        if (txtlines[i] != string.Empty)
                            file.WriteLine(txtlines[i].Replace("\n", ""));
                    }
                    file.WriteLine();
                }
            }
        }
    }
}
