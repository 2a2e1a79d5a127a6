using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PilotHost
{
    /// <summary>
    /// Answers the plug-in's dialogs as a user would, from a queue of answers: a message box gets
    /// the button named (Yes, No, OK, Cancel; OK or Yes when none is queued), a file or folder
    /// dialog the path, any other form a click on the button of that text, or else the text for its
    /// first text box, then its accept button.
    /// Each dialog is printed.
    /// </summary>
    public class Dialogs
    {
        public readonly Queue<string> Answers = new Queue<string>();
        public readonly List<string> Shown = new List<string>();
        private readonly HashSet<Form> handled = new HashSet<Form>();
        private readonly Timer timer = new Timer { Interval = 50 };
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        public Dialogs()
        {
            timer.Tick += (s, e) => Answer();
            timer.Start();
        }

        private static object Field(object o, string name) =>
            o.GetType().GetField(name, Private)?.GetValue(o) ?? o.GetType().BaseType.GetField(name, Private)?.GetValue(o);

        private string Next() => Answers.Count > 0 ? Answers.Dequeue() : null;

        private void Answer()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && !handled.Contains(f)).ToList())
            {
                handled.Add(form);
                var owner = Field(form, "owner");
                if (form.GetType().Name == "MessageBoxForm")
                {
                    string answer = Next();
                    Print("message «" + form.Text + "»: " + Field(form, "msgbox_text") + " -> " + (answer ?? "default"));
                    var buttons = ((Button[])Field(form, "buttons")).Where(b => b != null).ToList();
                    // Mono's message box buttons carry no matching DialogResult: they are told by their text.
                    var button = buttons.FirstOrDefault(b => b.Text.Replace("&", "") == answer)
                        ?? buttons.FirstOrDefault(b => b.Text.Replace("&", "") == "OK" || b.Text.Replace("&", "") == "Yes") ?? buttons[0];
                    button.PerformClick();
                }
                else if (owner is FileDialog file)
                {
                    string answer = Next();
                    Print("file dialog «" + file.Title + "» -> " + (answer ?? "Cancel"));
                    if (answer == null) { form.DialogResult = DialogResult.Cancel; continue; }
                    ((ComboBox)Field(file, "fileNameComboBox")).Text = answer;
                    ((Button)Field(file, "openSaveButton")).PerformClick();
                }
                else if (owner is FolderBrowserDialog folder)
                {
                    string answer = Next();
                    Print("folder dialog «" + folder.Description + "» -> " + (answer ?? "Cancel"));
                    if (answer != null) folder.SelectedPath = answer;
                    form.DialogResult = answer == null ? DialogResult.Cancel : DialogResult.OK;
                }
                else if (form.Modal)
                {
                    string answer = Next();
                    var box = form.Controls.OfType<TextBox>().FirstOrDefault();
                    var named = Controls(form).OfType<Button>().FirstOrDefault(b => answer != null && b.Text == answer);
                    Print("form «" + form.Text + "» " + (box?.Text ?? "") + " -> " + (answer ?? "accept"));
                    if (named != null) { named.PerformClick(); continue; }
                    if (box != null && answer != null) box.Text = answer;
                    (form.AcceptButton as Button)?.PerformClick();
                }
            }
        }

        private static IEnumerable<Control> Controls(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));

        private void Print(string text)
        {
            Shown.Add(text);
            Console.WriteLine("  [dialog] " + text);
        }
    }
}
