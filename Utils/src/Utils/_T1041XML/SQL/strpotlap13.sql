select c.Cegneve as p13_adozo_neve, c.Adoszam as p13_adoszam, c.Adoazonosito as p13_adoazonosito,
  t.AdoazonositoJel as adoazonosito_jel, t.Tajszam as taj_szam, t.CsaladiNev as csaladi_nev, t.Utonev as csaladi_utonev1,
  t.Belepes as jogviszony_kezdet, case when {0} = 1 then 'X' end as egynapos
from t_torzs t join {2} e on e.Egyedijel = t.Egyedijel cross join t_cegadatok c
where {1} = 0 or not exists (select 1 from t_munkaltatok m where m.Egyedijel = t.Egyedijel)
order by t.CsaladiNev, t.Utonev
