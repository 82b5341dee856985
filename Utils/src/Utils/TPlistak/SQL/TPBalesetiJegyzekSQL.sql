select row_number() over (order by e.kezdete, t.CsaladiNev, t.Utonev) as Sorszam, t.CsaladiNev + ' ' + t.Utonev as Nev,
  t.Tajszam as [TAJ szám], t.Foglalkozas, e.kezdete as [kezdete], e.Vege, datediff(day, e.kezdete, e.Vege) + 1 as Idotartam,
  e.BalesetJelleg, e.Leiras, e.kezdete as sor, t.Egyedijel as aaa
from t_ellatas e join t_torzs t on t.Egyedijel = e.Egyedijel
where e.Jogcim = 'BTP' and datediff(year, e.kezdete, dbo.ufn_GetActMonthEnd()) = 0
order by sor, Nev
