select case when rend = 0 then row_number() over (order by rend, {2}) end as Sorszam, Nev, Torzsszam, Egyedijel,
  PenztarKod, Telephely, SzervezetKod, Szervezet,
  SzabSzamitott, SzabNap, SzabOra, SzabKiadottNap, SzabKiadottOra, SzabKiadhatoNap, SzabKiadhatoOra,
  TanSzamitott, TanNap, TanOra, TanKiadottNap, TanKiadottOra, TanKiadhatoNap, TanKiadhatoOra,
  ApaiSzamitott, ApaiNap, ApaiOra, ApaiKiadottNap, ApaiKiadottOra, ApaiKiadhatoNap, ApaiKiadhatoOra,
  SzuloiSzamitott, SzuloiNap, SzuloiOra, SzuloiKiadottNap, SzuloiKiadottOra, SzuloiKiadhatoNap, SzuloiKiadhatoOra,
  BetegSzamitott, BetegNap, BetegOra, BetegKiadottNap, BetegKiadottOra, BetegKiadhatoNap, BetegKiadhatoOra,
  rend
from (
  select case when grouping(t.Egyedijel) = 0 then max(t.CsaladiNev + ' ' + t.Utonev) when grouping(t.PenztarKod) = 0 or grouping(t.SzervezetKod) = 0 then 'Összesen' else 'Mindösszesen' end as Nev,
    case when grouping(t.Egyedijel) = 0 then max(t.Torzsszam) else '' end as Torzsszam, t.Egyedijel,
    t.PenztarKod, case when grouping(t.PenztarKod) = 0 then max(p.Nev) else '' end as Telephely,
    t.SzervezetKod, case when grouping(t.SzervezetKod) = 0 then max(s.Nev) else '' end as Szervezet,
    sum(case when sz.Tipus = 1 then sz.Szamitott else 0 end) as SzabSzamitott,
    sum(case when sz.Tipus = 1 then sz.Nap else 0 end) as SzabNap,
    sum(case when sz.Tipus = 1 then sz.Ora else 0 end) as SzabOra,
    sum(case when sz.Tipus = 1 then sz.KiadottNap else 0 end) as SzabKiadottNap,
    sum(case when sz.Tipus = 1 then sz.KiadottOra else 0 end) as SzabKiadottOra,
    sum(case when sz.Tipus = 1 then sz.Nap - sz.KiadottNap else 0 end) as SzabKiadhatoNap,
    sum(case when sz.Tipus = 1 then sz.Ora - sz.KiadottOra else 0 end) as SzabKiadhatoOra,
    sum(case when sz.Tipus = 2 then sz.Szamitott else 0 end) as TanSzamitott,
    sum(case when sz.Tipus = 2 then sz.Nap else 0 end) as TanNap,
    sum(case when sz.Tipus = 2 then sz.Ora else 0 end) as TanOra,
    sum(case when sz.Tipus = 2 then sz.KiadottNap else 0 end) as TanKiadottNap,
    sum(case when sz.Tipus = 2 then sz.KiadottOra else 0 end) as TanKiadottOra,
    sum(case when sz.Tipus = 2 then sz.Nap - sz.KiadottNap else 0 end) as TanKiadhatoNap,
    sum(case when sz.Tipus = 2 then sz.Ora - sz.KiadottOra else 0 end) as TanKiadhatoOra,
    sum(case when sz.Tipus = 3 then sz.Szamitott else 0 end) as ApaiSzamitott,
    sum(case when sz.Tipus = 3 then sz.Nap else 0 end) as ApaiNap,
    sum(case when sz.Tipus = 3 then sz.Ora else 0 end) as ApaiOra,
    sum(case when sz.Tipus = 3 then sz.KiadottNap else 0 end) as ApaiKiadottNap,
    sum(case when sz.Tipus = 3 then sz.KiadottOra else 0 end) as ApaiKiadottOra,
    sum(case when sz.Tipus = 3 then sz.Nap - sz.KiadottNap else 0 end) as ApaiKiadhatoNap,
    sum(case when sz.Tipus = 3 then sz.Ora - sz.KiadottOra else 0 end) as ApaiKiadhatoOra,
    sum(case when sz.Tipus = 4 then sz.Szamitott else 0 end) as SzuloiSzamitott,
    sum(case when sz.Tipus = 4 then sz.Nap else 0 end) as SzuloiNap,
    sum(case when sz.Tipus = 4 then sz.Ora else 0 end) as SzuloiOra,
    sum(case when sz.Tipus = 4 then sz.KiadottNap else 0 end) as SzuloiKiadottNap,
    sum(case when sz.Tipus = 4 then sz.KiadottOra else 0 end) as SzuloiKiadottOra,
    sum(case when sz.Tipus = 4 then sz.Nap - sz.KiadottNap else 0 end) as SzuloiKiadhatoNap,
    sum(case when sz.Tipus = 4 then sz.Ora - sz.KiadottOra else 0 end) as SzuloiKiadhatoOra,
    sum(case when sz.Tipus = 5 then sz.Szamitott else 0 end) as BetegSzamitott,
    sum(case when sz.Tipus = 5 then sz.Nap else 0 end) as BetegNap,
    sum(case when sz.Tipus = 5 then sz.Ora else 0 end) as BetegOra,
    sum(case when sz.Tipus = 5 then sz.KiadottNap else 0 end) as BetegKiadottNap,
    sum(case when sz.Tipus = 5 then sz.KiadottOra else 0 end) as BetegKiadottOra,
    sum(case when sz.Tipus = 5 then sz.Nap - sz.KiadottNap else 0 end) as BetegKiadhatoNap,
    sum(case when sz.Tipus = 5 then sz.Ora - sz.KiadottOra else 0 end) as BetegKiadhatoOra,
    case when grouping(t.Egyedijel) = 0 then 0 else 999999999 end as rend
  from t_torzs t
  join {0} e on e.Egyedijel = t.Egyedijel
  left join s_penztarak p on p.PenztarKod = t.PenztarKod
  left join s_szervezet s on s.SzervezetKod = t.SzervezetKod
  left join t_szabadsag sz on sz.Egyedijel = t.Egyedijel
  where 1 = 1 {1}
  group by grouping sets ((t.PenztarKod, t.SzervezetKod, t.Egyedijel), (t.PenztarKod), (t.SzervezetKod), ())
  having grouping(t.Egyedijel) = 0 or (grouping(t.SzervezetKod) = 1 and grouping(t.PenztarKod) = 0 and {3} = 1)
    or (grouping(t.PenztarKod) = 1 and grouping(t.SzervezetKod) = 0 and {4} = 1)
    or (grouping(t.PenztarKod) = 1 and grouping(t.SzervezetKod) = 1 and {5} = 1 and count(*) > 0)
) x
order by rend, case when Nev = 'Mindösszesen' then 1 else 0 end, {2}, Telephely, Szervezet
