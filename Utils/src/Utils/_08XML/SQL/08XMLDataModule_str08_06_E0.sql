select Osszeg as S351C from t_0806E where t0806kod = {0} and Sorszam = 1
