select m.*, '' as bevtol, '' as bevig from t_08M m where m.Honap = {0} and m.JavSorsz = {1} and m.Egyedijel in (select Egyedijel from {2}) {3}
