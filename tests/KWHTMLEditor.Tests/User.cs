/*
 * Runs the program inside the test and plays the user. Start resets the shared Document and
 * Messages, schedules the script on the main window, captures standard output and calls
 * Program.Main. Main's message loop then runs every scripted step on this thread. Answer polls the
 * open forms with a WinForms timer and acts once on the first matching visible form, so a dialog
 * must be answered before the step that opens it. Tests run one at a time because all this state
 * is shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KW_HtmlEditor.Tests
{
    // Starts the program as Program.Main does and acts in its window as a user does, from the message loop;
    // a modal dialog is answered from a timer that waits for it.
    internal static class User
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "kwhtmleditor-tests");

        /// <summary>
        /// Texts of the answered message boxes, in order; each Start clears the list, and tests
        /// read it after Start returns.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();

        /// <summary>
        /// The first exception from an action or the watchdog; later ones are dropped.
        /// </summary>
        private static Exception failure;

        static User()
        {
            // Under Mono, LocalApplicationData follows XDG_DATA_HOME, so the settings file the
            // program uses ends up under Folder.
            Directory.CreateDirectory(Path.Combine(User.Folder, "data"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(User.Folder, "data"));
        }

        // The user's settings file, as the program names it under Mono.
        public static string SettingsFile
        {
            get
            {
                // On Unix the backslash is an ordinary character, so this names a file in Folder
                // called data\KW_HtmlEditor.ini.
                return string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "\\KW_HtmlEditor.ini");
            }
        }

        public static string NewFile(string name, string text)
        {
            string path = null;
            path = Path.Combine(User.Folder, name);
            File.WriteAllText(path, text);
            // Backdated by an hour so any later write gives a clearly newer last-write time.
            File.SetLastWriteTime(path, DateTime.Now.AddHours(-1));
            return path;
        }

        // Runs the program with args and the script in its window; returns what it gave back on standard output.
        public static string Start(string[] args, Action<HtmlPadCtr> script)
        {
            StringWriter output = null;
            TextWriter console = null;
            System.Windows.Forms.Timer watchdog = null;
            output = new StringWriter();
            console = Console.Out;
            // The Document singleton outlives each run, so its fields are emptied here.
            Document.getInstance().EmptyParameters();
            User.failure = null;
            User.Messages.Clear();
            User.Answer("", delegate(Form form)
            {
                script((HtmlPadCtr)form);
            });
            watchdog = new System.Windows.Forms.Timer();
            // After 20 seconds every open form is closed, so Main returns and the test fails with
            // a timeout instead of hanging.
            watchdog.Interval = 20000;
            watchdog.Tick += delegate(object sender, EventArgs e)
            {
                User.failure = User.failure ?? new TimeoutException("the program still runs");
                foreach (Form form in User.OpenForms())
                {
                    form.Close();
                }
            };
            watchdog.Start();
            Console.SetOut(output);
            try
            {
                Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
                watchdog.Dispose();
            }
            if (User.failure != null)
            {
                // Rethrows on the test thread and keeps the original stack trace.
                ExceptionDispatchInfo.Capture(User.failure).Throw();
            }
            return output.ToString();
        }

        // Runs the action on the dialog with this caption once it is open ("" for the main window).
        public static void Answer(string caption, Action<Form> action)
        {
            System.Windows.Forms.Timer timer = null;
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate(object sender, EventArgs e)
            {
                foreach (Form form in User.OpenForms())
                {
                    // An empty caption matches the main window; any other caption must equal the
                    // form's Text.
                    if (form.Visible && (caption.Length == 0 ? form is HtmlPadCtr : form.Text == caption))
                    {
                        // Disposed before the action runs, so the action runs only once, even when
                        // it opens a modal dialog whose nested loop keeps ticking timers.
                        timer.Dispose();
                        try
                        {
                            action(form);
                        }
                        catch (Exception exception)
                        {
                            User.failure = User.failure ?? exception;
                            // Exit closes all forms and ends the loops, so Main returns and Start
                            // rethrows the failure.
                            Application.Exit();
                        }
                        return;
                    }
                }
            };
            timer.Start();
        }

        // Answers the next message boxes, one button each, keeping their texts in Messages.
        public static void AnswerMessage(params string[] buttons)
        {
            User.Answer("KW HTML Editor", delegate(Form box)
            {
                // The text comes from the box's private msgbox_text field. On a form without that
                // field, GetField gives null and this line throws.
                User.Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                User.Press(box, buttons[0]);
                if (buttons.Length > 1)
                {
                    // The rest is scheduled only after this box is pressed, so ("OK", "Cancel")
                    // answers two successive boxes in that order.
                    User.AnswerMessage(new List<string>(buttons).GetRange(1, buttons.Length - 1).ToArray());
                }
            });
        }

        // Answers the next file dialog ("Open" or "Save As") with the file.
        public static void AnswerFile(string caption, string path)
        {
            User.Answer(caption, delegate(Form dialog)
            {
                foreach (Control control in dialog.Controls)
                {
                    // The exact type check picks the editable DropDown combo box that holds the
                    // file name.
                    if (control.GetType() == typeof(ComboBox) && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        control.Text = path;
                    }
                }
                User.Press(dialog, caption == "Open" ? "Open" : "Save");
            });
        }

        public static void Press(Form form, string button)
        {
            foreach (Control control in form.Controls)
            {
                if (control is Button && control.Text == button)
                {
                    ((Button)control).PerformClick();
                    return;
                }
            }
            throw new InvalidOperationException(string.Concat("no button ", button, " in ", form.Text));
        }

        // A menu item by its path of names, as "fileToolStripMenuItem", "openToolStripMenuItem".
        public static ToolStripMenuItem Item(HtmlPadCtr form, params string[] names)
        {
            ToolStripItemCollection items = null;
            ToolStripMenuItem item = null;
            items = form.MainMenuStrip.Items;
            foreach (string name in names)
            {
                // Items are looked up by Name; an unknown name gives null, and the next line
                // throws.
                item = (ToolStripMenuItem)items[name];
                items = item.DropDownItems;
            }
            return item;
        }

        public static void Click(HtmlPadCtr form, params string[] names)
        {
            User.Item(form, names).PerformClick();
        }

        public static TextBox Editor(HtmlPadCtr form)
        {
            return (TextBox)User.Child(form.GetDHTMLControl(), typeof(TextBox));
        }

        public static CheckBox Source(HtmlPadCtr form)
        {
            return (CheckBox)User.Child(form.GetDHTMLControl(), typeof(CheckBox));
        }

        /// <summary>
        /// Blocks the UI thread, polling every 50 ms for up to 10 seconds. On timeout it returns
        /// quietly and leaves the failure to the asserts that follow. Only conditions met outside
        /// the loop can come true meanwhile, such as another process writing a file.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Only direct children of exactly this type count; the first one is returned, or null if
        /// there is none.
        /// </summary>
        private static Control Child(Control parent, Type type)
        {
            foreach (Control control in parent.Controls)
            {
                if (control.GetType() == type)
                {
                    return control;
                }
            }
            return null;
        }

        private static List<Form> OpenForms()
        {
            // A copy, so forms can be closed while the list is being walked.
            List<Form> forms = new List<Form>();
            foreach (Form form in Application.OpenForms)
            {
                forms.Add(form);
            }
            return forms;
        }
    }
}
