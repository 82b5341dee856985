/*
 * Collects general helpers in several namespaces: settings holders whose stored passwords are
 * unprotected with a machine-scope data protection call, list slicing, INI access through the
 * kernel32 profile functions, string and reflection utilities, enum Description lookups,
 * identifier checks, an SFTP wrapper, list-to-DataTable conversion, and CSV writing and parsing.
 * The validators, the CSV writer and the SFTP status check report through Classes.Result: it is
 * created with false, succes is set to true only as the last step, and any caught exception's
 * message goes into msg. The sFTP class builds its client once, at construction, and connects on
 * demand in each method. Both CSV parsers read the parser's XML settings from an embedded
 * resource, and the list-based parser edits those settings by text replacement before each use.
 */
using Classes;
using LinqToDB;
using LinqToDB.Data;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;

namespace Helpers.Service
{
    /// <summary>
    /// Holds a web service endpoint and its credentials; Password holds the protected form and
    /// UnprotectPassword derives the usable one.
    /// </summary>
    public class WebServiceSetting
    {
        public WebServiceSetting()
        {
            // Only Password gets a starting value, an empty string; URL and Username stay null
            // until set.
            Password = "";
        }
        public string URL { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string UnprotectPassword {
            get {
                // Recomputed on every get, nothing is cached; it passes a fixed entropy string and
                // LocalMachine scope to StringCrypter.Unprotect.
                return Helpers.StringCrypter.Unprotect(this.Password, "SHARED-SECRET-PLACEHOLDER", DataProtectionScope.LocalMachine);
            }
        }
    }
}

namespace Helpers.List
{
    public static class ListHelper
    {
        /// <summary>
        /// Cuts items into consecutive slices of sliceSize, the last one shorter: 65 items with the
        /// default 30 give slices of 30, 30 and 5. An empty list gives an empty result. A sliceSize
        /// of 0 never advances i, so the loop does not end.
        /// </summary>
        public static List<List<T>> Split<T>(this List<T> items, int sliceSize = 30)
        {
            List<List<T>> list = new List<List<T>>();
            for (int i = 0; i < items.Count; i += sliceSize)
                list.Add(items.GetRange(i, Math.Min(sliceSize, items.Count - i)));
            return list;
        }

        /// <summary>
        /// Gives the same slices as Split by grouping each element on index / chunkSize: with
        /// chunkSize 3, indexes 0 to 2 go to group 0 and 3 to 5 to group 1. Groups keep first-seen
        /// order, so the original order holds. A chunkSize of 0 throws DivideByZeroException once
        /// ToList runs the grouping on a non-empty list.
        /// </summary>
        public static List<List<T>> ChunkBy<T>(this List<T> source, int chunkSize)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
    }
}

namespace Helpers.IO
{
    /// <summary>
    /// Reads and writes single values in the INI file at path through the Win32 profile string
    /// functions; each call works on the file by path, and the instance holds no other state.
    /// </summary>
    public class IniFile
    {
        //impoting kernel dll's for our class to use  
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [System.Runtime.InteropServices.DllImport("kernel32")]
        //ref by: http://msdn.microsoft.com/en-us/library/aa361885(VS.85).aspx  
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>  
        /// path variable  
        /// </summary>  
        public string path;

        /// <summary>  
        /// Class Constructor  
        /// ref by: http://msdn.microsoft.com/en-us/library/ms173115(v=vs.80).aspx  
        /// </summary>  
        /// <param name="INIPath">Configuration file Path</param>  
        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>  
        /// To use this method you must create a instance of IniFile class  
        /// like the following:  
        /// IniFile variableName=new IniFile(@"path\to\your\inifile.ini");  
        /// then use <object>.IniWriteValue("section","key","value")  
        ///   that <object> is a instance of IniFile class  
        ///   example: myINIFile.IniWriteValue("DataBase","UserName","SYSDBA") 
        /// </summary>  
        /// <param name="Section">Value of [] fields in your ini file</param>  
        /// <param name="Key">Name of the parameter in your ini file</param>  
        /// <param name="Value">Name of the value of the parameter in your ini file</param>  
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // The native return value is dropped, so a failed write is not reported to the caller.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// Returns at most what fits in the 255-character buffer, so longer values come back cut
        /// short; a missing section or key gives the empty default string.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(255);
            // The copied-character count in i is not used; the result comes only from the buffer.
            int i = GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();
        }
    }

}

namespace Helpers
{
    /// <summary>
    /// Small static helpers for strings, a customer check and deep copying.
    /// </summary>
    public static class Support
    {
        /// <summary>
        /// Keeps only characters for which char.IsDigit is true, which also counts non-Latin
        /// decimal digits: "a-12 b3" gives "123". Null and empty input are returned unchanged.
        /// </summary>
        public static string CsakSzamok(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            return new string(s.Where(c => char.IsDigit(c)).ToArray());
        }

