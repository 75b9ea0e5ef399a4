using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using BelveDex;
using Xunit;

namespace Tests.BelveDex
{
    public class BelveDexTests
    {
        [Fact]
        public void DocumentShare_SavedForAnotherViewer_LoadsBack()
        {
            var doc = new DocumentShare { Data1 = new byte[] { 1, 2, 3 }, IsPDF = true, JobName = "Beleg 4711", Rotation = 90, Zoom = 1.25, MaxPagesAcross = 2 };

            // Save picks the path and returns it, and the finally removes that file.
            string path = DocumentShareMgr.Save(doc);
            try
            {
                DocumentShare loaded = DocumentShareMgr.Load(path);
                Assert.Equal(new byte[] { 1, 2, 3 }, loaded.Data1);
                Assert.True(loaded.IsPDF);
                Assert.Equal("Beleg 4711", loaded.JobName);
                Assert.Equal(90, loaded.Rotation);
                Assert.Equal(1.25, loaded.Zoom);
                Assert.Equal(2, loaded.MaxPagesAcross);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Of several "only last" requests queued while one of the operation runs, only the newest
        /// runs afterwards.
        /// </summary>
        [Fact]
        public void ThreadManager_OfQueuedOnlyLastRequests_RunsTheNewest()
        {
            TThreadManager mgr = TThreadManager.Current;
            var running = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            try
            {
                // While this thread spins it is Running, so the manager starts no other of the
                // operation and the three requests below stay queued together.
                mgr.StartThread(() => { running.Set(); while (!release.IsSet) { } }, TThreadOperation.Reports);
                Assert.True(running.Wait(5000));

                var ran = new ConcurrentQueue<int>();
                for (int i = 1; i <= 3; i++)
                {
                    int n = i;
                    // true marks each request as only-last, so 1 and 2 are expected to give way to
                    // 3.
                    mgr.StartThread(() => ran.Enqueue(n), TThreadOperation.Reports, true);
                }
                release.Set();

                // The operation counts as done once nothing of it is queued or running.
                Assert.True(SpinWait.SpinUntil(() => !mgr.IsQueuedOrAlive(TThreadOperation.Reports), 5000));
                Assert.Equal(new[] { 3 }, ran.ToArray());
            }
            finally
            {
                // Set again here so the spinning thread ends even when an assertion fails.
                // Otherwise it would spin forever.
                release.Set();
                // Shutdown stops the manager's loop, which is why the tests below drive CleanUp
                // themselves.
                mgr.Shutdown();
            }
        }

        // These drive CleanUp themselves, since another test may already have shut the manager's
        // loop down.
        [Fact]
        public void ThreadManager_ParameterizedStart_HandsTheParameterOn()
        {
            TThreadManager mgr = TThreadManager.Current;
            object received = null;
            var ran = new ManualResetEventSlim();

            mgr.StartThread(p => { received = p; ran.Set(); }, TThreadOperation.LoadingSaldoConfUpload, "Beleg 4711");

            // Calling CleanUp inside the wait is what moves the queued work along here.
            Assert.True(SpinWait.SpinUntil(() => { mgr.CleanUp(); return ran.IsSet; }, 5000));
            Assert.Equal("Beleg 4711", received);
        }

        [Fact]
        public void ThreadManager_WhileOneOfTheOperationWaits_StartsNoOther()
        {
            TThreadManager mgr = TThreadManager.Current;
            var waiting = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            var secondRan = new ManualResetEventSlim();
            try
            {
                mgr.StartThread(() => { waiting.Set(); release.Wait(); }, TThreadOperation.DocumentSelect);
                Assert.True(SpinWait.SpinUntil(() => { mgr.CleanUp(); return waiting.IsSet; }, 5000));

                mgr.StartThread(() => secondRan.Set(), TThreadOperation.DocumentSelect);
                // A full second without the second thread running shows it is held back while the
                // first one waits.
                Assert.False(SpinWait.SpinUntil(() => { mgr.CleanUp(); return secondRan.IsSet; }, 1000));

                release.Set();
                Assert.True(SpinWait.SpinUntil(() => { mgr.CleanUp(); return secondRan.IsSet; }, 5000));
            }
            finally
            {
                // Lets the first thread finish even after a failed assertion.
                release.Set();
            }
        }
    }
}
