/*
 * Reads company data, the current payroll period and pay dates from the database through
 * Connection.LinqCon, which must be set first. Period values come from scalar SQL functions, and
 * pay dates come from name and value rows in the settings table. The current month comes from the
 * state of each month row. Other methods check for other sessions, the previous year's database,
 * interface conditions and server properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LinqToDB;
using LinqToDB.Data;

namespace Db.Utils
{
    using Model = Db.Model.Ceg;

    public static class DBSupport
    {
        public enum SQLPropertyType
        {
            productversion,
            collation,
            edition
        }

        public static string GetAktualisCegNeve()
        {
            // The whole table is loaded and its first row used; the short name is read the same
            // way.
            return Connection.LinqCon.GetTable<Model.TCegadatok>().ToList().FirstOrDefault().Cegneve;
        }

        public static string GetAktualisCegRovidNeve()
        {
            return Connection.LinqCon.GetTable<Model.TCegadatok>().ToList().FirstOrDefault().RoviditettCegnev;
        }

        public static int GetActYear()
        {
            string qry = "select dbo.ufn_GetActYear()";
            return Connection.LinqCon.Query<int>(qry).FirstOrDefault();
        }

        public static int GetActMonth()
        {
            string qry = "select dbo.ufn_GetActMonth()";
            return Connection.LinqCon.Query<int>(qry).FirstOrDefault();
        }

        public static DateTime GetActMonthStart()
        {
            string qry = "select dbo.ufn_GetActMonthStart()";
            return Connection.LinqCon.Query<DateTime>(qry).FirstOrDefault();
        }

        public static DateTime GetActMonthEnd()
        {
            string qry = "select dbo.ufn_GetActMonthEnd()";
            return Connection.LinqCon.Query<DateTime>(qry).FirstOrDefault();
        }

        public static DateTime TPfizetesNap(int _ev, int _ho)
        {
            // The default is the last day of the given month, returned unchanged when either
            // setting is missing or the day is not a number.
            var result = new DateTime(_ev, _ho, DateTime.DaysInMonth(_ev, _ho));

            var tpfizetesho = Connection.LinqCon.GetTable<Model.SBeallitasok>().Where(w => w.BeallitasNev == "TPfizetesHo").ToList().FirstOrDefault();
            var tpfizetesnap = Connection.LinqCon.GetTable<Model.SBeallitasok>().Where(w => w.BeallitasNev == "TPfizetesNap").ToList().FirstOrDefault();

            if (tpfizetesho != null && tpfizetesnap != null)
            {
                int nap;
                if (int.TryParse(tpfizetesnap.BeallitasErtek, out nap))
                {
                    // A value starting with "T" moves the date into the next month, e.g. day 10 of
                    // March becomes April 10 and day 31 of February March 31; an empty value throws
                    // in Substring.
                    if (tpfizetesho.BeallitasErtek.Substring(0, 1) == "T") { result = new DateTime(_ev, _ho, 1).AddMonths(2).AddDays(-1); }
                    // Only a smaller day moves the date back: for March 2024 with day 10 and no
                    // "T" it becomes March 10, while day 31 keeps March 31. A day of 0 or less
                    // throws in the constructor.
                    if (nap < result.Day)
                    {
                        result = new DateTime(result.Year, result.Month, nap);
                    }
                }
            }

            return result;
        }

        public static DateTime BerfizetesNap(int _ev, int _ho)
        {
            // Unlike TPfizetesNap, a missing setting or a non-numeric day gives DateTime.MinValue
            // instead of a month-end default.
            var result = new DateTime(0);

            var berfizetesho = Connection.LinqCon.GetTable<Model.SBeallitasok>().Where(w => w.BeallitasNev == "BerfizetesHo").ToList().FirstOrDefault();
            var berfizetesnap = Connection.LinqCon.GetTable<Model.SBeallitasok>().Where(w => w.BeallitasNev == "BerfizetesNap").ToList().FirstOrDefault();

            if (berfizetesho != null && berfizetesnap != null)
            {
                int nap;
                if (int.TryParse(berfizetesnap.BeallitasErtek, out nap))
                {
                    // As in TPfizetesNap, "T" moves the date into the next month and a day past
                    // that month's end gives the month end.
                    result = new DateTime(_ev, _ho, 1);
                    if (berfizetesho.BeallitasErtek.Substring(0, 1) == "T") { result = result.AddMonths(1); }
                    // Example: January 2024 with day 31 and "T" gives February 2024, and the day
                    // is cut to 29, so the result is February 29.
                    result = new DateTime(result.Year, result.Month, Math.Min(nap, DateTime.DaysInMonth(result.Year, result.Month)));
                }
            }

            return result;
        }

        public static int AktualisHonap(bool _felnyitott = false)
        {
            //lehetséges értékek
            //2 = Nyitott
            //3 = Felnyitott
            //4 = Zárt
            //16 = Zárt Visszarendezett
            int result = 0;

            // Rows are taken in the order the table returns them. The first open month wins, and
            // with _felnyitott a reopened month met before any open one wins too. For example,
            // with months 1 closed, 2 reopened and 3 open, the result is 3, or 2 with the flag.
            var honapok = Connection.LinqCon.GetTable<Model.THonapok>().ToList();

            foreach (var row in honapok)
            {
                if (row.Allapota == 2 & result == 0) { result = row.Honap; }
                else if ((row.Allapota == 3 && result == 0) && _felnyitott) { result = row.Honap; }
            }

            // No matching month (0) and the month after December (13) both give 12.
            if (result == 0 || result == 13) { result = 12; }

            return result;
        }

        public static bool MasokIsHasznaljak()
        {
            bool result = true;
            string qry =
                "Select distinct hostname as [Adatbázis kapcsolat], loginame as [Login] from " +
                "( select cmd,open_tran, hostname, loginame, blk = convert(char(5),blocked) \t" +
                "      ,dbname= db_name(dbid) from  master.dbo.sysprocesses Where (hostname <> HOST_NAME() or (SYSTEM_USER <> loginame)) and hostname<>''''" +
                "  \tand ( " +
                "\t\t(program_name like 'WTBÉR%') or " +
                "\t\t(program_name like 'BaBér%') " +
                "\t\t)  ) as Mind Where  dbname=db_name()";

            // The query lists other hosts or logins on the current database whose program name
            // matches either pattern; any row means the database is in use by others.
            List<string> nevsor = Connection.LinqCon.Query<string>(qry).ToList();
            if (nevsor.Count() == 0) { result = false; }

            return result;
        }

        public static string GetElozoEviCegAdatbazisNev()
        {
            string stEloEvi = Connection.LinqCon.Query<string>("select ElozoEviAdatbazisnev from syn_Kozos_t_cegek where Adatbazisnev=DB_NAME()").FirstOrDefault();

            if (stEloEvi != "")
            {
                // The name goes in as a parameter; db_id returns null for a database that does not
                // exist on this server, and then the name is replaced by an empty string.
                if (!Connection.LinqCon.Query<bool>("select case when db_id(@dbname) is null then 0 else 1 end", new DataParameter("dbname", stEloEvi)).FirstOrDefault())
                {
                    stEloEvi = "";
                }
            }

            return stEloEvi;
        }

        public static int GetMagnetInterface()
        {
            // The result is 1 only when fn_GetConditions has a row for this condition group;
            // GetSalarifyInterface works the same way for its group.
            string magnetInterface = Connection.LinqCon.Query<string>("select 1 from fn_GetConditions() where conditiongroupid='MagnetInterface' ").FirstOrDefault();

            if (magnetInterface == "1") { return 1; }
            else { return 0; }
        }

        public static int GetSalarifyInterface()
        {
            string salarifyInterface = Connection.LinqCon.Query<string>("select 1 from fn_GetConditions() where conditiongroupid='SalarifyInterface' ").FirstOrDefault();

            if (salarifyInterface == "1") return 1;
            else return 0;
        }

        public static string GetAktualisCegCime()
        {
            // A null address column, e.g. no floor or door, is taken as empty.
            string qry = "select isnull(CIrsz, '') + ' ' + isnull(CHely, '') + ' ' + isnull(CUtca, '') + ' ' + isnull(CKozterJelleg, '') + ' ' + isnull(CHazszam, '') + ' ' + isnull(Clph, '') + ' ' + isnull(CEmAjt, '')  from t_cegadatok";
            // The parts are joined with single spaces, so each empty part still leaves its space;
            // for example, a missing door number gives a trailing space.
            return Connection.LinqCon.Query<string>(qry).FirstOrDefault().ToString();
        }

        public static string GetSQLProperty(SQLPropertyType sQLPropertyType)
        {
            // The enum name is written into the query as it stands, e.g. collation gives SELECT
            // SERVERPROPERTY('collation'), so only the three enum names can reach the text.
            return Connection.LinqCon.Query<string>(string.Format("SELECT SERVERPROPERTY('{0}')", sQLPropertyType)).FirstOrDefault();
        }
    }
}
