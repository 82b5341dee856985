/*
 * Lists, by reflection, the public instance properties whose values differ between two objects of
 * the same type. Each property is read from both objects and passed to the private generic
 * AreEqual, which is made for that property's type, so the type's default equality decides. Each
 * difference is returned as the property name, the current value and the original value.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Windows.Forms;

namespace Helpers.Compare
{
    public class SimpleCompare
    {
        public static List<Tuple<string, object, object>> Differences<T>(T current, T original)
        {
            var ret = new List<Tuple<string, object, object>>();
            try
            {
                MethodInfo comparator = typeof(SimpleCompare).GetMethod("AreEqual"
                    , BindingFlags.NonPublic
                    | BindingFlags.Static);
                foreach (PropertyInfo info in typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    object currentValue = info.GetValue(current);
                    object originalValue = info.GetValue(original);

                    // A null string is read as empty, so null and "" count as equal.
                    if (currentValue == null && info.PropertyType == typeof(string))
                        currentValue = String.Empty;
                    if (originalValue == null && info.PropertyType == typeof(string))
                        originalValue = String.Empty;

                    bool areEqual = (bool)comparator
                        .MakeGenericMethod(new Type[] { info.PropertyType })
                        .Invoke(null, new object[] { currentValue, originalValue });

                    if (!areEqual)
                    {
                        ret.Add(Tuple.Create(info.Name, currentValue, originalValue));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a null object, is shown in a message box, and the
                // differences found so far are returned.
                MessageBox.Show(ex.Message);
            }
            return ret;
        }

        static bool AreEqual<T>(T x, T y)
        {
            return EqualityComparer<T>.Default.Equals(x, y);
        }
    }
}
