// Stand-in for System.Data.OleDb.OleDbConnectionStringBuilder, which Mono leaves unimplemented
// (NotImplementedException). Compiled into Db.Utils, where it takes the framework type's place, with
// the members Connection calls: it keeps the keys as written (Mono's general builder lowercases
// them, which Connection's case-sensitive key match would drop), and its indexer gives null for a
// key the string lacks.
using System.Collections.Generic;
using System.Linq;

namespace System.Data.OleDb
{
    internal class OleDbConnectionStringBuilder
    {
        private readonly List<string[]> parts = new List<string[]>();

        public OleDbConnectionStringBuilder(string connectionString)
        {
            foreach (string part in connectionString.Split(';').Where(p => p.Contains("=")))
                parts.Add(new[] { part.Substring(0, part.IndexOf('=')).Trim(), part.Substring(part.IndexOf('=') + 1) });
        }

        public object this[string keyword]
        {
            get { return Find(keyword)?[1]; }
            set
            {
                string[] part = Find(keyword);
                if (part == null) parts.Add(new[] { keyword, value.ToString() });
                else part[1] = value.ToString();
            }
        }

        private string[] Find(string keyword) => parts.FirstOrDefault(p => string.Equals(p[0], keyword, StringComparison.OrdinalIgnoreCase));

        public override string ToString() => string.Join(";", parts.Select(p => p[0] + "=" + p[1]));
    }
}
