select oszlA, oszlB from (
  select 1 as sor, 'ADATSZOLGÁLTATÁS' as oszlA, '' as oszlB
  union all select 2, 'Foglalkoztató neve:', Cegneve from t_cegadatok
  union all select 3, 'Foglalkoztató székhelye:', CIrsz + ' ' + CHely + ', ' + CUtca + ' ' + CKozterJelleg + ' ' + CHazszam from t_cegadatok
  union all select 4, 'Foglalkoztató adószáma:', Adoszam from t_cegadatok
  union all select 5, 'Tárgyév:', cast(dbo.ufn_GetActYear() as varchar(4))
  union all select 6, 'Kapcsolattartó neve:', KapcsolattartoNeve from t_cegadatok
  union all select 7, 'Kapcsolattartó telefonszáma:', KapcsolattartoTel from t_cegadatok
  union all select 8, 'Készült:', convert(varchar(10), getdate(), 102)
  union all select 9, '', ''
) x
order by sor
