using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace LansaTra.Tests
{
    /// <summary>
    /// Runs the program's forms on one UI thread and answers the dialogs they open, as a user would:
    /// each answer gets the next dialog that comes up, and returns the button it presses (None when
    /// it has closed the dialog itself, through one of its buttons).
    /// </summary>
    static class Ui
    {
        static readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();

        static Ui()
        {
            var thread = new Thread(() => { foreach (var action in _work.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs body on the UI thread. Dialogs opened meanwhile get the answers in turn; their texts
        /// (message box text, or the form's title) are returned. Fails if a dialog found no answer
        /// or an answer was left over.
        /// </summary>
        public static List<string> Run(Action body, params Func<Form, DialogResult>[] answers)
        {
            var seen = new List<string>();
            Exception error = null;
            var done = new ManualResetEvent(false);
            _work.Add(() =>
            {
                var pending = new Queue<Func<Form, DialogResult>>(answers);
                var handled = new HashSet<Form>();
                EventHandler tick = null;
                tick = (s, e) =>
                {
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && !handled.Contains(f));
                    if (top == null) return;
                    handled.Add(top);
                    seen.Add(TextOf(top));
                    if (pending.Count == 0) { error = error ?? new Exception("unanswered dialog: " + TextOf(top)); top.DialogResult = DialogResult.Cancel; return; }
                    var answer = pending.Dequeue();
                    // Mono's timer does not tick while its own handler runs: a dialog that the
                    // answer opens is answered by a timer of its own.
                    using (var nested = Start(tick))
                    {
                        DialogResult result;
                        try { result = answer(top); }
                        catch (Exception ex) { error = error ?? ex; result = DialogResult.Cancel; }
                        if (result != DialogResult.None) top.DialogResult = result;
                    }
                };
                var timer = Start(tick);
                try { body(); }
                catch (Exception ex) { error = ex; }
                timer.Dispose();
                if (error == null && pending.Count > 0) error = new Exception($"{pending.Count} dialog(s) never came; seen: {string.Join(" | ", seen)}");
                done.Set();
            });
            done.WaitOne();
            if (error != null) throw new Exception("UI run failed", error);
            return seen;
        }

        static System.Windows.Forms.Timer Start(EventHandler tick)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += tick;
            timer.Start();
            return timer;
        }

        /// <summary>An answer that presses the dialog's default button (OK, or Yes).</summary>
        public static DialogResult Ok(Form f)
        {
            if (f.AcceptButton == null) return DialogResult.OK;
            f.AcceptButton.PerformClick();
            return DialogResult.None;
        }

        /// <summary>An answer that presses the button with this text, such as "No".</summary>
        public static Func<Form, DialogResult> Press(string text)
        {
            return f =>
            {
                f.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == text).PerformClick();
                return DialogResult.None;
            };
        }

        public static DialogResult Cancel(Form f) { return DialogResult.Cancel; }

        static string TextOf(Form f)
        {
            // Mono's message box draws its text itself and keeps it in this field.
            var field = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return field != null ? (string)field.GetValue(f) : f.Text;
        }

        /// <summary>A private field of a form, such as one of its controls.</summary>
        public static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        /// <summary>Clicks a form's button as a user would, through its Click handler.</summary>
        public static void Click(Form f, string buttonName)
        {
            Get<Button>(f, buttonName).PerformClick();
        }

        /// <summary>Raises a control's event the way the form's designer code wired it.</summary>
        public static void Raise(Form f, string handler, EventArgs e = null)
        {
            f.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, new object[] { f, e ?? EventArgs.Empty });
        }
    }
}
