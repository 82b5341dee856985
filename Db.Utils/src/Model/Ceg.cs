/*
 * linq2db mappings for the company database: company data, settings, a month table, the queue of
 * call parameters and the 08 return's page tables. Each class is read by its Table name, and each
 * [Column] with no name maps to the column named as the property is. The ext classes have no Table
 * attribute and inherit their base's mapped properties. T0804ext and T0807ext add nothing, and the
 * others add one page-number string without [Column].
 */
using System;
using LinqToDB.Mapping;

namespace Db.Model.Ceg
{
    /// <summary>
    /// Mapping of the company database's tables, with only the members the code reads.
    /// </summary>
    [Table("t_cegadatok")]
    public class TCegadatok
    {
        /// <summary>
        /// Every column here is a string, so a NULL in the database reads as null, not as an empty
        /// string. The C… and Lev… groups have the same five suffixes, so code that handles one
        /// group can handle the other the same way.
        /// </summary>
        [Column] public string Cegneve { get; set; }
        [Column] public string RoviditettCegnev { get; set; }
        [Column] public string CIrsz { get; set; }
        [Column] public string CHely { get; set; }
        [Column] public string CUtca { get; set; }
        [Column] public string CKozterJelleg { get; set; }
        [Column] public string CHazszam { get; set; }
        [Column] public string LevIrsz { get; set; }
        [Column] public string LevHely { get; set; }
        [Column] public string LevUtca { get; set; }
        [Column] public string LevKozterJelleg { get; set; }
        [Column] public string LevHazszam { get; set; }
        [Column] public string KapcsolattartoNeve { get; set; }
        [Column] public string KapcsolattartoTel { get; set; }
    }

    /// <summary>
    /// Name–value pairs, both held as strings. No key is declared, so this mapping does not stop
    /// two rows from having the same BeallitasNev.
    /// </summary>
    [Table("s_beallitasok")]
    public class SBeallitasok
    {
        [Column] public string BeallitasNev { get; set; }
        [Column] public string BeallitasErtek { get; set; }
    }

    /// <summary>
    /// Both columns are non-nullable ints, unlike the nullable decimal? columns of the page tables.
    /// </summary>
    [Table("t_honapok")]
    public class THonapok
    {
        [Column] public int Honap { get; set; }
        [Column] public int Allapota { get; set; }
    }

    /// <summary>
    /// One call's parameters: the payroll program writes the XML under a new Id and hands the Id on.
    /// </summary>
    [Table("Queue_Paramters")]
    public class QueueParamter
    {
        /// <summary>
        /// The primary key links writer and reader. UtilsHost inserts each call under
        /// Guid.NewGuid(), and the invoked method receives only that Guid, as a string, to find its
        /// row.
        /// </summary>
        [Column, PrimaryKey] public Guid Id { get; set; }
        /// <summary>
        /// Holds the whole parameters XML as text, as File.ReadAllText returned it. The property's
        /// spelling is also the column name, since the unnamed [Column] takes it from here.
        /// </summary>
        [Column] public string Paramter { get; set; }
    }

    // The 08 return's M pages (04 … 12), one row a line of a page, keyed by the M page's M08Azon; the
    // properties are the page's columns (S<row><column letter> and named fields) in the XML's order.
    // The ext forms are what the page queries read into, with the page number (oldalszam_…) where
    // the page has one.
    [Table("t_0804")]
    public class T0804
    {
        /// <summary>
        /// No [PrimaryKey] is declared. Several rows of one page can share this value, one row per
        /// line.
        /// </summary>
        [Column] public int M08Azon { get; set; }
        [Column] public string S1A { get; set; }
        /// <summary>
        /// Nullable decimals keep an empty cell apart from a zero; the string columns do the same
        /// with null.
        /// </summary>
        [Column] public decimal? S301C { get; set; }
        [Column] public decimal? S302C { get; set; }
        [Column] public decimal? S305C { get; set; }
        [Column] public decimal? S306C { get; set; }
        [Column] public decimal? S312C { get; set; }
    }

    /// <summary>
    /// Adds no member, so a T0804ext row holds exactly T0804's columns.
    /// </summary>
    public class T0804ext : T0804 { }

