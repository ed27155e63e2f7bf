using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Monitor.Tests
{
    /// <summary>
    /// Runs the tests that open screens on one thread for the whole run, as the program has one UI
    /// thread. Mono's WinForms posts every await's continuation to the thread that first made its
    /// synchronisation context, so a screen on any other thread would never see its awaits come back.
    /// Every test that makes a control goes through here.
    /// </summary>
    internal static class UiThread
    {
        private static readonly BlockingCollection<Action> Work;
        private static bool _Stuck; // a test never came back: the thread is lost for the rest of the run

        static UiThread()
        {
            var varWork = Work = new BlockingCollection<Action>();
            using (var varReady = new ManualResetEventSlim())
            {
                var varThread = new Thread(() =>
                {
                    // Mono's context makes the control it posts through when its class is first
                    // used, so that is done here before any test can make a control elsewhere
                    System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(System.Windows.Forms.WindowsFormsSynchronizationContext).TypeHandle);
                    varReady.Set();
                    // Between tests it serves its messages, as a program's UI thread does, so that
                    // what a closed screen left to finish on it (a usage registration holding its
                    // lock) does not wait for the next screen test
                    while (true)
                    {
                        if (varWork.TryTake(out Action varAction, 20)) varAction();
                        else try { System.Windows.Forms.Application.DoEvents(); } catch (Exception) { }
                    }
                }) { IsBackground = true };
                varThread.SetApartmentState(ApartmentState.STA);
                varThread.Start();
                varReady.Wait();
            }
        }

        /// <summary>Serves this thread's messages until the condition holds, for a minute at most.</summary>
        public static void Until(Func<bool> pDone)
        {
            DateTime varLimit = DateTime.Now.AddSeconds(60);
            while (!pDone() && DateTime.Now < varLimit)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
            Xunit.Assert.True(pDone(), "timed out");
        }

        public static void Run(Action pTest)
        {
            ExceptionDispatchInfo varError = null;
            Xunit.Assert.False(_Stuck, "the screens' thread is stuck in an earlier test");
            var varDone = new ManualResetEventSlim(); // not disposed: a stuck test may still set it
            Work.Add(() =>
            {
                // Each test starts with no synchronisation context until it makes a control,
                // as on a thread of its own
                SynchronizationContext.SetSynchronizationContext(null);
                try { pTest(); }
                catch (Exception varException) { varError = ExceptionDispatchInfo.Capture(varException); }
                finally { varDone.Set(); }
            });
            // A dialog nobody answers would hold the whole run: the test fails instead
            _Stuck = !varDone.Wait(TimeSpan.FromMinutes(5));
            Xunit.Assert.False(_Stuck, "timed out: a window is still waiting for an answer");
            varError?.Throw();
        }
    }
}