        /// <summary>
        /// True for the id "20028" with any company, or for "10671" when the company name in
        /// GlobalVars.Singletons.CegNev contains one of two fixed names; both sides are
        /// upper-cased, so the match ignores case.
        /// </summary>
        public static bool isPRINEREXCeg(string _ugyfelAzon)
        {
            bool ret = false;
            // Evaluated before the id test, so CegNev must be non-null on every call, even for
            // "20028".
            string CegNev = GlobalVars.Singletons.CegNev.ToUpper();
            string az = "Példa Szolgáltató Kft".ToUpper();
            if (_ugyfelAzon == "20028" || (_ugyfelAzon == "10671" && (CegNev.IndexOf(az) > -1 || CegNev.IndexOf("TESZT PELDA") > -1)))
                ret = true;

            return ret;
        }

        /// <summary>
        /// Cuts input to at most strLength characters: "abcdef".Truncate(3) gives "abc", and
        /// shorter strings, null and empty come back unchanged. A negative strLength makes
        /// Substring throw.
        /// </summary>
        public static string Truncate(this string input, int strLength)
        {
            if (string.IsNullOrEmpty(input)) return input;
            return input.Length <= strLength ? input : input.Substring(0, strLength);
        }
        /// <summary>
        /// Only the top-level object may not be null; null values inside it are kept as null by
        /// Process.
        /// </summary>
        public static T DeepCopy<T>(T obj)
        {
            if (obj == null)
                throw new ArgumentNullException("Object cannot be null");
            return (T)Process(obj);
        }

        /// <summary>
        /// Copies recursively: value types and strings are returned as they are, arrays are rebuilt
        /// element by element, and other classes get a new instance with every field of the
        /// hierarchy copied. A struct is returned as is, so reference fields inside it still point
        /// to the same objects; any other kind of type throws ArgumentException.
        /// </summary>
        static object Process(object obj)
        {
            if (obj == null)
                return null;
            Type type = obj.GetType();
            if (type.IsValueType || type == typeof(string))
            {
                return obj;
            }
            else if (type.IsArray)
            {
                // Finds the element type by removing "[]" from the array's full type name and
                // loading that name from the array's assembly, so an array of MyNs.Item looks up
                // "MyNs.Item".
                Type elementType = Type.GetType(
                     type.FullName.Replace("[]", string.Empty) + ", " + type.Assembly.FullName);
                var array = obj as Array;
                Array copied = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copied.SetValue(Process(array.GetValue(i)), i);
                }
                // The copy already has the exact array type of obj, so this returns it without
                // conversion.
                return Convert.ChangeType(copied, obj.GetType());
            }
            else if (type.IsClass)
            {
                // Needs a public parameterless constructor; the constructor runs first and its
                // field values are then overwritten by the copied ones.
                object toret = Activator.CreateInstance(obj.GetType());
                // Each class of the hierarchy gives its own fields, so the private fields of base
                // classes (auto-property backing fields too) are copied as well.
                List<System.Reflection.FieldInfo> fields = new List<System.Reflection.FieldInfo>();
                for (Type t = type; t != null; t = t.BaseType)
                    fields.AddRange(t.GetFields(
                            System.Reflection.BindingFlags.Public |
                            System.Reflection.BindingFlags.NonPublic |
                            System.Reflection.BindingFlags.Instance |
                            System.Reflection.BindingFlags.DeclaredOnly));
                foreach (var field in fields)
                {
                    object fieldValue = field.GetValue(obj);
                    // Null fields are skipped, so the copy keeps whatever the constructor put
                    // there: a list that the constructor creates stays in the copy even when the
                    // source field was null.
                    if (fieldValue == null)
                        continue;
                    field.SetValue(toret, Process(fieldValue));
                }
                return toret;
            }
            else
                throw new ArgumentException("Unknown type");
        }
    }
}

namespace Helpers.Enums
{
    /// <summary>
    /// Collects at construction the Description texts of all public members of T, in reflection
    /// order; for an enum these come from its value fields, and members without the attribute add
    /// nothing.
    /// </summary>
    public class DescriptionAttributes<T>
    {
        public List<string> Descriptions { get; set; }
        /// <summary>
        /// Protected so derived classes can read the attribute objects themselves, not only their
        /// texts.
        /// </summary>
        protected List<System.ComponentModel.DescriptionAttribute> Attributes = new List<System.ComponentModel.DescriptionAttribute>();

        public DescriptionAttributes()
        {
            this.RetrieveAttributes();
            // Must follow RetrieveAttributes, which is what fills Attributes.
            this.Descriptions = this.Attributes.Select(x => x.Description).ToList();
        }

