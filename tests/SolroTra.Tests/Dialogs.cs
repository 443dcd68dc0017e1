using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SolroTra.Tests
{
    /// <summary>
    /// Answers the dialogs that a test's action opens, as a user would, from a timer in their message loop:
    /// the dialog on top gets the next answer if that answer takes it (posted, as a timer does not tick while
    /// its own tick runs, and an answer may open a message box), and a message box that no answer takes is
    /// closed with OK. Shown lists the dialogs in the order they showed: a message box by its text, another
    /// dialog by its class name.
    /// </summary>
    internal sealed class Dialogs
    {
        public readonly List<string> Shown = new List<string>();

        public static Dialogs Run(Action action, params Func<Form, Action>[] answers)
        {
            var dialogs = new Dialogs();
            // Index of the next answer. Answers are used in order, each at most once, and it
            // advances only when an answer takes the dialog.
            int next = 0;
            // Dialogs that already have an answer posted or OK set. They are skipped until that
            // answer has run, so one dialog never gets two answers.
            var busy = new HashSet<Form>();
            // Dialogs already recorded in Shown, so a dialog that stays open over many ticks is
            // listed once.
            var read = new HashSet<Form>();
            // After this time, a dialog that neither an answer nor the message-box rule takes is
            // closed, so a test cannot wait forever on it.
            DateTime giveUp = DateTime.Now.AddSeconds(30);
            using (var timer = new Timer { Interval = 1 })
            {
                timer.Tick += (sender, e) =>
                {
                    // The last visible form in OpenForms is taken to be the one on top.
                    Form form = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible);
                    if (form == null || busy.Contains(form)) return;
                    string message = MessageText(form);
                    if (read.Add(form)) dialogs.Shown.Add(message ?? form.GetType().Name);
                    // A factory returns null for a dialog it does not take. That leaves the answer
                    // waiting for a later dialog.
                    Action answer = next < answers.Length ? answers[next](form) : null;
                    if (answer != null)
                    {
                        next++;
                        busy.Add(form);
                        form.BeginInvoke((Action)(() =>
                        {
                            answer();
                            // a dialog that the answer closes stays busy
                            if (form.DialogResult == DialogResult.None) busy.Remove(form);
                        }));
                    }
                    else if (message != null)
                    {
                        busy.Add(form);
                        // Setting DialogResult on a modal form closes it. The form stays busy so
                        // it is not answered again while it closes.
                        form.DialogResult = DialogResult.OK;
                    }
                    else if (DateTime.Now > giveUp)
                    {
                        form.Close();
                    }
                };
                timer.Start();
                // The action shows its dialogs modally, and the timer ticks inside their message
                // loops. The timer is disposed once the action returns.
                action();
            }
            return dialogs;
        }

        /// <summary>Fills the Log In dialog and presses OK.</summary>
        public static Func<Form, Action> LogIn(string userName, string password, string server = null)
        {
            return form => !(form is Login) ? null : (Action)(() =>
            {
                Field(form, "serverTextBox").Text = server ?? Ledger.Server;
                Field(form, "databaseTextBox").Text = Ledger.Database;
                Field(form, "userNameTextBox").Text = userName;
                Field(form, "passwordTextBox").Text = password;
                ((Button)Field(form, "okButton")).PerformClick();
            });
        }

        /// <summary>Reads what a dialog of that type offers, then presses its Cancel button.</summary>
        public static Func<Form, Action> Cancel<T>(Action<Form> read = null) where T : Form
        {
            return form => !(form is T) ? null : (Action)(() =>
            {
                read?.Invoke(form);
                ((Button)Field(form, "cancelButton")).PerformClick();
            });
        }

        /// <summary>Answers a message box.</summary>
        public static Func<Form, Action> Message(DialogResult answer)
        {
            return form => MessageText(form) == null ? null : (Action)(() => form.DialogResult = answer);
        }

        public static Control Field(Form form, string name)
        {
            // Searches all nested controls. Single throws if no control, or more than one, has
            // that name.
            return form.Controls.Find(name, true).Single();
        }

        private static string MessageText(Form form)
        {
            // Mono's MessageBox is a form that keeps its text in this field
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            // Null means the form is not a message box.
            return text == null ? null : (string)text.GetValue(form);
        }
    }
}
