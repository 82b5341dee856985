select * from t_080303 where JavSorsz = {0} and Honap = {1}