        private void RetrieveAttributes()
        {
            foreach (System.ComponentModel.DescriptionAttribute attr in typeof(T).GetMembers().SelectMany(member => member.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true).Cast<System.ComponentModel.DescriptionAttribute>()))
            {
                this.Attributes.Add(attr);
            }
        }
    }

    /// <summary>
    /// Maps between enum field names and their Description texts.
    /// </summary>
    public static class GetDataFromDescription
    {
        /// <summary>
        /// Returns, in the order of descriptions, the name of the field whose Description equals
        /// each text; a text with no match is skipped and repeated texts give repeated names. A
        /// non-enum T gives an empty list, and two fields sharing one text make SingleOrDefault
        /// throw InvalidOperationException.
        /// </summary>
        public static List<string> GetValuesFromDescriptions<T>(List<string> descriptions)
        {
            List<string> ret = new List<string>();
            Type type = typeof(T);
            if (!type.IsEnum)
                return ret;

            for (int i = 0; i < descriptions.Count; i++)
            {

                var fields = type.GetFields();
                var selectedByDescripton = fields.SelectMany(f => f.GetCustomAttributes(
                    typeof(System.ComponentModel.DescriptionAttribute), false), (
                        f, a) => new { Field = f, Att = a }).Where(a => ((System.ComponentModel.DescriptionAttribute)a.Att).Description == descriptions[i]).SingleOrDefault();

                if (selectedByDescripton != null)
                    ret.Add(selectedByDescripton.Field.Name);
            }

            return ret;
        }

        /// <summary>
        /// Visszaadja az Enum-os elemek neveit (pl invoce_state név "Megküldött") Amit konvertálnunk kell hogy adatbázis értéket visszakpaunk   
        /// </summary>
        /// <param name="descriptions">Leíró kategóriák listaja miuta az enum értékeket keressuk</param>
        /// <param name="enumType">Aminek a neveit keressuk</param>
        /// <returns></returns>
        public static List<string> GetEnumNamesFromDescriptions(List<string> descriptions, Type enumType)
        {
            // Unlike GetValuesFromDescriptions, the result follows enum field order rather than
            // input order, each field appears at most once, every field sharing a matched text is
            // returned, and enumType is not checked to be an enum.
            List<string> result = new List<string>();

            foreach (var fieldInfo in enumType.GetFields())
            {
                var attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(System.ComponentModel.DescriptionAttribute)) as System.ComponentModel.DescriptionAttribute;

                if (attribute == null) continue;

                // IndexOf compares exactly and with case, so "megküldött" does not match
                // "Megküldött".
                if (descriptions.IndexOf(attribute.Description) > -1)
                {
                    result.Add(fieldInfo.Name);
                }
            }

            return result;
        }

        /// <summary>
        /// Visszaadja az enum érték leíróját (Description), ennek hiányában az érték nevét.
        /// </summary>
        /// <param name="enumValue"></param>
        /// <returns></returns>
        public static string GetEnumDescription(Enum enumValue)
        {
            // enumValue must be a single defined member: for an undefined or combined flags value
            // ToString gives a number or a comma list, GetField finds no field and the chained
            // call fails.
            var attribute = enumValue.GetType().GetField(enumValue.ToString()).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false).SingleOrDefault() as System.ComponentModel.DescriptionAttribute;

            return attribute == null ? enumValue.ToString() : attribute.Description;
        }

    }
}
namespace Helpers.Validate
{
    /// <summary>
    /// Identifier checks returning Result; an empty input returns early with succes false and no
    /// msg, while null input fails in the first string call and its message lands in msg.
    /// </summary>
    public class CheckIds
    {
        /// <summary>
        /// Strips spaces and hyphens, requires at least 8 characters and checks only the first 8:
        /// digits 1 to 7 are weighted 9, 7, 3, 1, 9, 7, 3 and the check digit is (10 - sum % 10) %
        /// 10. For "12345676-2-42" the sum is 9+14+9+4+45+42+21 = 144, giving 6, which matches the
        /// 8th digit.
        /// </summary>
        public static Classes.Result CheckTaxNumber(string TaxNbr)
        {
            Classes.Result res = new Classes.Result(false);
            byte[] weight = new byte[7] { 9, 7, 3, 1, 9, 7, 3 };
            try
            {
                TaxNbr = TaxNbr.Replace(" ", "").Replace("-", "");
                if (TaxNbr.Length < 8)
                    throw new Exception("Az adószámnak 8 hosszúnak kell lennie!");
                // The characters after the first 8 are ignored.
                TaxNbr = TaxNbr.Substring(0, 8);

                if (TaxNbr == string.Empty)
                    return res;
                int sum = 0;
                for (int i = 0; i < 7; ++i)
                    sum += weight[i] * int.Parse(TaxNbr[i].ToString());
                // The outer % 10 turns a remainder of 0 into check digit 0 instead of 10.
                if (((10 - sum % 10) % 10) != int.Parse(TaxNbr[7].ToString()))
                    throw new Exception("CDV hibás adószám!");
                res.succes = true;
            }
            catch (Exception exc)
            {
                res.msg = exc.Message;
            }
            return res;
        }

