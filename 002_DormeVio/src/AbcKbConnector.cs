/*
 * Wraps two functions exported by abc_library_connector.dll through P/Invoke and turns their
 * results into managed strings. ABCForm gets the ABC directory from the ini through
 * PathToDllConnector and points the library at its Abc_win\Exec subfolder. It returns the
 * library's status code and the estimate name and structure strings. DuplicateFilterForm turns
 * three numeric flag strings into booleans and returns the four strings the library hands back.
 * All strings are passed as UTF-16 (LPWStr), and the returned pointers are read with
 * Marshal.PtrToStringAuto.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DormeVio
{
    /// <summary>
    /// Класс для работы с dll библиотеками abc_library_connector
    /// </summary>
    public class AbcKbConnector
    {

        [DllImport("abc_library_connector.dll", CharSet = CharSet.Unicode)]
        public static extern int ABC_GET_BIM_PARAM_N([MarshalAs(UnmanagedType.LPWStr)] string path, [MarshalAs(UnmanagedType.LPWStr)] string InputParam, [MarshalAs(UnmanagedType.LPWStr)] string smetSection, int InputeType,   [MarshalAs(UnmanagedType.LPWStr)] string listArm, [MarshalAs(UnmanagedType.SysUInt)] out IntPtr OutputP, [MarshalAs(UnmanagedType.SysUInt)] out IntPtr outSmetStr, out bool s);

        [DllImport("abc_library_connector.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr DUPLICATEABCPROPERTIESARCHICAD_N([MarshalAs(UnmanagedType.LPWStr)]string inputParameters, [MarshalAs(UnmanagedType.SysUInt)] out IntPtr rWithStr, bool withStr, [MarshalAs(UnmanagedType.SysUInt)] out IntPtr rWithHide, bool withHide, [MarshalAs(UnmanagedType.SysUInt)] out IntPtr rWithSelected, bool withSelected);
        /// <summary>
        /// Вызов метода ABC_GET_BIM_PARAM_N для разбора строки и получения сметного наименования
        /// </summary>
        /// <param name="abcAllString">Строка формата АВС</param>
        /// <param name="structure">Структура</param>
        /// <param name="val">Сметное наиенование</param>
        /// <param name="smetStr">Сметная структура</param>
        /// <returns>0 в случае успешного завершения команды  метода</returns>
        public static int ABCForm(string abcAllString, string structure, out string val, out string smetStr)
        {
            IntPtr ptmm;
            IntPtr ptm1;
            string listArm = string.Empty;
            string execDirectory = string.Empty;
            bool s = false;
            val = string.Empty;
            smetStr = string.Empty;
            // Stays -1 when the ini gives no directory, so that early return signals failure and
            // leaves val and smetStr empty.
            int error = -1;
            PathToDllConnector pdc = new PathToDllConnector();
            string path = pdc.GetAbcDirectoryFromIni();
            if (string.IsNullOrEmpty(path))
                return error;

            // The configured directory is trimmed before the fixed subfolder is appended, so a
            // value with stray spaces around it still gives a usable folder.
            execDirectory = path.Trim() + "\\Abc_win\\Exec";
            // The empty listArm and the constant 2 go through unchanged, and the status code is
            // returned as is. Both out strings are read whatever that code is.
            error = ABC_GET_BIM_PARAM_N(execDirectory, abcAllString, structure, 2, listArm, out ptmm, out ptm1, out s);

            val = Marshal.PtrToStringAuto(ptmm);
            smetStr = Marshal.PtrToStringAuto(ptm1);
            return error;
        }
        /// <summary>
        /// Дублированние свойства АВС методом NET 
        /// </summary>
        public static string DuplicateFilterForm(string abcAllString, string inStruct, string inHide, string inSel, out string wStruct, out string wHide, out string wSel)
        {
            string result = string.Empty;
            IntPtr ptmm;
            IntPtr ptmhide;
            IntPtr ptmsel;
            bool st = Convert.ToBoolean(Convert.ToDouble(inStruct));
            bool hid = Convert.ToBoolean(Convert.ToDouble(inHide));
            bool sel = Convert.ToBoolean(Convert.ToDouble(inSel));
            IntPtr p = DUPLICATEABCPROPERTIESARCHICAD_N(abcAllString, out ptmm, st, out ptmhide, hid, out ptmsel, sel);
            // The returned pointer and the three out pointers are each read into a string after
            // the single native call.
            result = Marshal.PtrToStringAuto(p);
            wStruct = Marshal.PtrToStringAuto(ptmm);
            wHide = Marshal.PtrToStringAuto(ptmhide);
            wSel = Marshal.PtrToStringAuto(ptmsel);
            return result;
        }
    }
}
