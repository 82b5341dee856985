select m.Adoszam as adoszam, m.Nev as nev, m.Cimtipus as cimtipus, m.Jelleg as jelleg_nev
from t_munkaltatok m join {0} e on e.Egyedijel = m.Egyedijel
where m.Sorszam = {1}