        /// <summary>
        /// Strips spaces, requires exactly 9 characters, weights the first 8 digits 3 and 7
        /// alternately starting with 3, and compares sum % 10 with the 9th. For "123456788":
        /// 3+14+9+28+15+42+21+56 = 188, and 188 % 10 = 8 matches.
        /// </summary>
        public static Classes.Result CheckTAJ(string TAJNbr)
        {
            Classes.Result res = new Classes.Result(false);
            try
            {
                TAJNbr = TAJNbr.Replace(" ", "");
                if (TAJNbr == string.Empty)
                    return res;
                if (TAJNbr.Length != 9)
                    throw new Exception("A TAJ számnak 9 karkater hosszúnak kell lennie!");
                int szum = 0;
                for (int i = 0; i < TAJNbr.Length - 1; i++)
                {
                    // i is zero-based, so (i + 1) even means the 2nd, 4th, 6th and 8th digits take
                    // weight 7.
                    if ((i + 1) % 2 == 0)
                    {
                        // GetNumericValue gives -1 for a non-digit character, so a letter enters
                        // the sum as -1 rather than raising an error.
                        szum = szum + Convert.ToInt16(Char.GetNumericValue(TAJNbr[i])) * 7;
                    }
                    else
                    {
                        szum = szum + Convert.ToInt16(Char.GetNumericValue(TAJNbr[i])) * 3;
                    }
                }
                if (szum % 10 != Convert.ToInt16(Char.GetNumericValue(TAJNbr[TAJNbr.Length - 1])))
                    throw new Exception("Hibás TAJ szám!\nCDV hiba");
                res.succes = true;
            }
            catch (Exception exc)
            {
                res.msg = exc.Message;
            }
            return res;

        }

        /// <summary>
        /// Requires 10 characters starting with '8'; characters 2 to 6 are a day count from
        /// 1867-01-01 that must equal szido. If szido is null it is filled from the id through the
        /// ref parameter. The 10th digit must equal the sum of digit × position over the first
        /// nine, mod 11: "8123456786" sums to 248, and 248 % 11 = 6.
        /// </summary>
        public static Classes.Result CheckTaxID(string aa, ref DateTime? szido)
        {
            Classes.Result res = new Classes.Result(false);

            // Null is not caught here; it reaches aa.Length inside the try and its message goes
            // into msg.
            if (aa == string.Empty)
                return res;
            try
            {
                if (aa.Length != 10)
                    throw new Exception("Az adóazonosítónak 10 hosszúnak kell lennie!");

                if (aa[0] != '8')
                    throw new Exception("Az adóazonosítónak 8-assal kell kezdődnie!");

                if (!szido.HasValue)
                {
                    // szido is set before the check digit is tested, so the caller receives a date
                    // even when the result is false.
                    szido = DateTime.Parse("1867.01.01").AddDays(double.Parse(aa.Substring(1, 5)));

                }
                else
                {
                    // Compares TotalDays exactly, so a szido with any time of day fails the match.
                    if (((DateTime)szido - DateTime.Parse("1867.01.01")).TotalDays != double.Parse(aa.Substring(1, 5)))
                        throw new Exception("Az adóazonosító 2-6 karaktere nem egyezik a születési dátummal!");
                }

                int szum = 0;
                for (int i = 0; i < 9; ++i)
                    szum += int.Parse(aa[i].ToString()) * (i + 1);
                // A remainder of 10 cannot equal a single digit, so such ids always fail.
                if (szum % 11 != int.Parse(aa[9].ToString()))
                    throw new Exception("CDV hibás adóazonosító (10. számjegy)!");
                res.succes = true;
            }
            catch (Exception exc)
            {
                res.msg = exc.Message;
            }
            return res;
        }

        /// <summary>
        /// Requires a non-blank address without spaces that MailAddress accepts, then adds host and
        /// local-part rules; the first broken rule's message is returned in msg.
        /// </summary>
        public static Classes.Result CheckEmail(string email)
        {
            Classes.Result res = new Classes.Result(false);
            try
            {
                // null vagy nem csak whitespacet tartalmaz
                if (string.IsNullOrWhiteSpace(email))
                    throw new Exception("Az email cím megadása kötelező");

                if (email.Contains(" "))
                    throw new Exception("Az e-mail nem tartalmazhat szóközt");

                try
                {
                    // MailAddress throws FormatException for a malformed address; the catch below
                    // swaps its text for a generic one.
                    var addr = new System.Net.Mail.MailAddress(email);
                    var Host = addr.Host.Split('.');
                    // "a@b" splits into one part and fails here; "a@b..hu" fails the next check on
                    // its empty part.
                    if (Host.Length == 1)
                        throw new Exception("Az e-mail cím @ utáni részében szerepelnie kell egy pontnak");

                    if (Host.Any(p => p == string.Empty))
                        throw new Exception("Dupla pont szerepel az email címben");

                    if (Host[1].Length < 2)
                        throw new Exception("Az email cím pont utáni részének legalább 2 karakternek kell lennie");

                    if (addr.User.Split('.').Any(p => p == string.Empty))
                        throw new Exception("Az e-mail cím @ előtti részében rossz helyen lévő ontok vannak");
                }
                catch (FormatException)
                {
                    throw new Exception("Érvénytelen email cím!");
                }
                res.succes = true;
            }
            catch (Exception exc)
            {
                res.msg = exc.Message;
            }
            return res;
        }

