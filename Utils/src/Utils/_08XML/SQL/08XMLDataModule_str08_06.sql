select l.* from t_0806 l join t_08M m on m.M08_Azon = l.M08Azon where m.Honap = {0} and m.JavSorsz = {1}
