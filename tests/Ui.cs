/*
 * Owns one background STA thread that attaches an Eto application on Gtk and then runs queued
 * actions one at a time. Run queues a test body, blocks the caller until it ends and rethrows any
 * failure on the caller's thread. WhenOpen arms a timer that acts on a dialog during its modal
 * loop. It stores a failure in modalFailure, which Run raises after the body returns. The message
 * box handler registered on that thread records each text in MessageBoxes instead of showing it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using Eto.Forms;

namespace Katzz.Tests
{
    /// <summary>
    /// Runs test bodies on the one thread that owns both Windows Forms and Eto on Gtk, as the host
    /// does. Eto's message boxes are recorded there instead of shown.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Filled by Run and drained only by the UI thread; it is never completed, so the thread
        /// loops for the life of the process.
        /// </summary>
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        public static readonly List<string> MessageBoxes = new List<string>();

        /// <summary>
        /// Both fields are touched only on the UI thread and are reset at the end of each Run.
        /// </summary>
        private static Exception modalFailure;
        private static UITimer waiting;

        static Ui()
        {
            // The type initializer waits until the application exists and the message box handler
            // is registered, so no queued body can run before them.
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                Environment.SetEnvironmentVariable("DESKTOP_SESSION", "KDE");
                new Application(new Eto.GtkSharp.Platform()).Attach();
                Eto.Platform.Instance.Add<MessageBox.IHandler>(() => new RecordedMessageBox());
                ready.Set();
                foreach (var action in work.GetConsumingEnumerable()) action();
            }) { IsBackground = true };
            // Windows Forms expects a single-threaded apartment on the thread that owns its
            // windows.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
        }

        public static void Run(Action body)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        body();
                        // A body that returned normally still fails when an action inside a dialog
                        // failed, with that failure as the inner exception.
                        if (modalFailure != null) throw new Exception("Failed inside a modal dialog.", modalFailure);
                    }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally
                    {
                        // Stopping the timer keeps a WhenOpen whose dialog never opened from
                        // firing during the next test.
                        waiting?.Stop();
                        modalFailure = null;
                        done.Set();
                    }
                });
                done.Wait();
            }
            // Rethrowing through ExceptionDispatchInfo keeps the stack trace from the UI thread.
            error?.Throw();
        }

        /// <summary>Handles both toolkits' events until the condition holds; fails after ten seconds.</summary>
        public static void PumpUntil(Func<bool> condition)
        {
            // A condition that already holds returns at once; otherwise each pass pumps both
            // toolkits once and sleeps 10 ms, so roughly a thousand passes fit before the timeout.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException("The condition never held.");
                System.Windows.Forms.Application.DoEvents();
                Application.Instance.RunIteration();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs the action inside the next modal loop, once the dialog of type T is open; a failure
        /// closes the dialog and fails the test.
        /// </summary>
        public static void WhenOpen<T>(Action<T> action) where T : Window
        {
            // The interval is in seconds, so the timer checks every 50 ms; only the latest timer
            // is kept in waiting for Run to stop.
            var timer = waiting = new UITimer { Interval = 0.05 };
            timer.Elapsed += (sender, e) =>
            {
                foreach (var window in Application.Instance.Windows)
                {
                    if (window is T open && open.Visible)
                    {
                        // The timer stops before the action runs, so the action is not run a
                        // second time if it opens its own modal loop.
                        timer.Stop();
                        try { action(open); }
                        catch (Exception failure)
                        {
                            modalFailure = failure;
                            // Closing the dialog ends its modal loop, so the body can continue and
                            // Run can report the failure.
                            open.Close();
                        }
                        return;
                    }
                }
            };
            timer.Start();
        }

        /// <summary>Clicks an Eto button as a user would.</summary>
        public static void Press(Button button) => Call(button, "OnClick", EventArgs.Empty);

        /// <summary>Calls a handler that is not public, as its event would.</summary>
        public static void Call(object target, string handler, params object[] args) =>
            (target as Type ?? target.GetType()).GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static)
                .Invoke(target is Type ? null : target, args);

        private sealed class RecordedMessageBox : MessageBox.IHandler
        {
            public string Text { get; set; }
            public string Caption { get; set; }
            public MessageBoxType Type { get; set; }
            public MessageBoxButtons Buttons { get; set; }
            public MessageBoxDefaultButton DefaultButton { get; set; }
            public string ID { get; set; }
            public Eto.Widget Widget { get; set; }
            public IntPtr NativeHandle => IntPtr.Zero;

            /// <summary>
            /// Every message box answers Ok at once, so code that branches on the result always
            /// takes the Ok path.
            /// </summary>
            public DialogResult ShowDialog(Control parent)
            {
                MessageBoxes.Add(Text);
                return DialogResult.Ok;
            }

            public void Initialize() { }
            public void HandleEvent(string id, bool defaultEvent = false) { }
            public void UnhandleEvent(string id) { }
        }
    }
}
