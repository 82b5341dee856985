/*
 * Reads and writes named settings through SQL text that each subclass supplies by overriding
 * csqlGet and csqlSave. The SQL runs on Connection.LinqCon, with the name bound to @name and the
 * value to @value. A read takes the first returned string and converts it to the requested type,
 * falling back to the caller's default when no row comes back. Config adds typed wrappers.
 * CegConfig and KozosConfig call a function and a procedure, either in the connection's database
 * or in the one named by Constants.KozosAdatbazis. The XML pair read and upsert the s_configxml
 * table directly and offer strings only.
 */
using Db.Utils;
using LinqToDB;
using LinqToDB.Data;
using System;
using System.Linq;

namespace GlobalVars
{
	public class BaseConfig
	{
		protected virtual string csqlGet { get; }
		protected virtual string csqlSave { get; }

		protected T GetValue<T>(string _name, T _defaultValue)
		{
			// FirstOrDefault gives null when the query returns no row, and null selects
			// _defaultValue.
			var value = Connection.LinqCon.Query<string>(csqlGet, new { name = _name }).FirstOrDefault();
			// For bool the stored text must be "True" or "False" (any case); a stored "1" or "0"
			// makes ChangeType throw. Numbers are read as the server writes them (SetFloat's 1.5 is
			// stored as "1.5"), whatever the culture.
			return value == null ? _defaultValue : (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}

		protected void SetValue<T>(string _name,T _value)
		{
			// The anonymous object's name and value properties bind to @name and @value. The value
			// goes in with its own type, so the text that ends up stored depends on the database's
			// conversion.
			Connection.LinqCon.Execute(csqlSave, new { name = _name, value = _value });
		}
	}

	public class Config : BaseConfig
	{
		public string AsString(string _name, string _defaultValue = "")
		{
			return GetValue<string>(_name, _defaultValue);
		}

		public int AsInt(string _name, int _defaultValue = 0)
		{
			return GetValue<int>(_name, _defaultValue);
		}

		/// <summary>
		/// A stored "1.5" gives 1.5f; a name with no row gives the default, 0 unless the caller
		/// passes another.
		/// </summary>
		public float AsFloat(string _name, float _defaultValue = 0)
		{
			return GetValue<float>(_name, _defaultValue);
		}

		public bool AsBool(string _name, bool _defaultValue = false)
		{
			return GetValue<bool>(_name, _defaultValue);
		}

		public void SetString(string _name, string _value)
		{
			SetValue<string>(_name, _value);
		}

		public void SetInt(string _name, int _value)
		{
			SetValue<int>(_name,_value);
		}

		public void SetFloat(string _name, float _value)
		{
			SetValue<float>(_name, _value);
		}

		public void SetBool(string _name,bool _value)
		{
			// Stored as the text "True" or "False", which AsBool reads back (a bool parameter would
			// be stored as "1" or "0").
			SetValue<string>(_name, _value.ToString());
		}
	}
	

	/// <summary>
	/// The function and procedure names are unqualified, so they resolve in the connection's
	/// current database.
	/// </summary>
	public class CegConfig : Config
	{
		protected override string csqlGet => "select dbo.ufn_GetConfig(@name)";
		protected override string csqlSave => "exec dbo.scsp_SetConfig @name, @value";
	}

	/// <summary>
	/// Same function and procedure as CegConfig, addressed by three-part names in the database
	/// named by Constants.KozosAdatbazis.
	/// </summary>
	public class KozosConfig : Config
	{
		protected override string csqlGet => $"select {Constants.KozosAdatbazis}.dbo.ufn_GetConfig(@name)";
		protected override string csqlSave => $"exec {Constants.KozosAdatbazis}.dbo.scsp_SetConfig @name, @value";
	}


	/// <summary>
	/// Derives from BaseConfig rather than Config, so only string reads and writes are offered.
	/// </summary>
	public class CegConfigXML : BaseConfig
	{
		public string AsString(string _name, string _defaultValue = "")
		{
			return GetValue<string>(_name, _defaultValue);
		}

		public void SetString(string _name, string _value)
		{
			SetValue<string>(_name, _value);
		}

		protected override string csqlGet => "select value from s_configxml where name = @name";
		/// <summary>
		/// Upsert: top 1 1 yields 1 when any row has this name, and then every row with that name
		/// is updated. With no row the comparison is not true, so one row is inserted.
		/// </summary>
		protected override string csqlSave => @"if (select top 1 1 from s_configxml where name = @name) = 1
                          update s_configxml set value = @value where name = @name
                         else
                           insert s_configxml (name,value) values(@name, @value)";

	}


	/// <summary>
	/// Keeps the string methods of CegConfigXML and points both statements at s_configxml in the
	/// database named by Constants.KozosAdatbazis.
	/// </summary>
	public class KozosConfigXML: CegConfigXML
	{
		protected override string csqlGet => $"select value from {Constants.KozosAdatbazis}.dbo.s_configxml where name = @name";
		protected override string csqlSave => $@"if (select top 1 1 from {Constants.KozosAdatbazis}.dbo.s_configxml where name = @name) = 1
                          update {Constants.KozosAdatbazis}.dbo.s_configxml set value = @value where name = @name
                         else
                           insert {Constants.KozosAdatbazis}.dbo.s_configxml (name,value) values(@name, @value)";
	}


}
