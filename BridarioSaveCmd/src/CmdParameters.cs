/*
 * Turns the command-line arguments of the backup tool into a ConfigAutoBackup.Years settings
 * object and reports the outcome through a Result. SaveParameters first builds a key/value
 * dictionary from "/KEY=value" arguments, then maps the known keys onto the settings in one
 * switch, and finally checks the required settings, collecting every problem before failing. Any
 * failure, including a request for help, is raised as an exception whose message becomes
 * Result.msg. The caller therefore gets either a filled-in object with succes set or a text to
 * print.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BridaRioServiceCommon.Configs;
using Classes;

namespace BridarioSaveCmd
{
    public class CmdParameters
    {
        /// <summary>
        /// Usage text. It is returned as the message when no arguments or "/?" are given, and it is
        /// appended after the list of validation errors.
        /// </summary>
        static readonly string strHelp = "A paraméterek megadásának sorrendje tetszőleges.\n" +
            "Megadható paraméterek:\n" +
            "/SQLSN     SQL szerver neve\n" +
            "/SQLUN     SQL szerver felhasználóneve (Windows autentikáció esetén (SSPI) nem kötelező!)\n" +
            "/SQLPW     SQL szerver jelszava (Windows autentikáció esetén (SSPI) nem kötelező!)\n" +
            "/SSPI      Windows autentikáció. Értéke 1 vagy 0 lehet. Alapértelmezett értéke 0.\n" +
            "           1 megadása esetén az SQLUN  és SQLPW paramétereket figyelmen kívül hagyja az alkalmazás.\n" +
            "/SDB       Mentendő adatbázisok neve, vesszővel elválasztva többet is meg lehet adni.\n" +
            "/Y         Mentés évszáma\n" +
            "/ACDB      Összes céges adatbázis mentése. Értéke 1 vagy 0 lehet. Alapértelmezett értéke 0.\n" +
            "           1 megadása esetén az SDB paramétert figyelmen kívül hagyja az alkalmazás.\n" +
            "/CDB       Közös adatbázis mentése. Értéke 1 vagy 0 lehet. Alapértelmezett értéke 0.\n" +
            "/LP        SQL szerver helyi elérési útja (LocalPath)\n" +
            "/NP        SQL szerver hálózati elérési útja (NetworkPath)\n" +
            "/SP        Mentés helye (SavePath)\n" +
            "/SD        Mentés dátum szerinti alkönyvtárba. Értéke 1 vagy 0 lehet. Alapértelmezett értéke 1\n" +
            "/LTF       Log mentése fájlba. Értéke 1 vagy 0 lehet. Alapértelmezett értéke 1\n"+
            "Ha a paramter értéke szóközt tartalmaz (pl. könyvtár neve), akkor idézőjelek közé kell tenni!\n\n" +
            "Példa:\n" +
            @"BridarioSaveCmd.exe /SQLSN=sql01.example\SQL2019_TESZT /Y=2023 /SDB=sc2023CegA,sc2023CegB_Teszt,sc2023CegC_teszt /CDB=1 /LP=""C:\Program Files (x86)\Pelda Kft TESZT\Teszt BaBér 2023"" /NP=""\\sql01.example\Pelda Kft TESZT\Teszt BaBér 2023"" /SP=d:\Bridario\bck /SSPI=1" +
            "\n";

        /// <summary>
        /// Replaces the caller's object through ref rather than filling it in. On failure the
        /// object keeps whatever values were set before the error.
        /// </summary>
        public static Result SaveParameters(string[] args, ref ConfigAutoBackup.Years bckpConfigYear)
        {
            bckpConfigYear = new ConfigAutoBackup.Years();
            Result ret = new Result(false);

            try
            {
                // Only the first argument is tested for "/?". Anywhere else, "/?" has no '=' and
                // is skipped in the loop.
                if (args.Length == 0 || args[0] == "/?")
                    throw new Exception(strHelp);

                string year = "";
                // Splits each argument at its first '=', so a value may itself contain '='
                // ("/SQLPW=ab=cd" gives "ab=cd"). A repeated key makes ToDictionary throw, and that
                // exception's message is returned. Keys are case-sensitive, so "/sqlsn" is
                // silently ignored.
                var param = args.Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(x => x[0], x => x.Length == 2 ? x[1] : null);
                // These two flags default to true only when their key is absent. If the key is
                // present, its value decides. A bare "/SD" with no '=' skips the switch, so the
                // flag ends up false.
                bckpConfigYear.SaveToSubDirectoryByDate = !param.Where(x => x.Key == "/SD").Any();
                bckpConfigYear.LogToFile = !param.Where(x => x.Key == "/LTF").Any();
                
                foreach (var item in param)
                {
                    // Keys given without '=' carry null and set nothing. So "/SSPI" alone does not
                    // change SSPI.
                    if (item.Value == null)
                        continue;

                    switch (item.Key)
                    {
                        case "/SQLSN":
                            bckpConfigYear.bridarioConnection.SQLServerName = item.Value;
                            break;
                        case "/SQLUN":
                            bckpConfigYear.bridarioConnection.Username = item.Value;
                            break;
                        case "/SQLPW":
                            bckpConfigYear.bridarioConnection.Password = item.Value;
                            break;
                        // Flag values count as true only when they are exactly "1". Values such as
                        // "true" or "yes" give false.
                        case "/SSPI":
                            bckpConfigYear.bridarioConnection.SSPI = item.Value == "1";
                            break;
                        case "/Y":
                            year = item.Value;
                            break;
                        case "/SDB":
                            // The value is split on commas without trimming, so "a, b" adds " b".
                            // "/SDB=" adds one empty name, which satisfies the count check below.
                            bckpConfigYear.bridarioConnection.SelectedDatabases.AddRange(item.Value.Split(','));
                            break;
                        case "/ACDB":
                            bckpConfigYear.AllCompanyDb = item.Value == "1";
                            break;
                        case "/CDB":
                            bckpConfigYear.CommonDb = item.Value == "1";
                            break;
                        case "/LP":
                            bckpConfigYear.LocalPath = item.Value;
                            break;
                        case "/NP":
                            bckpConfigYear.NetworkPath = item.Value;
                            break;
                        case "/SP":
                            bckpConfigYear.SavePath = item.Value;
                            break;
                        case "/SD":
                            bckpConfigYear.SaveToSubDirectoryByDate = item.Value == "1";
                            break;
                        case "/LTF":
                            bckpConfigYear.LogToFile = item.Value == "1";
                            break;

                        // Unknown keys are ignored without any message.
                        default:
                            break;
                    }
                }

                // Every failed check adds a message here, so one run reports all missing or wrong
                // parameters together.
                List<string> requiredMsg = new List<string>();
                // An explicitly empty value such as "/SQLSN=" also fails this check.
                if (bckpConfigYear.bridarioConnection.SQLServerName == "")
                    requiredMsg.Add("Az SQL szerver nevét kötelező megadni! (/SQLSN)");

                if (!bckpConfigYear.bridarioConnection.SSPI && bckpConfigYear.bridarioConnection.Username == "")
                    requiredMsg.Add("Ha nem windows autentikációt választ, akkor az SQL szerver felhasználónevét kötelező megadni! (/SQLUN)");

                if (!bckpConfigYear.bridarioConnection.SSPI && bckpConfigYear.bridarioConnection.Password == "")
                    requiredMsg.Add("Ha nem windows autentikációt választ, akkor az SQL szerver jelszavát kötelező megadni! (/SQLPW)");

                
                int iYear = 0;
                // Any int is accepted, including "-5". "/Y=" or a missing /Y gives the "required"
                // text, while "2023a" gives the "digits only" text.
                if (!int.TryParse(year, out iYear))
                    requiredMsg.Add((year == "" ? "A mentés évét kötelező megadni!" : "A mentés éve csak számot tartalmazhat!") + " (/Y)");

                if (!bckpConfigYear.AllCompanyDb && bckpConfigYear.bridarioConnection.SelectedDatabases.Count == 0)
                    requiredMsg.Add("Ha az összes céges adatbázis mentésének (/ACDB) értéke 0, akkor a mentendő adatbázisok nevét (/SDB) meg kell adni!");

                // The paths are checked only for null, so an empty value like "/LP=" passes.
                if (bckpConfigYear.LocalPath == null)
                    requiredMsg.Add("Az SQL szerver helyi elérési útját (/LP) kötelező megadni!");

                if (bckpConfigYear.NetworkPath == null)
                    requiredMsg.Add("Az SQL szerver hálózati elérési útja (/NP) kötelező megadni!");

                if (bckpConfigYear.SavePath == null)
                    requiredMsg.Add("A mentés helyét (/SP) kötelező megadni!");

                // The error list and the help text are combined into one exception message, which
                // the catch below returns as Result.msg.
                if (requiredMsg.Count > 0)
                    throw new Exception(string.Format("\nHibás paraméterek!\n{0}\n\n{1}", string.Join("\n", requiredMsg), strHelp));

                // Year is stored only after every check has passed.
                bckpConfigYear.Year = iYear;

                ret.succes = true;

            }
            catch (Exception ex)
            {
                // Both the help request and validation failures end up here, with succes still
                // false.
                ret.msg = ex.Message;
                return ret;
            }

            return ret;
        }
    }
}
