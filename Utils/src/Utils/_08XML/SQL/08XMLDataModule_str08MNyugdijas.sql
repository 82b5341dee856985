select m.M08_Azon from t_08M m where m.JavSorsz = {0} and m.Honap = {1} and m.Nyugdijas = 1 and m.Egyedijel in (select Egyedijel from {2})