    [Table("t_0805")]
    public class T0805
    {
        [Column] public int M08Azon { get; set; }
        [Column] public string S321A { get; set; }
        [Column] public decimal? S321B { get; set; }
        [Column] public string S322A { get; set; }
        [Column] public decimal? S322B { get; set; }
        [Column] public decimal? S323B { get; set; }
        [Column] public decimal? S324B { get; set; }
    }

    [Table("t_0806")]
    public class T0806
    {
        [Column] public int M08Azon { get; set; }
        /// <summary>
        /// Nullable, so a row with no code reads as null rather than 0.
        /// </summary>
        [Column] public int? t0806kod { get; set; }
    }

    [Table("t_0806E")]
    public class T0806E { }

    [Table("t_0807")]
    public class T0807
    {
        [Column] public int M08Azon { get; set; }
        [Column] public decimal? S385C { get; set; }
        [Column] public string S386A { get; set; }
        [Column] public decimal? S386C { get; set; }
        [Column] public decimal? S386D { get; set; }
    }

    public class T0807ext : T0807 { }

    [Table("t_0808")]
    public class T0808
    {
        /// <summary>
        /// Only M08Azon is mapped; no other column of t_0808 is read through this class.
        /// </summary>
        [Column] public int M08Azon { get; set; }
    }

    /// <summary>
    /// The page number is a string, not an int, and exists on the ext type only, so a plain T0808
    /// never carries it.
    /// </summary>
    public class T0808ext : T0808 { public string oldalszam_08 { get; set; } }

    [Table("t_0809")]
    public class T0809
    {
        [Column] public int M08Azon { get; set; }
    }

    public class T0809ext : T0809 { public string oldalszam_09 { get; set; } }

    [Table("t_080901")]
    public class T080901
    {
        [Column] public int M08Azon { get; set; }
        [Column] public string S604C { get; set; }
        [Column] public decimal? S605C { get; set; }
    }

    public class T080901ext : T080901 { public string oldalszam_0901 { get; set; } }

    [Table("t_080902")]
    public class T080902
    {
        [Column] public int M08Azon { get; set; }
        [Column] public string S07A { get; set; }
        [Column] public decimal? S630C { get; set; }
        [Column] public decimal? S640C { get; set; }
        [Column] public decimal? S643C { get; set; }
    }

    public class T080902ext : T080902 { public string oldalszam_0902 { get; set; } }

    [Table("t_0810")]
    public class T0810
    {
        [Column] public int M08Azon { get; set; }
        /// <summary>
        /// Both marks are read as strings, not bools, so any test on them compares text.
        /// </summary>
        [Column] public string ekho_jelolje_10 { get; set; }
        [Column] public string sportolo_jelolese_10 { get; set; }
    }

    public class T0810ext : T0810 { public string oldalszam_10 { get; set; } }

    [Table("t_0811")]
    public class T0811
    {
        [Column] public int M08Azon { get; set; }
        /// <summary>
        /// The leading underscore is needed because a C# identifier cannot begin with a digit. The
        /// unnamed [Column] therefore maps a column named exactly _08_art1_11.
        /// </summary>
        [Column] public string _08_art1_11 { get; set; }
        [Column] public string S676A { get; set; }
        [Column] public decimal? S676C { get; set; }
        [Column] public string S677A { get; set; }
        [Column] public decimal? S677C { get; set; }
    }

    public class T0811ext : T0811 { public string oldalszam_11 { get; set; } }

    /// <summary>
    /// The class name breaks the T08xx pattern of the other pages, but it still maps t_0812, and
    /// T0812ext derives from it.
    /// </summary>
    [Table("t_0812")]
    public class T0812char
    {
        [Column] public int M08Azon { get; set; }
        [Column] public string S5A { get; set; }
        /// <summary>
        /// The three 701 fields mix types: l701 and S701F are strings, and S701E is a nullable
        /// decimal.
        /// </summary>
        [Column] public string l701 { get; set; }
        [Column] public decimal? S701E { get; set; }
        [Column] public string S701F { get; set; }
    }

    public class T0812ext : T0812char { public string oldalszam_12 { get; set; } }
}