        /// <summary>
        /// Delegates the check to the database function func_checkbankszamla: 0 means valid and -1,
        /// -2 and -3 are turned into messages. Any other nonzero code leaves succes false with no
        /// msg, and a failed query puts its error in msg.
        /// </summary>
        public static Classes.Result CheckBankszamla(string szla)
        {
            Classes.Result res = new Classes.Result(false);
            try
            {
                // The account number is sent as the parameter @_szla, not written into the SQL
                // text.
                int i = Db.Utils.Connection.LinqCon.Query<int>($"select dbo.func_checkbankszamla(@_szla)"
                    , new { _szla = szla }).FirstOrDefault();

                if (i == 0)
                {
                    res.succes = true;
                }
                else
                {
                    res.succes = false;
                    switch (i)
                    {
                        case -1:
                            throw new Exception("A számlaszám hossza alapján nem jó");
                        case -2:
                            throw new Exception("A számlaszámban a megengedett kötőjeleken kívul máshol vagy más írásjel is található (nem ellenőrizhető)");
                        case -3:
                            throw new Exception("A számlaszám CDV hibás");
                    }

                }
            }
            catch (Exception exc)
            {
                res.msg = exc.Message;
            }
            return res;
        }
    }
}

namespace Helpers
{
    /// <summary>
    /// Wraps an SSH.NET SftpClient built once from the settings given at construction; without a
    /// host the client stays null.
    /// </summary>
    public class sFTP
    {
        public class SFTPSetting
        {            
            /// <summary>
            /// Password starts empty and the port at 22 until the caller sets them.
            /// </summary>
            public SFTPSetting()
            {
                sFTPPassword = "";                
                sFTPPort = 22;
            }
            public string sFTPHost { get; set; }
            public string sFTPUsername { get; set; }
            public string sFTPPassword { get; set; }
            public Int32 sFTPPort { get; set; }
        }

        SftpClient _sftpClient;
        SFTPSetting _sftpSetting = new SFTPSetting();

        public sFTP(SFTPSetting sFTPSetting)
        {
            _sftpSetting = sFTPSetting;            
            if (_sftpSetting.sFTPHost != "")
            {
                // The password is unprotected once, here, so later changes to the settings object
                // do not reach the client.
                var connectionInfo = new ConnectionInfo(_sftpSetting.sFTPHost, _sftpSetting.sFTPPort, _sftpSetting.sFTPUsername, new PasswordAuthenticationMethod(_sftpSetting.sFTPUsername, Helpers.StringCrypter.Unprotect(_sftpSetting.sFTPPassword, "SHARED-SECRET-PLACEHOLDER", DataProtectionScope.LocalMachine)));
                _sftpClient = new SftpClient(connectionInfo);
            }
        }

