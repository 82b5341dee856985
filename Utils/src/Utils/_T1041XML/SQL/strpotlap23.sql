select c.Adoszam as p13_adoszam, c.Adoazonosito as p13_adoazonosito,
  t.AdoazonositoJel as adoazonosito_jel, t.Tajszam as taj_szam, t.CsaladiNev as csaladi_nev, t.Utonev as csaladi_utonev1,
  t.Belepes as munkavegzes_napja
from t_torzs t join {0} e on e.Egyedijel = t.Egyedijel cross join t_cegadatok c
order by t.CsaladiNev, t.Utonev
