select row_number() over (order by t.CsaladiNev, t.Utonev, e.Kezdete) as [Sorszám], t.Torzsszam as [Törzsszám],
  t.CsaladiNev + ' ' + t.Utonev as [Név], t.Tajszam as [TAJ szám], t.SzuletesiDatum as [Születési dátum], t.Foglalkozas as [Foglalkozás],
  t.Belepes as [Jogviszony kezdete], t.Kilepes as [Jogviszony vége],
  case when e.Jogcim = 'BTP' then 'Baleseti táppénz' else 'Táppénz' end as [Ellátás jogcíme],
  e.Kezdete as [Keresőképtelenség kezdete], e.Vege as [Keresőképtelenség vége], datediff(day, e.Kezdete, e.Vege) + 1 as [Napok száma],
  e.NapiAlap as [Napi alap], e.NapiOsszeg as [Napi összeg], e.Osszeg as [Kifizetett összeg], e.BalesetJelleg as [Baleset jellege],
  e.Leiras as [Megjegyzés]
from t_ellatas e join t_torzs t on t.Egyedijel = e.Egyedijel
where e.Jogcim in ('TP', 'BTP') and datediff(year, e.Kezdete, dbo.ufn_GetActMonthEnd()) = 0
order by 1
