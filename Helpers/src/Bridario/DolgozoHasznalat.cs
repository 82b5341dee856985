/*
 * Marks one record, identified by the egyedijel string, as in use in the t_TorzsTranzakcio table,
 * so that others can see who holds it. KihasznaljaADolgozot checks for a recently refreshed row
 * for the record. DolgozoHasznalatBejegyzese inserts a row for this machine and user and starts a
 * 30-second timer that keeps its Idopont current. DolgozoHasznalatTorlese deletes the rows and
 * stops refreshing. Each step catches its exceptions and reports them through Result.
 */
using System;
using System.Linq;
using LinqToDB;
using LinqToDB.Data;
using System.Timers;
using System.Data.SqlClient;
using Classes;

namespace Helpers.Bridario
{
    public class DolgozoHasznalat
    {
        /// <summary>
        /// Replaced on each successful registration; only the current instance drives the refresh.
        /// </summary>
        System.Timers.Timer _timer = new System.Timers.Timer();
        private string _egyedijel;

        public DolgozoHasznalat(string Egyedijel)
        {
            _egyedijel = Egyedijel;
        }

        public Result KihasznaljaADolgozot()
        {
            Result ret = new Result(false);
            try
            {

                // A row counts as live while DATEDIFF in minutes between its Idopont and now is
                // below 5, so a holder whose refresh has stopped frees the record after about five
                // minutes.
                int count = (from dolg in Db.Utils.Connection.LinqCon.Query<int>("select count(1) from t_TorzsTranzakcio where egyedijel= @egyedijel and DATEDIFF(MINUTE, idopont, getdate()) < 5", new {egyedijel = _egyedijel}) select dolg).First();

                // succes means the record is free; when it is false, msg holds a felhasznalo
                // value, not an error text, read from a row for the record whether live or not.
                ret.succes = count == 0;
                if (count != 0)
                {
                    ret.msg = (from dolg in Db.Utils.Connection.LinqCon.Query<string>("select felhasznalo from t_TorzsTranzakcio where egyedijel= @egyedijel ", new { egyedijel = _egyedijel }) select dolg).First();

                }
            }
            catch (Exception ex)
            {
                ret.succes = false;
                ret.msg = ex.Message;
            }
            return ret;
        }

        public Result DolgozoHasznalatBejegyzese()
        {
            Result ret = new Result(false);
            try
            {                
                // Idopont comes from the database clock via getdate(), the same clock the live
                // check uses.
                Db.Utils.Connection.LinqCon.Execute("insert into t_Torzstranzakcio (Egyedijel, ComputerName, Idopont, Felhasznalo) values (@egyedijel, @computername, getdate(), @felhasznalo)", new { egyedijel = _egyedijel, computername = Environment.MachineName, felhasznalo = Environment.UserName});

                ret.succes = true;
            }
            catch (Exception ex)
            {                
                ret.msg = ex.Message;
            }

            if (ret.succes)
            {
                // 30 s is well inside the 5-minute window, so a live session never looks stale. A
                // new timer is made on each call, and the earlier one is released first.
                _timer.Dispose();
                _timer = new System.Timers.Timer(1000*30);
                _timer.Elapsed += OnTimedEvent;
                _timer.Enabled = true;
            }

            return ret;
            
        }

        /// <summary>
        /// Runs on a timer thread every 30 seconds; the Result of the refresh is not looked at.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            DolgozoHasznalatFrissitese();
        }

        public Result DolgozoHasznalatTorlese()
        {
            Result ret = new Result(false);
            try
            {                
                // Removes every row for the record, including rows from other machines or users.
                Db.Utils.Connection.LinqCon.Execute(@"delete from t_Torzstranzakcio where Egyedijel=@egyedijel", new { egyedijel = _egyedijel});

                ret.succes = true;

            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }

            if (ret.succes)
            {
                // Refreshing stops only when the delete succeeded; otherwise the timer keeps
                // updating the row.
                _timer.Enabled = false;
                
            }
            return ret;
        }

        private Result DolgozoHasznalatFrissitese()
        {
            Result ret = new Result(false);
            try
            {
               
                // Updates every row for the record, not only the one this instance inserted.
                Db.Utils.Connection.LinqCon.Execute(@"update t_Torzstranzakcio set Idopont=getdate() where Egyedijel=@egyedijel", new { egyedijel = _egyedijel });

                ret.succes = true;

            }
            catch (Exception ex)
            {
                ret.msg = ex.Message;
            }
            return ret;
        }
    }
}
