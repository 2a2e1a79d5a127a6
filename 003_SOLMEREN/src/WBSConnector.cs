/*
 * Calls a native library with the add-in's folder and an input string and converts the returned
 * pointer to a string. It also splits one text format on apostrophes and two Russian markers into
 * three parts joined by spaces.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Point = Autodesk.Revit.DB.Point;
using System.Reflection;
using System.IO;
using Newtonsoft.Json;
using static SOLMEREN.Const;
using SOLMEREN;

namespace SOLMEREN
{
    class WBSConnector
    {
        /// <summary>
        /// Strings reach the native side as UTF-16, and the function writes a pointer to its output
        /// through OutputP.
        /// </summary>
        [DllImport("abc_kb_connector.dll", CharSet = CharSet.Unicode)]       
               
        public static extern int ABC_GET_WBS_BIM_PARAM([MarshalAs(UnmanagedType.LPWStr)] string path,
                                                       [MarshalAs(UnmanagedType.LPWStr)] string InputParam,
                                                       int InputeType, out IntPtr OutputP);

        public static string GetMaterialTextPosition(string val)
        {
            int tmpidx = val.IndexOf("'");
            string textPosition = val.Substring(0, tmpidx);
            int obox_in_idx = val.ToLower().IndexOf("обоснование");
            int obox_next_idx = val.IndexOf("'",obox_in_idx);
            // The offsets skip the 11-letter marker plus one more character. For
            // A1'обоснование:GESN'название:Wall' the result is A1 GESN Wall. If a marker or
            // apostrophe is missing, IndexOf returns -1 and Substring throws.
            string obosnovat = val.Substring(obox_in_idx+12,obox_next_idx - obox_in_idx-12);
            int name_in_idx = val.ToLower().IndexOf("название");
            int name_next_idx = val.IndexOf("'", name_in_idx);
            string name = val.Substring(name_in_idx + 9, name_next_idx - name_in_idx - 9);
            string instr = textPosition + " "+ obosnovat + " " + name;
            return instr;
        }

        public static int ABCForm(Autodesk.Revit.DB.Document doc, string abcAllString, out string val)
        {
            IntPtr outPtr;
            // CodeBase is a file URI, and GetDirectoryName turns its prefix into file:\, which
            // Substring(6) removes to leave a plain Windows path.
            string assemblyLoc = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
            assemblyLoc += "\\";//ошибка на 72540 удалён из имени файла 6 лиший символ

            int retInt = ABC_GET_WBS_BIM_PARAM(assemblyLoc, abcAllString, 2, out outPtr);//2 это отчёт WBS
            val = Marshal.PtrToStringAuto(outPtr);

            return retInt;
        }
    }
}
