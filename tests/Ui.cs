using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Runs the program's windows for the tests on one UI thread, and answers the message boxes
    /// and the output override dialog that they show, keeping the messages.
    /// </summary>
    public static class Ui
    {
        private static readonly BlockingCollection<Action> mWork = new BlockingCollection<Action>();
        public static readonly List<string> Messages = new List<string>();
        /// <summary>The button pressed in a message box, chosen from its text.</summary>
        public static Func<string, DialogResult> Answer = Text => DialogResult.OK;
        /// <summary>The button pressed in the output override dialog.</summary>
        public static string OverrideChoice = "b3V3";

        static Ui()
        {
            Thread thread = new Thread(() =>
            {
                System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
                answerer.Tick += delegate { AnswerDialogs(); };
                foreach (Action work in mWork.GetConsumingEnumerable()) work();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private static void AnswerDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (form.GetType().Name == "MessageBoxForm" && form.Visible)
                {
                    string text = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    Messages.Add(text);
                    form.DialogResult = Answer(text);
                }
                else if (form is TestMonkey.OutputOverrideSelect && form.Visible)
                {
                    Find<Button>(form, OverrideChoice).PerformClick();
                }
            }
        }

        public static void Run(Action Work)
        {
            Exception failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                mWork.Add(() => { try { Work(); } catch (Exception e) { failure = e; } done.Set(); });
                done.Wait();
            }
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>
        /// Keeps the windows running until the condition holds, at most the given time.
        /// </summary>
        public static bool WaitFor(Func<bool> Condition, int Milliseconds = 30000)
        {
            DateTime until = DateTime.Now.AddMilliseconds(Milliseconds);
            while (!Condition())
            {
                if (DateTime.Now > until) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static T Find<T>(Control Parent, string Name) where T : Control
        {
            return (T)Parent.Controls.Find(Name, true).Single();
        }
    }
}
