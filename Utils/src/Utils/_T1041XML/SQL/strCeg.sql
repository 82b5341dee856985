select c.Adoszam as adoszam, c.Adoazonosito as adoazonosito, c.Cegneve as adozo_neve,
  {0} as potlapok13_szama, {1} as potlapok26_szama, {2} as potlapok23_szama,
  case when {3} = 1 then 'X' end as tobbmunkaltato, '{4}' as iktatoszam,
  getdate() as kelt, c.KapcsolattartoNeve as ugyintezo_nev
from t_cegadatok c
