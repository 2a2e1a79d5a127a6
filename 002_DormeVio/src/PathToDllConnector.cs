/*
 * Reads and sets the two paths kept in the [Paths] section of an INI file beside the assembly: the
 * estimating system's folder and the file of user parameter names. Getters return an empty string
 * when a key is missing. Setters ask the user with a standard dialog and write only after OK with
 * a non-empty choice.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace DormeVio
{
    /// <summary>
    /// Пути к сметной системе и к файлу пользовательских параметров, хранимые в секции [Paths]
    /// файла configABC_Project.ini рядом со сборкой.
    /// </summary>
    public class PathToDllConnector
    {
        private const string Section = "Paths";

        private static IniFile GetIni()
        {
            string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
            string path = System.IO.Path.GetDirectoryName(codeBase.Substring(8));
            return new IniFile(path + "\\configABC_Project.ini");
        }

        public string GetAbcDirectoryFromIni()
        {
            return GetIni().ReadINI(Section, "AbcDirectory") ?? string.Empty;
        }

        public string GetUserParamsFromIni()
        {
            return GetIni().ReadINI(Section, "UserParams") ?? string.Empty;
        }

        /// <summary>
        /// Имена пользовательских параметров из файла, по одному в строке, в нижнем регистре.
        /// </summary>
        public string[] GetUserParameterFromFile()
        {
            string path = GetUserParamsFromIni();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return new string[0];
            // Lines are lowercased and trimmed and blank ones dropped, so the lines "  Mark " and
            // "" give {"mark"}.
            return File.ReadAllLines(path, Encoding.UTF8).Select(l => l.ToLower().Trim()).Where(l => l.Length > 0).ToArray();
        }

        public void SetPathSolmerenInI()
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = "Путь к сметной системе";
            if (dialog.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(dialog.SelectedPath))
                GetIni().Write(Section, "AbcDirectory", dialog.SelectedPath);
        }

        public void SetPathUserParams()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Файл пользовательских параметров";
            dialog.Filter = "Текст (*.txt)|*.txt|Все файлы (*.*)|*.*";
            if (dialog.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(dialog.FileName))
                GetIni().Write(Section, "UserParams", dialog.FileName);
        }
    }
}
