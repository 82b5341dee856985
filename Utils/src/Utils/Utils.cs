/*
 * Small UI and drive helpers: a no-result message, a removable-drive test, a free-space lookup and
 * an int check.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Utils
{
    public static class Utils
    {
        public static void NincsTalalatUzen(string kiegeszit = "")
        {
            MessageBox.Show(GlobalVars.Constants.UzenNincsTalalat + kiegeszit, "Nincs adat", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
        /// <param name="driveName">Fájlnév</param>
        /// <returns></returns>
        public static bool CserelhetoMeghajto(string driveName)
        {
            bool result = false;

            // Needs a path of at least three characters such as "E:\", which is compared with
            // drive roots without regard to case.
            if (driveName.Substring(1, 1) == Path.VolumeSeparatorChar.ToString())
            {
                DriveInfo[] allDrives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in allDrives)
                {
                    if (driveName.Substring(0,3).ToUpper() == drive.Name.ToUpper() && drive.DriveType == DriveType.Removable)
                        result = true;
                }
            }
            return result;
        }

        public static long GetTotalFreeSpace(string driveName)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {              
                if (drive.IsReady && drive.Name.ToUpper() == driveName.Substring(0,3).ToUpper())
                {
                    return drive.AvailableFreeSpace;
                }
            }
            // -1 means no ready drive has that root.
            return -1;
        }

        /// <summary>
        /// True only for text that parses as an int, so "1.5" and values beyond int range give
        /// false.
        /// </summary>
        public static bool IsNumeric(this string input)
        {
            int number;
            return int.TryParse(input, out number);
        }
    }
}
