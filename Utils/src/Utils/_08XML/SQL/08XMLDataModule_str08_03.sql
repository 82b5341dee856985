select ismetelt_onellenorzes, S401C from t_0803 where JavSorsz = {0} and Honap = {1}
