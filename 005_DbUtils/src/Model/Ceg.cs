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
        [Column] public string Cegneve { get; set; }
        [Column] public string RoviditettCegnev { get; set; }
    }

    [Table("s_beallitasok")]
    public class SBeallitasok
    {
        [Column] public string BeallitasNev { get; set; }
        [Column] public string BeallitasErtek { get; set; }
    }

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
        [Column, PrimaryKey] public Guid Id { get; set; }
        [Column] public string Paramter { get; set; }
    }
}
