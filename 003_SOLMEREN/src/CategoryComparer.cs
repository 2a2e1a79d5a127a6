using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Categories are the same when their ids are.
    /// </summary>
    public class CategoryComparer : IEqualityComparer<Category>
    {
        public bool Equals(Category x, Category y)
        {
            if (x == null || y == null) return x == y;
            return x.Id == y.Id;
        }

        public int GetHashCode(Category obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
