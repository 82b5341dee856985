select row_number() over (order by t.CsaladiNev, t.Utonev, e.Kezdete) as [Sorszám], t.Torzsszam as [Törzsszám],
  t.CsaladiNev + ' ' + t.Utonev as [Név], t.Tajszam as [TAJ szám], t.SzuletesiDatum as [Születési dátum],
  'Csecsemőgondozási díj' as [Ellátás jogcíme],
  e.Kezdete as [Kezdete], e.Vege as [Vége], datediff(day, e.Kezdete, e.Vege) + 1 as [Napok száma],
  e.NapiOsszeg as [Napi összeg], e.Osszeg as [Kifizetett összeg]
from t_ellatas e join t_torzs t on t.Egyedijel = e.Egyedijel
where e.Jogcim = 'CSED' and datediff(year, e.Kezdete, dbo.ufn_GetActMonthEnd()) = 0
order by 1
