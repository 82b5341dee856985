using LinqToDB.Mapping;

namespace Db.Model.Kozos
{
    /// <summary>
    /// A company of the year, as the common database's t_cegek lists it.
    /// </summary>
    [Table("t_cegek")]
    public class TCegek
    {
        [Column] public string Cegnev { get; set; }
        [Column] public string Adatbazisnev { get; set; }
        [Column] public string ElozoEviAdatbazisnev { get; set; }
        [Column] public string IndexHash { get; set; }
    }
}
