select * from t_080103 where JavSorsz = {0} and Honap = {1}
