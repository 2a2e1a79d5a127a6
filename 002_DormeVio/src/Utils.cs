/*
 * Gathers the plugin's string helpers: the 22-character IFC form of a GUID, Base64 round trips in
 * UTF-8, a check of IFC type names against the set of estimated types, and a check for decimal
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SOLMEREN;

namespace DormeVio
{
    /// <summary>
    /// Общие преобразования строк плагина. GetUnit, Has_Only_Digital, SaveTextToJson и
    /// ReplaceCoeffInEstimatePropertyDouble передают работу правилам SOLMEREN.Class1.
    /// </summary>
    public static class Utils
    {
        private const string IfcChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        /// <summary>
        /// Сжатый 22-символьный IFC GUID: первый байт GUID даёт 2 знака, каждые следующие 3 байта
        /// дают 4 знака алфавита IFC.
        /// </summary>
        public static string compressGUID_wstr(string guid)
        {
            // The "N" format gives 32 hex digits with no dashes; new Guid throws FormatException
            // for text it cannot parse.
            string hex = new Guid(guid).ToString("N");
            var result = new StringBuilder();
            // The first pass reads 2 hex digits (8 bits) into 2 base-64 signs. Five more passes
            // start at 2, 8, 14, 20 and 26, each reading 6 hex digits (24 bits) into 4 signs, for
            // 2 + 20 = 22 signs.
            for (int start = 0, len = 2, digits = 2; start < 32; start += len, len = 6, digits = 4)
            {
                ulong value = Convert.ToUInt64(hex.Substring(start, len), 16);
                var chunk = new char[digits];
                // Signs are filled from the right, least significant first. For the hex pair "ff",
                // 255 % 64 = 63 gives '$' and 255 / 64 = 3 gives '3', so the chunk is "3$".
                for (int i = digits - 1; i >= 0; i--, value /= 64)
                    chunk[i] = IfcChars[(int)(value % 64)];
                result.Append(chunk);
            }
            return result.ToString();
        }

        public static string ToBase64(this string s)
        {
            // Null is treated as empty and gives "", while "abc" gives "YWJj".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s ?? string.Empty));
        }

        public static string FromBase64(this string s)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(s ?? string.Empty));
        }

        public static void SaveTextToJson(string path, string text)
        {
            Class1.SaveTextToFilePath(path, text);
        }

        public static string GetUnit(string name)
        {
            return Class1.GetUnit(name);
        }

        /// <summary>
        /// Типы IFC, для которых назначаются сметные свойства: те, что разбирает AbcObject.
        /// </summary>
        private static readonly HashSet<string> CategoriesAbc = new HashSet<string> { "ifcairterminal", "ifcbeam",
            "ifcbuildingelementproxy", "ifccolumn", "ifccovering", "ifcdamper", "ifcdoor", "ifcductfitting",
            "ifcductsegment", "ifcductsilencer", "ifcelementassembly", "ifcfan", "ifcfilter", "ifcflowterminal",
            "ifcfooting", "ifcfurnishingelement", "ifcfurniture", "ifcfurnituretype", "ifclightfixture", "ifcmember",
            "ifcopeningelement", "ifcpipefitting", "ifcpipesegment", "ifcrailing", "ifcramp", "ifcreinforcingbar",
            "ifcroof", "ifcsanitaryterminal", "ifcslab", "ifcstairflight", "ifcsystemfurnitureelement", "ifcvalve",
            "ifcwall", "ifcwindow" };

        /// <summary>
        /// The set uses the default case-sensitive comparer, so the type must already be lower
        /// case: "ifcwall" matches, "IfcWall" does not.
        /// </summary>
        public static bool isCategoryAbc(string ifcTypeLower)
        {
            return CategoriesAbc.Contains(ifcTypeLower);
        }

        public static bool Has_Only_Digital(string s)
        {
            return Class1.Has_Only_Digital(s);
        }

        /// <summary>
        /// Число с точкой или запятой: цифры и не более одного разделителя, знак минус впереди.
        /// </summary>
        public static bool HasOnlyDigital_Point(string s)
        {
            // Surrounding spaces and leading minus signs are stripped first. So "-12.5" and " 3,0
            // " pass, while "1,2.3" and "-" fail.
            string digits = s.Trim().TrimStart('-');
            return digits.Length > 0 && digits.All(c => char.IsDigit(c) || c == '.' || c == ',')
                && digits.Count(c => c == '.' || c == ',') <= 1;
        }

        public static void ReplaceCoeffInEstimatePropertyDouble(string[] lines, string coeff, out string value)
        {
            Class1.ReplaceCoeffInEstimatePropertyDouble(lines, coeff, out value);
        }
    }
}
