using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace JalnoVan.Tests
{
    /// <summary>
    /// Answers the modal windows (forms, and MessageBox and PrintDialog, which are Forms under Mono)
    /// that code run on the test thread opens: a watcher thread hands each visible form to answer
    /// until it returns true, and closes all that are still open at the time limit.
    /// </summary>
    public static class Ui
    {
        /// <summary>Added to the forms seen when some had to be closed at the time limit.</summary>
        public const string TimeLimit = "(closed at the time limit)";

        /// <summary>Runs work while the watcher answers; returns Text of each form seen, in order.</summary>
        public static List<string> Run(Action work, Func<Form, bool> answer = null, int seconds = 20)
        {
            var seen = new List<string>();
            var known = new HashSet<Form>();
            var answered = new HashSet<Form>();
            var stop = new ManualResetEvent(false);
            DateTime limit = DateTime.Now.AddSeconds(seconds);
            var watcher = new Thread(() =>
            {
                while (!stop.WaitOne(150))
                {
                    foreach (Form f in Forms())
                    {
                        try
                        {
                            if (f.IsDisposed || !f.Visible) continue;
                            lock (seen) if (known.Add(f)) seen.Add(Text(f));
                            if (DateTime.Now > limit) lock (seen) { if (!seen.Contains(TimeLimit)) seen.Add(TimeLimit); Do(f, () => f.Close()); }
                            else if (answer != null && !answered.Contains(f) && answer(f)) answered.Add(f);
                        }
                        catch (Exception) { } // the form changed meanwhile: look again next round
                    }
                }
            }) { IsBackground = true };
            watcher.Start();
            try { work(); }
            finally { stop.Set(); watcher.Join(2000); }
            lock (seen) return new List<string>(seen);
        }

        /// <summary>Runs act while a timer closes each (Mono) message box; returns their texts.</summary>
        public static List<string> ClosingMessageBoxes(Action act)
        {
            var texts = new List<string>();
            using (var t = new System.Windows.Forms.Timer { Interval = 100 })
            {
                t.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList().ForEach(f =>
                {
                    texts.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    f.Close();
                });
                t.Start();
                act();
            }
            return texts;
        }

        /// <summary>The open forms (a copy: the UI thread may change them meanwhile).</summary>
        public static Form[] Forms()
        {
            try { return Application.OpenForms.Cast<Form>().ToArray(); }
            catch (InvalidOperationException) { return new Form[0]; }
        }

        /// <summary>Title|message (of Mono's MessageBox)|texts of the controls.</summary>
        public static string Text(Form f)
        {
            FieldInfo message = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return f.Text + "|" + message?.GetValue(f) + "|" + string.Join("|", All(f).Select(c => c.Text));
        }

        /// <summary>Clicks (on the form's thread) the first button whose text starts with text.</summary>
        public static bool Click(Form f, string text)
        {
            Button b = All(f).OfType<Button>().FirstOrDefault(c => c.Visible && c.Enabled && c.Text.Replace("&", "").StartsWith(text, StringComparison.OrdinalIgnoreCase));
            if (b != null) Do(f, () => b.PerformClick());
            return b != null;
        }

        public static void Do(Form f, Action action)
        {
            try { f.BeginInvoke(action); }
            catch (Exception) { }
        }

        internal static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls.Cast<Control>().ToArray())
            {
                yield return c;
                foreach (Control child in All(c)) yield return child;
            }
        }
    }
}
