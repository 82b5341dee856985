using System.Collections.Generic;

namespace Helpers
{
    /// <summary>
    /// The SQL Server login of one payroll installation and the databases chosen on it. Strings
    /// start empty, as the parameter checks compare them with "".
    /// </summary>
    public class BridarioConnection
    {
        public BridarioConnection()
        {
            SQLServerName = "";
            Username = "";
            Password = "";
            BridarioYear = "";
            SelectedDatabases = new List<string>();
        }

        public string SQLServerName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool SSPI { get; set; }
        public string BridarioYear { get; set; }
        public List<string> SelectedDatabases { get; set; }

        public Db.Utils.SqlParams ToSqlParams()
        {
            return new Db.Utils.SqlParams { SqlServer = SQLServerName, User = Username, Pw = Password, Sspi = SSPI };
        }
    }
}
