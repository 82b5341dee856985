/*
 * Compile-time constants and two nested enums shared by the program. Const values are copied into
 * each assembly that uses them when it is built, so a change takes effect there only after that
 * assembly is rebuilt.
 */
namespace GlobalVars
{
	public static class Constants
	{
		/// <summary>
		/// The year appears again as separate literals in AktualisEvStr, the registry paths and
		/// KozosAdatbazis, which have to be changed together with it.
		/// </summary>
		public const int AktualisEv = 2023;
		public const string AktualisEvStr = "2023";

		public const int ElozoEv = 2022;
		public const int ElozoMasodikEv = 2021;

		public const string ProgramMainRegistryEvszamNelkul = @"Software\SelreTia";
		public const string ProgramMainRegistry = @"Software\SelreTia\2023";
		public const string ProgramTelepitoMainRegistry = @"Software\SelreTia\Telepit2023";
		/// <summary>
		/// Expands to Software\SelreTia\2023\Config.
		/// </summary>
		public const string ProgramConfigRegistry = ProgramMainRegistry + @"\Config";

		/// <summary>
		/// Spliced as a database name into the SQL text of KozosConfig and KozosConfigXML.
		/// </summary>
		public const string KozosAdatbazis = "sc2023Kozos";

		public const int Libra3SSzalBontosSzam = 20;

        public const int SigniSzalBontosSzam = 4;

        public const string AbevNameSpace = @"http://www.apeh.hu/abev/nyomtatvanyok/2005/01"; //a.k.a. abevxsdbase

        public const int cSyviTorId = 10671;
		public const int cPRINEREXId = 20028;

		public const string UgyfelszolgEmailCim = "ugyfelszolgalat@helpdesk.example";

		public const string UzenNincsTalalat = "Nincs a feltételnek megfelelő adat!";
		/// <summary>
		/// Numbered 1 to 12, so a month number casts straight to its member.
		/// </summary>
		public enum HonapNevek
		{
			január = 1,
			február = 2,
			március = 3,
			április = 4,
			május = 5,
			június = 6,
			július = 7,
			augusztus = 8,
			szeptember = 9,
			október = 10,
			november = 11,
			december = 12
		};

		/// <summary>
		/// Starts at 0, so default(HonapTipusok) is nemhasznalt.
		/// </summary>
		public enum HonapTipusok
		{
			nemhasznalt = 0,
			lezart = 1,
			nyitott = 2,
			visszanyitott = 3
		};


	}
}
