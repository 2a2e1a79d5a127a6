/*
 * Shows a small dialog with one text box, prefilled by the caller, and a Find button. Pressing the
 * button or Enter copies the text into IfcGuid and closes the dialog with DialogResult.OK.
 */
using System.Windows.Forms;

namespace DormeVio
{
    /// <summary>
    /// Окно поиска по IFC GUID: значения через ';', заполнено выделенными элементами.
    /// </summary>
    public class FindIfcGuid : Form
    {
        private readonly TextBox textGuid = new TextBox();

        /// <summary>
        /// Stays empty when the dialog is closed without Find.
        /// </summary>
        public string IfcGuid { get; set; } = string.Empty;

        public FindIfcGuid(string prefill)
        {
            Text = "Поиск по IFCGuid";
            Width = 420;
            Height = 120;
            textGuid.Text = prefill;
            textGuid.Dock = DockStyle.Top;
            var find = new Button { Text = "Найти", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            find.Click += (s, e) => IfcGuid = textGuid.Text;
            AcceptButton = find;
            Controls.Add(textGuid);
            Controls.Add(find);
        }
    }
}
