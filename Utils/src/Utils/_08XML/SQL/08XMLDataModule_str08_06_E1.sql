select Osszeg as S352C from t_0806E where t0806kod = {0} and Sorszam = 2