        /// <summary>
        /// Kapcsolat ellenõrzés
        /// </summary>
        public Result ConnectionStatus
        {
            // Reading this property connects when not yet connected, so it checks the link and
            // also opens it.
            get
            {
                Result res = new Result(false);
                if (_sftpClient == null)
                {
                    res.msg = "Az sFTP szerver nincs beállítva!";
                    return res;
                }

                if (_sftpClient.IsConnected)
                    res.succes = true;
                else
                {
                    try
                    {
                        _sftpClient.Connect();
                        res.succes = true;
                    }
                    catch (Exception exc)
                    {
                        res.msg=exc.Message;
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Meghatározott könyvtárból kiírja a fájlokat /kiterjesztéssel a megadott könyvtárba és archiválja és archiválja a szervereken levõket
        /// </summary>
        /// <param name="sFTPWorkDir"></param>
        /// <param name="localWorkDir"></param>
        /// <param name="Extension"></param>
        /// <returns>Return true ha sikerűlt</returns>
        public bool DownlodFiles(string sFTPWorkDir, string localWorkDir, string Extension, bool Archive)
        {
            // Connects if needed and lists regular files in sFTPWorkDir ending with Extension.
            // Each file absent locally is downloaded to localWorkDir and then deleted on the
            // server; with Archive set, the local copy is also uploaded to sFTPWorkDir/Archive.
            // The first exception stops the run, is logged, and gives false; files handled before
            // it stay moved.
            try
            {
                if (!_sftpClient.IsConnected)
                    _sftpClient.Connect();

                // IsRegularFile leaves out directories, among them Archive and the dot entries;
                // EndsWith is case-sensitive, and an empty Extension matches every file.
                var files = _sftpClient.ListDirectory(sFTPWorkDir).ToList().Where(x => x.IsRegularFile && x.Name.EndsWith(Extension));
                foreach (var file in files)
                {
                    var LocalFileName = Path.Combine(localWorkDir, file.Name);
                    // When a local file of that name already exists, the remote file is neither
                    // downloaded nor deleted, yet it is still logged and, with Archive, the
                    // existing local file is uploaded to the archive.
                    if (!File.Exists(LocalFileName))
                    {
                        try
                        {
                            using (var fileStream = File.OpenWrite(LocalFileName))
                            {
                                _sftpClient.DownloadFile(file.FullName, fileStream);
                                // Runs only after DownloadFile returns, so the remote file is
                                // removed only once its content has been written to the local
                                // stream.
                                _sftpClient.DeleteFile(file.FullName);
                            }
                        }
                        catch
                        {
                            // A partial local copy would count as downloaded on the next run.
                            File.Delete(LocalFileName);
                            // Rethrown to the outer catch, which ends the whole run with false.
                            throw;
                        }
                    }
                    GlobalVars.Singletons.Logger.WriteLog(string.Format("sFTP letöltés: {0}", file.Name));

                    if (Archive)
                    {
                        // Remote paths are joined with "/" regardless of the local path separator.
                        var aStr = string.Format("{0}/Archive", sFTPWorkDir);
                        if (!_sftpClient.Exists(aStr))
                        {
                            _sftpClient.CreateDirectory(aStr);
                            GlobalVars.Singletons.Logger.WriteLog(string.Format("sFTP mappa létrehozása OK ({0})", aStr));
                        }

                        using (FileStream fs = File.OpenRead(LocalFileName))
                        {
                            // The remote archive name uses only the file name, not the local
                            // directory.
                            LocalFileName = Path.GetFileName(LocalFileName);
                            _sftpClient.UploadFile(fs, aStr + "/" + LocalFileName);
                            GlobalVars.Singletons.Logger.WriteLog(string.Format("sFTP áthelyezés OK ({0})", aStr + "/" + LocalFileName));
                        }

                    }

                }


                // Reached only when every matching file went through without an exception.
                return true;
            }
            catch (Exception Exc)
            {
                GlobalVars.Singletons.Logger.WriteLog(string.Format("sFTP letöltés hiba: {0}", Exc.Message), GlobalVars.Log.MsgTyp.error);
                return false;
            }
        }



        /// <summary>
        /// Connects if needed, creates sFTPWorkDir when it is missing, and uploads the local file
        /// under its own name; any failure is logged and gives false.
        /// </summary>
        public bool UploadFile(string localFileName, string sFTPWorkDir)
        {
            try
            {
                if (!_sftpClient.IsConnected)
                    _sftpClient.Connect();

                if (!_sftpClient.Exists(sFTPWorkDir))
                {
                    _sftpClient.CreateDirectory(sFTPWorkDir);
                    GlobalVars.Singletons.Logger.WriteLog(string.Format("sFTP mappa létrehozása OK ({0})", sFTPWorkDir));
                }

                using (FileStream fs = File.OpenRead(localFileName))
                {
                    // Only the file name of localFileName is kept, joined to the remote directory
                    // with "/".
                    var sFTPFileName = string.Format("{0}/{1}", sFTPWorkDir, Path.GetFileName(localFileName));
                    _sftpClient.UploadFile(fs, sFTPFileName);
                    GlobalVars.Singletons.Logger.WriteLog(string.Format("sFTP feltöltés OK ({0})", sFTPFileName));
                }

                return true;
            }
            catch (Exception Exc)
            {
                GlobalVars.Singletons.Logger.WriteLog(string.Format("sFTP feltöltés hiba: {0}", Exc.Message), GlobalVars.Log.MsgTyp.error);
                return false;
            }
        }
    }
}

namespace Helpers.IEnumToDataTable
{
    /// <summary>
    /// Converts lists and data readers into DataTable objects.
    /// </summary>
    public static class IEnumToDataTable
    {
        /// <summary>
        /// Builds a table named after T with one column per public instance property that
        /// Columns.Add accepts, then one row per item with those property values in column order.
        /// </summary>
        public static System.Data.DataTable ListToDataTable<T>(this List<T> items)
        {
            var tb = new System.Data.DataTable(typeof(T).Name);
            System.Reflection.PropertyInfo[] props = typeof(T).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            // Only the properties that got a column give values, so the row values line up.
            var added = new List<System.Reflection.PropertyInfo>();
            foreach (var prop in props)
            {
                try
                {
                    // DataColumn cannot hold Nullable<T>, so an int? property becomes an int
                    // column.
                    tb.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                    added.Add(prop);
                }
                catch { }// prop.Name.Contains("OriginalException")kivétel tutajdonság nem létezik, series és granulality (megj:Dimetion Type) property nem létezhet adatbázisba mint oszlop
            }
            // props now holds only the accepted properties, so values[i] fills the column of the
            // same index.
            props = added.ToArray();

            foreach (var item in items)
            {
                var values = new object[props.Length];
                for (var i = 0; i < props.Length; i++)
                {
                    values[i] = props[i].GetValue(item, null);
                }
                tb.Rows.Add(values);
            }
            return tb;
        }

        /// <summary>
        /// DataTable.Load reads the wrapped reader's current result set into the table, taking the
        /// column schema from the reader.
        /// </summary>
        public static System.Data.DataTable ReaderToDataTable(this LinqToDB.Data.DataReaderAsync reader)
        {
            var table = new System.Data.DataTable();
            table.Load(reader.Reader);
            return table;
        }
    }
}

namespace Helpers.CSV
{
    public static class CsvWriter
    {
        /// <summary>
        /// Asks the user for a target file with a SaveFileDialog, so it must run where WinForms
        /// dialogs can show; cancelling returns succes false with no msg.
        /// </summary>
        public static Result DataTableToCsv(System.Data.DataTable dataTable, string separator)
        {
            Result res = new Result(false);

            System.Windows.Forms.SaveFileDialog SaveFileDialog = new System.Windows.Forms.SaveFileDialog();
            if (SaveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                res = DataTableToCsv(dataTable, separator, SaveFileDialog.FileName);

            return res;

        }
        public static Result DataTableToCsv(System.Data.DataTable dataTable, string separator, string fileName)
        {
            System.Text.Encoding encoding = new System.Text.UTF8Encoding(false);
            // UTF8Encoding(false) writes UTF-8 without a byte order mark.
            return DataTableToCsv(dataTable, separator, fileName, encoding);
        }


        /// <summary>
        /// Writes a header of column captions, then one line per row, with values formatted by
        /// ToString and DBNull written as an empty field. All lines are built in memory and written
        /// at once, replacing any existing file; a failure returns its message in msg.
        /// </summary>
        public static Result DataTableToCsv(System.Data.DataTable dataTable, string separator, string fileName, System.Text.Encoding encoding)
        {
            Result res = new Result(false);
            List<string> lines = new List<string>();
            try
            {
                string linetext = "";
                for (int j = 0; j < dataTable.Columns.Count; ++j)
                {
                    // Captions are written as they are, without the quoting that values get.
                    linetext += (j == 0 ? "" : separator) + dataTable.Columns[j].Caption;
                }
                lines.Add(linetext);

                foreach (System.Data.DataRow dr in dataTable.Rows)
                {
                    linetext = "";
                    for (int j = 0; j < dataTable.Columns.Count; ++j)
                    {
                        string datatext = "";
                        // DBNull and an empty string both end up as an empty field, so they cannot
                        // be told apart in the output.
                        if (!Convert.IsDBNull(dr[j]))
                        {
                            datatext = dr[j].ToString();
                            // A value with the separator, a quote or a line break is quoted, its
                            // quotes doubled.
                            if (datatext.Contains(separator) || datatext.Contains("\"") || datatext.Contains("\n") || datatext.Contains("\r"))
                            {
                                // A value of He said "hi" is written as "He said ""hi""", with the
                                // quotes doubled and the whole value wrapped.
                                datatext = String.Format("\"{0}\"", datatext.Replace("\"", "\"\""));
                            }
                        }
                        linetext += (j == 0 ? "" : separator) + datatext;
                    }
                    lines.Add(linetext);
                }



                // WriteAllLines ends each line with the system newline; line breaks inside quoted
                // values stay as they are.
                System.IO.File.WriteAllLines(fileName, lines, encoding);
                res.succes = true;
            }
            catch (Exception Exc)
            {
                res.succes = false;
                res.msg = Exc.Message;
            }
            finally
            {

            }
            return res;

        }
    }

    public static class CsvReader
    {
        //Azért kell az EAzon ellenőrzés, mert meg van adva a kategória leírás. Az xml-be ugyanakkor nem lehet mert az konkrét lenne.
        //Az is lehetséges, de akkor mindenhová a távgázra kell direkt hívni a CsvToDataTable függvényt. A string-es paraméterezhatőség miatt lett a 
        //jelenlegi megoldás
        public static System.Data.DataTable CsvToDataTable(string csv)
        {
            // csv names an embedded resource under the Helpers.CSV.CSV. prefix; it is parsed with
            // the embedded config.xml settings as they stand.
            System.Data.DataTable table = null;
            System.IO.TextReader ResourceStringData = new System.IO.StringReader(Db.Utils.SqlHelper.GetSqlFromResource("Helpers.CSV.CSV." + csv));
            System.IO.TextReader XmlConfigText = new System.IO.StringReader(Db.Utils.SqlHelper.GetSqlFromResource("Helpers.CSV.Config.config.xml"));
            using (var ResourceStringReader = new GenericParsing.GenericParserAdapter(ResourceStringData))
            {
                ResourceStringReader.Load(XmlConfigText);
                table = ResourceStringReader.GetDataTable();

                // Runs from the end because deleting a row that was never accepted removes it at
                // once and shifts later indexes.
                for (int i = table.Rows.Count-1; i >= 0; i--)
                {
                    System.Data.DataRow dr = table.Rows[i];
                    int aa;
                    // The parsed table must have an EAzon column, or the indexer throws.
                    if (Int32.TryParse(dr["EAzon"].ToString(), out aa))
                        dr.Delete();
                }
                // Commits the deletions and marks the remaining rows unchanged.
                table.AcceptChanges();
            }
                return table;
        }

        public static System.Data.DataTable CsvToDataTable(List<string> csvData, bool firstRowContainsColumnNames = false)
        {
            int chunkSize = 100000;
            // Integer division: fewer than 100000 lines give 0, so only the first chunk is parsed.
            int iterationLoop = (csvData.Count() / chunkSize);
            var takeCsvData = csvData.Skip(0).Take(chunkSize);

            System.IO.TextReader CsvData = new System.IO.StringReader(string.Join("\n", takeCsvData));
            System.IO.TextReader XmlConfigText = new System.IO.StringReader(Db.Utils.SqlHelper.GetSqlFromResource("Helpers.CSV.Config.config.xml")
                .Replace("<FirstRowHasHeader>True</FirstRowHasHeader>", "<FirstRowHasHeader>" + firstRowContainsColumnNames.ToString() + "</FirstRowHasHeader>")
                .Replace("<ColumnDelimiter>44</ColumnDelimiter>", "<ColumnDelimiter>59</ColumnDelimiter>"));

            using (var CsvReader = new GenericParsing.GenericParserAdapter(CsvData))
            {
                CsvReader.Load(XmlConfigText);
                System.Data.DataTable returnTable = CsvReader.GetDataTable();
                // Marks the first chunk's rows as unchanged before later rows are imported into
                // this table.
                returnTable.AcceptChanges();

                for (int num = 1; num < iterationLoop; num++)
                {
                    // A later chunk gets the header line first, so its columns carry the same names.
                    takeCsvData = csvData.Take(firstRowContainsColumnNames ? 1 : 0).Concat(csvData.Skip(num * chunkSize).Take(chunkSize));
                    CsvData = new System.IO.StringReader(string.Join("\n", takeCsvData));
                    XmlConfigText = new System.IO.StringReader(Db.Utils.SqlHelper.GetSqlFromResource("Helpers.CSV.Config.config.xml")
                        .Replace("<FirstRowHasHeader>True</FirstRowHasHeader>", "<FirstRowHasHeader>" + firstRowContainsColumnNames.ToString() + "</FirstRowHasHeader>")
                        .Replace("<ColumnDelimiter>44</ColumnDelimiter>", "<ColumnDelimiter>59</ColumnDelimiter>"));

                    using (var advancedCsvReader = new GenericParsing.GenericParserAdapter(CsvData))
                    {
                        advancedCsvReader.Load(XmlConfigText);
                        System.Data.DataTable advancedTable = advancedCsvReader.GetDataTable();
                        advancedTable.AcceptChanges();

                        foreach (System.Data.DataRow row in advancedTable.Rows)
                        {
                            // ImportRow copies each parsed row into the first chunk's table, which
                            // holds the result.
                            returnTable.ImportRow(row);
                        }
                    }
                    GC.Collect();
                }
                // Picks up the lines after the last full chunk; with exactly 100000 lines this
                // part is empty apart from a header line.
                if (iterationLoop > 0)
                {
                    // Skip without Take keeps every remaining line, with the header line put in
                    // front when there is one.
                    takeCsvData = csvData.Take(firstRowContainsColumnNames ? 1 : 0).Concat(csvData.Skip(iterationLoop * chunkSize));
                    CsvData = new System.IO.StringReader(string.Join("\n", takeCsvData));
                    XmlConfigText = new System.IO.StringReader(Db.Utils.SqlHelper.GetSqlFromResource("Helpers.CSV.Config.config.xml")
                        .Replace("<FirstRowHasHeader>True</FirstRowHasHeader>", "<FirstRowHasHeader>" + firstRowContainsColumnNames.ToString() + "</FirstRowHasHeader>")
                        .Replace("<ColumnDelimiter>44</ColumnDelimiter>", "<ColumnDelimiter>59</ColumnDelimiter>"));

                    using (var CsvReader2 = new GenericParsing.GenericParserAdapter(CsvData))
                    {
                        CsvReader2.Load(XmlConfigText);
                        System.Data.DataTable returnTable2 = CsvReader2.GetDataTable();
                        returnTable2.AcceptChanges();

                        foreach (System.Data.DataRow row in returnTable2.Rows)
                        {
                            returnTable.ImportRow(row);
                        }
                    }
                }


                GC.Collect();
                return returnTable;
            }
        }
    }
}
