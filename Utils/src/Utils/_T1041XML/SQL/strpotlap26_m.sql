select m.Adoszam as adoszam, m.Nev as nev, m.Cimtipus as cimtipus, m.Jelleg as jelleg_nev
from t_torzs t join {0} e on e.Egyedijel = t.Egyedijel
left join t_munkaltatok m on m.Egyedijel = t.Egyedijel and m.Sorszam = {1}
where exists (select 1 from t_munkaltatok mx where mx.Egyedijel = t.Egyedijel)
order by t.CsaladiNev, t.Utonev
