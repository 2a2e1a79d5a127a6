/*
 * Each image property reads Blank, which builds a new 32 by 32 Bitmap on every access, so two
 * reads of the same property return different objects.
 */
using System.Drawing;

namespace PropSOLMEREN.Properties
{
    /// <summary>
    /// The images of the ribbon's older layout (Revit_SOLMEREN's branch that never runs): blank
    /// placeholders.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// A new Bitmap starts fully transparent in the default 32-bit ARGB format, and nothing is
        /// drawn on it.
        /// </summary>
        private static Bitmap Blank => new Bitmap(32, 32);
        internal static Bitmap invisible => Blank;
        internal static Bitmap visible => Blank;
        internal static Bitmap test4 => Blank;
        internal static Bitmap Copy2 => Blank;
        internal static Bitmap Copy => Blank;
        internal static Bitmap IdElem => Blank;
        internal static Bitmap test2 => Blank;
        internal static Bitmap grey_new_seo2_31_32 => Blank;
        internal static Bitmap LOD_32 => Blank;
        internal static Bitmap seeData => Blank;
        internal static Bitmap Duplicate => Blank;
        internal static Bitmap ID_Element => Blank;
        internal static Bitmap ID_Type => Blank;
        internal static Bitmap ID_Shape => Blank;
        internal static Bitmap ID_Host => Blank;
        internal static Bitmap setting => Blank;
        internal static Bitmap HELP => Blank;
        internal static Bitmap LinkSOLMEREN => Blank;
        internal static Bitmap YouTube => Blank;
    }
}
