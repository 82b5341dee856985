select Osszeg as S104C from t_080103E where t_08_01_03_kod = {0} and Sorszam = 3
