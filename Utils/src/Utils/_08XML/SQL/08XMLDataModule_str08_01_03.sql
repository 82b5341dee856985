select t_08_01_03_kod, lapszam_0103, S101C from t_080103 where JavSorsz = {0} and Honap = {1}
