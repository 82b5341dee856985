select c.Cegneve as p26_adozo_neve, c.Adoszam as p26_adoszam, c.Adoazonosito as p26_adoazonosito,
  t.AdoazonositoJel, t.Tajszam, t.Belepes, (select count(*) from t_munkaltatok m where m.Egyedijel = t.Egyedijel) as mdb
from t_torzs t join {0} e on e.Egyedijel = t.Egyedijel cross join t_cegadatok c
where exists (select 1 from t_munkaltatok m where m.Egyedijel = t.Egyedijel)
order by t.CsaladiNev, t.Utonev
