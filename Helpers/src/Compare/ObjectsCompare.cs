using ObjectsComparer;
using System.Collections.Generic;

namespace Helpers.Compare
{
    /// <summary>
    /// Deep equality of two objects of the same type, done by ObjectsComparer.
    /// </summary>
    public class ObjectsCompare
    {
        // Compare two objects of the same type
        public static bool IsEqual<T>(T object1, T object2)
        {
            // Create the comparer
            var comparer = new ObjectsComparer.Comparer<T>();
            // Perform the comparison
            return comparer.Compare(object1, object2);
        }
    }
}
