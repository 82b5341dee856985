select a.*, '' as bevtol, '' as bevig, {2} as mlapok_szama, {3} as nyugdijas_mlapok_szama from t_08A a where a.Honap = {0} and a.JavSorsz = {1}
