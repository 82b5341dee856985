select Osszeg as S353C from t_0806E where t0806kod = {0} and Sorszam = 3
