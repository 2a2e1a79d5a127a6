/*
 * Answers two yes/no questions about a Revit category by matching the integer value of its
 * BuiltInCategory against fixed case tables. Each check has a BuiltInCategory overload holding the
 * table and a Category overload that converts through SetABCMain.GetBuiltInCategory and then
 * delegates, so both overloads give the same answer for the same built-in value. Any value absent
 * from a table yields false. Every value that returns true in the fabric table also returns true
 * in the ABC table, so the fabric set is a subset of the ABC set.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


using Microsoft.Win32;

namespace SOLMEREN
{
    /// <summary>
    /// Stateless holder of static lookups; callers use it without creating an instance.
    /// </summary>
    class CategoriesABC
    {
        /// <summary>
        /// Switches on the raw integer because the cases are written as numbers; case order does
        /// not matter and the compiler rejects a duplicate label, so a new category is added as one
        /// more case anywhere in the list.
        /// </summary>
        public static bool IsCategoryABC(BuiltInCategory bCat)
        {
            switch ((int)bCat)
            {
                // Example: a BuiltInCategory whose integer value is -2000011 matches this first
                // case and returns true at once; no later case is checked.
                case -2000011:
                    return true;
                case -2000014:
                    return true;
                case -2000023:
                    return true;
                case -2000032:
                    return true;
                case -2000035:
                    return true;
                case -2000038:
                    return true;
                case -2000080:
                    return true;
                case -2000095:
                    return true;
                case -2000100:
                    return true;
                case -2000120:
                    return true;
                case -2000126:
                    return true;
                case -2000151:
                    return true;
                case -2000152:
                    return true;
                case -2000160:
                    return true;
                case -2000170:
                    return true;
                case -2000171:
                    return true;
                case -2000180:
                    return true;
                case -2000181:
                    return true;
                case -2000240:
                    return true;
                // Returning false here gives the same result as leaving the value out, because the
                // code after the switch also returns false; only switching one of these to true
                // changes the answer.
                case -2000261:
                    return false;
                case -2000262:
                    return false;
                case -2000263:
                    return true;
                case -2000264:
                    return false;
                case -2000265:
                    return false;
                case -2000266:
                    return false;
                case -2000267:
                    return true;
                case -2000269:
                    return true;
                case -2000280:
                    return true;
                case -2000281:
                    return true;
                case -2000340:
                    return true;
                case -2000380:
                    return true;
                case -2000512:
                    return true;
                case -2000513:
                    return true;
                case -2000520:
                    return true;
                case -2000640:
                    return true;
                case -2000650:
                    return true;
                case -2000800:
                    return true;
                case -2000810:
                    return true;
                case -2000898:
                    return true;
                case -2000899:
                    return true;
                case -2000919:
                    return true;
                case -2000949:
                    return true;
                case -2000951:
                    return true;
                case -2000952:
                    return true;
                case -2000953:
                    return true;
                case -2000954:
                    return true;
                case -2000955:
                    return true;
                case -2000980:
                    return true;
                case -2000987:
                    return true;
                case -2000997:
                    return true;
                case -2000998:
                    return true;
                case -2000999:
                    return true;
                // Cases need not be sorted: this value sits among the -2000xxx group out of
                // numeric order with no effect on the result.
                case -2000000:
                    return true;
                case -2001000:
                    return true;
                case -2001001:
                    return true;
                case -2001040:
                    return true;
                case -2001060:
                    return true;
                case -2001120:
                    return true;
                case -2001140:
                    return true;
                case -2001160:
                    return true;
                case -2001180:
                    return true;

                case -2001260:
                    return true;
                case -2001263:
                    return true;
                // Likewise -2009042 here and -2001393 near the end are out of numeric order;
                // lookup is by exact value.
                case -2009042:
                    return true;
                case -2001300:
                    return true;
                case -2001320:
                    return true;
                case -2001321:
                    return true;
                case -2001322:
                    return true;
                case -2001323:
                    return true;
                case -2001324:
                    return true;
                case -2001325:
                    return true;
                case -2001326:
                    return true;
                case -2001327:
                    return true;
                case -2001328:
                    return true;
                case -2001329:
                    return true;
                case -2001330:
                    return true;
                case -2001336:
                    return true;
                case -2001340:
                    return true;

                case -2001350:
                    return true;
                case -2001354:
                    return true;
                case -2001360:
                    return true;
                case -2001364:
                    return true;
                // The table spans several numeric ranges (-2000xxx, -2001xxx, -2003500, -2008xxx,
                // -2009xxx); the switch treats them alike since each label is an exact match.
                case -2003500:
                    return true;
                case -2008000:
                    return true;
                case -2008010:
                    return true;
                case -2008013:
                    return true;
                case -2008016:
                    return true;
                case -2008020:
                    return true;
                case -2008039:
                    return true;
                case -2008044:
                    return true;
                case -2008050:
                    return true;
                case -2008051:
                    return true;
                case -2008055:
                    return true;
                case -2008075:
                    return true;
                case -2008076:
                    return true;
                case -2008077:
                    return true;
                case -2008078:
                    return true;
                case -2008079:
                    return true;
                case -2008080:
                    return true;
                case -2008081:
                    return true;
                case -2008082:
                    return true; 
                case -2008083:
                    return true; 
                case -2008084:
                    return true;
                case -2008085:
                    return true;
                case -2008086:
                    return true;
                case -2008087:
                    return true;
                case -2008099:
                    return true;
                case -2008122:
                    return true;
                case -2008126:
                    return true;
                case -2008128:
                    return true;
                case -2008130:
                    return true;
                case -2008132:
                    return true; 
                case -2008149:
                    return true;
                case -2008170:
                    return true;
                case -2008171:
                    return true;
                case -2009000:
                    return true;
                case -2009030:
                    return true;
                case -2009016:
                    return true;
                case -2001393:
                    return true;
                case -2009038:
                    return true;
            }
            // Reached for every value without a case, such as any category absent from the table.
            return false;
        }
        /// <summary>
        /// Maps the category to its built-in value through SetABCMain and then applies the
        /// integer check.
        /// </summary>
        public static bool IsCategoryABC( Category Cat)
        {
            // The conversion result is passed on unchecked, so whatever value GetBuiltInCategory
            // returns is simply looked up in the table.
            BuiltInCategory bCat = SetABCMain.GetBuiltInCategory(Cat); 
            // Any change to the integer table above also changes this overload's answer for every
            // caller passing a Category.
            return IsCategoryABC(bCat);
        }
        /// <summary>
        /// A smaller table over the same kind of values. Several values that IsCategoryABC accepts,
        /// such as -2001321, -2001325 and -2001328, are listed here as false, so they pass the ABC
        /// check but fail this one; -2001324, -2001327 and -2001330 pass both.
        /// </summary>
        public static bool IsCategoryContainFabric(BuiltInCategory bCat)
        {
            switch ((int)bCat)
            {
                case -2000100: return true;
                case -2000011: return true;
                case -2000032: return true;
                case -2001263: return true;
                case -2001300: return true;
                case -2001320: return true;
                case -2001321: return false;
                case -2001322: return false;
                case -2001323: return false;
                case -2001324: return true;
                case -2001325: return false;
                case -2001326: return false;
                case -2001327: return true;
                case -2001328: return false;
                case -2001329: return false;
                case -2001330: return true;
                case -2001340: return true;
                case -2001360: return true;
            }
            // Any value not listed, including every ABC value outside this table such as -2000014,
            // ends here with false.
            return false;
        }
        public static bool IsCategoryContainFabric(Category Cat)
        { BuiltInCategory bCat = SetABCMain.GetBuiltInCategory(Cat); 
            // Converts the Category the same way as the Category overload of IsCategoryABC before
            // looking it up.
            return IsCategoryContainFabric(bCat);
        }
    }
}
