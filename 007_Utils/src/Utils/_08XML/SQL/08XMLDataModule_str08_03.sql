select * from t_0803 where JavSorsz = {0} and Honap = {1}
