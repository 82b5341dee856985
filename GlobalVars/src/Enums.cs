/*
 * Integer-backed enumerations whose members carry explicit numbers, so values can be stored as
 * integers and cast back. Renumbering a member changes what an already stored number maps to.
 * Several have gaps or no zero member, so default(T) or an unknown integer can hold a value that
 * names no member.
 */
namespace GlobalVars
{
	/// <summary>
	/// No member is 0, so default(AdozasEnum) names none. Values jump from 2 to 5 and from 12 to
	/// 30.
	/// </summary>
	public enum AdozasEnum
	{
		Adokoteles = 1,
		Adomentes = 2,
		A70Szazalekos = 5,
		Adoalapnovelo = 6,
		OnalloTevekenyseg = 12,
		Berenkivuli = 30,
		Egyesmeghatarozott = 31,
		KulonAdozo = 32,
		Targyjutalom = 34
	}
	public enum BerTipusEnum
	{
		Haviberes = 1,
		Oraberes = 2,
		TisztaTeljesitmenyberesHaviber = 3,
		TisztaTeljesitmenyberesOraber = 4,
		TeljesitmenyberesHaviberrel = 5,
		TeljesitmenyberesOraberrel = 6,
		OrasHaviberes = 7,
		NapiOraberes = 8
	}
	public enum HUHATipusEnum
	{
		MuszakPotlek = 1,
		TuloraAtalany = 2,
		TuloraAlapEsPotlek = 3,
		Potlek = 4
	}
	/// <summary>
	/// Values run without a gap from 0 to 33. IdoadatTipusMaximum takes no explicit value and so
	/// becomes 34, one past the last, which equals the count of the members before it.
	/// </summary>
	public enum JelenletGyujtesTipusEnum
	{
		Ures = 0
		,FelmentesiIdo=1
		,nincskettes=2
		,MVAMentesites=3
		,IFTavdijjal=4
		,IFAtlaggal=5
		,KulfoldiIdo=6
		,IFTreningTavdijjal=7
		,IFHelyettesites=8
		,IFKszFiz=9
		,NemIFTavdijjal=10
		,KatonaiNemKiesoNapok=11
		,AllasidoNapok=12
		,BetanulasNapok=13
		,KulfoldiKiNapok=14
		,PihenoIdo=15
		,TamogatottIdo=16
		,Fagyszunet=17
		,Devizanap=18
		,MIKPiheno=19
		,PihenoNemKiesoNapok=20
		,SzakszervezetIdo=21
		,KozeliHHalala=22
		,IgazoltFTorzsberrel=23
		,EsosAllasIdo=24
		,EsoIdo=25
		,egyebtavollet = 26
		,igazoltfizetettleszereles=27
		,igazoltfizetetttavdijjal2 =28
		,igazoltfizetetttavdijjal3 =29
		,igazoltfizetetttorzsberrel2 =30
		,igazoltfizetetttorzsberrel3=31
		,szakszervezetiidotavdij=32
		,tavolletalapber40=33
		,IdoadatTipusMaximum
	}
	public enum JogcimHalmazEnum
	{
		jcNincs=0,
		jcMunkahelyiEtkezesNapi=1,
		jcMunkahelyiEtkezesHavi=2,
		jcErzsebetUtalvanyNapi=3,
		jcErzsebetUtalvanyHavi=4,
		jcOnkentesPt=5,
		jcEgeszsegPt=6,
		jcOnsegelyzoPt=7,
		jcFoglalkoztatoiPt=8,
		jcSZEPSzallas=9,
		jcSZEPVendeglatasNapi=10,
		jcSZEPVendeglatasHavi=11,
		jcSZEPSzabadido=12,
		jcVisszamenolegesBerkomp=13,
		jcOnkRendszeresLevonas=14,
		jcOnkNemRendszeresLevonas=15,
		jcEgsRendszeresLevonas=16,
		jcEgsNemRendszeresLevonas=17,
		jcOnsRendszeresLevonas=18,
		jcOnsNemRendszeresLevonas=19,
		jcFoglRendszeresLevonas=20,
		jcFoglNemRendszeresLevonas=21,
		jcMuszakesEjszakai=22,
		jcUgyeletKeszenlet=23,
		jcBerpotlekAtalany=24,
		jcTeljesitmenyberesOra=25,
		jcTeljesitmenyberAlapberenfelul=26,
		jcTorzsberTeljesitmenyberhez=27,
		jcLedolgozottOraOsszesen=28,
		jcVasarnapiPotlek=29,
		jcOnkentesPtEMH=30,
		jcEgeszsegPtEMH=31,
		jcOnsegelyzoPtEMH=32,
		jcFoglalkoztatoiPtEMH=33,
		jcJuttatottPenzosszeg=34,
		jcSzakszervezetUdulesJuttatas=35,
		jcSzovetkezetitagnakJuttatas=36
	}
	/// <summary>
	/// Number 10 has no member, and Torzsber stands apart at 99.
	/// </summary>
	public enum JovedelemTipusEnum
	{
		Egyosszegu=0,
		Fix=1,
		Atlag=2,
		Tavolleti_dij=3,
		Idoaranyos_fix=4,
		Ledolgozott_idoaranyos=5,
		Tulora=6,
		Termeszetbeni=7,
		Darabberes=8,
		Ledolgozott_napi=9,
		Fizetetthavi_fix=11,
		Jelenlet781011_nem_fizetett_fix=12,
		Jelenlet1_56abenu_fizetett=13,
		Jelenlet1_tuloraido_osztoval=14,
		Jelenlet1_jovedelem_osztoval=15,
		Ledolgozott_orara_jaro=16,
		Oraber_es_alapberjellegu_oraber=17,
		Ledolgozott_havi=18,
		Altalanos_munkarend_szerint_torzsber_alapjan=19,
		Naptari_napi_aranyos=20,
		Per_Munkarend_ora_Elso_sor_ledolg=21,
		Alaporaber_jelolt_jovedelemek_per_elsorosora_es_tuloraido=22,
		Jelenlet4_11_es_kilepesnel_nem_fizetett_fix=23,
		Jelenlet1_611_eseten_szamolt_fix=24,
		Jelenlet1_56e_eseten_szamolt_fix=25,
		Torzsber=99
	}
	/// <summary>
	/// Each value is the character code of a digit from '1' to '5', e.g. 49 is '1'. So casting the
	/// char '3' gives Vallalt_levonas, the member that has value 3 in LevonasSorrendEnum.
	/// </summary>
	public enum LevonasSorrendCharEnum
	{
		Gyermektartas=49,
		Letiltas=50,
		Vallalt_levonas=51,
		Hokozi_atutalas=52,
		Hovegi_atutalas=53
	}
	/// <summary>
	/// Same names as LevonasSorrendCharEnum, numbered 1 to 5. Subtracting 48 from a member of that
	/// enum gives the matching number here.
	/// </summary>
	public enum LevonasSorrendEnum
	{
		Gyermektartas=1,
		Letiltas=2,
		Vallalt_levonas=3,
		Hokozi_atutalas=4,
		Hovegi_atutalas=5
	}
	public enum OsztoszamTipusEnum
	{
		SzfBeallitasokSzerint=0,
		Havimunkarend_Havidijasnal=1,
		Jelenletszerinti_tenyleges=2,
		Munkarendszerint=3
	}
	/// <summary>
	/// No member is 0; the trailing comma after the last member is allowed by C#.
	/// </summary>
	public enum PrgEgyjovedHNevEnum
	{
		KozfoglJovedelmekHalmaz=148,
		TavdijEgyjovedPlusz=150,
		TavdijEgyjovedMinusz=151,
		TavdijNoveloJuttatasok=180,
		TavdijNoveloJuttatasok_Oraberes=183,
		TavdijNoveloJuttatasok_OrasHaviberes=184,
	}
	/// <summary>
	/// Declared out of numeric order. 14 to 21 are the same numbers as jcOnkRendszeresLevonas to
	/// jcFoglNemRendszeresLevonas in JogcimHalmazEnum.
	/// </summary>
	public enum SpecLevonasTipusEnum
	{
		Szakszervezet = 99,
		Onkentes = 14,
		OnkentesN = 15,
		Egeszseg = 16,
		EgeszsegN = 17,
		Onsegelyzo = 18,
		OnsegelyzoN = 19,
		Foglalkoztatoi = 20,
		FoglalkoztatoiN = 21
	}
}
