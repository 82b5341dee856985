select t.Torzsszam as [Törzsszám], t.CsaladiNev + ' ' + t.Utonev as [Név], t.AdoazonositoJel as [Adóazonosító jel],
  s.Brutto as [Bruttó], s.Netto as [Nettó]
from ##SegedFizetesijegyzekEgyezteto s join t_torzs t on t.Egyedijel = s.Egyedijel
where t.Belepes <= '{0}'
order by t.CsaladiNev, t.Utonev
