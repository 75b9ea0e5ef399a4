/*
 * A polling loop calls CleanUp every 200 ms until Shutdown. StartThread only adds an unstarted
 * thread with a rising CreatedAt. Each CleanUp pass removes finished entries, then, for every
 * operation without a live thread, starts the newest queued one. If that thread is marked
 * ShouldStartOnlyLast, the other flagged queued threads of the same operation are dropped, so a
 * burst of requests runs only the latest. Callers and the polling thread share the list, so all
 * access to it happens under a lock on the list itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DAL;

namespace BelveDex
{
    /// <summary>
    /// Queues threads per TThreadOperation and starts them from a polling loop. A thread of an
    /// operation is started only while no thread of that operation is alive.
    /// </summary>
    public class TThreadManager
    {
        List<TThreadInfo> _threads = null; 
        private static TThreadManager _current;

        /// <summary>
        /// Queue order counter; it starts at the smallest long, so later threads always compare
        /// higher.
        /// </summary>
        long _CreatedAt = Int64.MinValue;

        public static TThreadManager Current
        {
            get
            {
                // Created on first access; creating it starts the polling thread.
                if (_current == null)
                    _current = new TThreadManager();
                return _current;
            }
        }

        private TThreadManager()
        {
            _threads = new List<TThreadInfo>();

            // The polling thread is a foreground thread, so it keeps the process running until
            // Shutdown is called.
            Thread t = new Thread(DoManaging);
            t.Start();

        }
        private volatile bool _bShutdown = false;

       
        private void DoManaging()
        {
            while (!_bShutdown)
            {
                CleanUp();
                Thread.Sleep(200);
            }

        }

        public void StartThread(ThreadStart start, TThreadOperation top, bool bShouldStartOnlyLast = false)
        {
            lock (_threads)
            {
                Thread t1 = new Thread(start);
                // The thread is only queued here; a later CleanUp pass starts it, normally within
                // about 200 ms.
                _threads.Add(new TThreadInfo() {Thread = t1, Operation = top, ShouldStartOnlyLast = bShouldStartOnlyLast, CreatedAt = _CreatedAt++ });
                

            }
        }

        public void StartThread(ParameterizedThreadStart start, TThreadOperation top, object parameter, bool bShouldStartOnlyLast = false)
        {
            lock (_threads)
            {
                // The parameter is captured in the closure and passed in when the queued thread
                // runs.
                Thread t1 = new Thread(() => start(parameter));
                _threads.Add(new TThreadInfo() { Thread = t1, Operation = top, ShouldStartOnlyLast = bShouldStartOnlyLast, CreatedAt = _CreatedAt++ });
                

            }
        }

        public void CleanUp()
        {
            lock ( _threads )
            {
                // Finished means neither alive nor unstarted, so queued threads stay in the list.
                List<TThreadInfo> threadsToRemove = _threads.Where(n => ! n.Thread.IsAlive && ! ( n.Thread.ThreadState == System.Threading.ThreadState.Unstarted ) ).ToList();
                foreach (TThreadInfo tiRemove in threadsToRemove)
                {
                    _threads.Remove(tiRemove);
                    Logging.WriteMessage("TThreadManager", "Remove finished: " + tiRemove.Operation.ToString());
                }

                foreach (TThreadOperation op in (from n in _threads where !n.Thread.IsAlive && n.Thread.ThreadState == System.Threading.ThreadState.Unstarted && n.ShouldStartOnlyLast select n.Operation).Distinct().ToList())
                {
                    if (threadsToRemove.Count((n) => n.Operation == op) > 1)
                    {
                        foreach (TThreadInfo tiRemove in threadsToRemove.Where(m => m.Operation == op).OrderByDescending(m => m.CreatedAt).Skip(1).ToList())
                        {
                            _threads.Remove(tiRemove);
                            Logging.WriteMessage("TThreadManager", "Remove other ShouldStartOnlyLast: " + tiRemove.Operation.ToString());
                        }
                    }

                }

                foreach (TThreadOperation op in (from n in _threads select n.Operation).Distinct().ToList())
                {
                    if (_threads.FirstOrDefault(n => n.Operation == op && n.Thread.IsAlive) == null)
                    {
                        // Picks the newest queued thread, so plain queued threads run newest
                        // first. With A1, A2 and A3 queued and none running, A3 starts; if A3 is
                        // ShouldStartOnlyLast, A1 and A2 are dropped when they carry the flag too.
                        TThreadInfo tiStart = _threads.OrderBy(n => n.CreatedAt).LastOrDefault(n => n.Operation == op && n.Thread.ThreadState == System.Threading.ThreadState.Unstarted);
                        if (tiStart != null)
                        {
                            try
                            {
                                // An exception from Start is swallowed so that the other
                                // operations are still served in this pass.
                                tiStart.Thread.Start();
                            }
                            catch
                            {
                                

                            }
                            if (tiStart.ShouldStartOnlyLast)
                            {
                                _threads.RemoveAll(n => n.Operation == op && n.Thread.ThreadState == System.Threading.ThreadState.Unstarted && n != tiStart && n.ShouldStartOnlyLast);
                            }
                        }
                    }

                }

                // Entries reported as Stopped are dropped at the end of each pass.
                _threads.RemoveAll(n => n.Thread.ThreadState == System.Threading.ThreadState.Stopped);

            }

        }

        public void Shutdown()
        {
            // Only ends the polling loop; running threads are not stopped, and queued ones then
            // start only through explicit CleanUp calls.
            _bShutdown = true;
        }


        public bool ShouldShutdown
        {
            get { return _bShutdown; }
        }

        public bool IsActive(TThreadOperation tThreadOperation)
        {
            lock (_threads)
            {
                // Counts only running threads, unlike IsQueuedOrAlive, which also counts queued,
                // unstarted ones.
                return _threads.ToList().Any(n => n.Operation == tThreadOperation && n.Thread.IsAlive);
            }
        }

        public bool IsQueuedOrAlive(TThreadOperation tThreadOperation)
        {
            lock (_threads)
            {
                return _threads.ToList().Any(n => n.Operation == tThreadOperation && (n.Thread.ThreadState == ThreadState.Unstarted || n.Thread.IsAlive));
            }
        }
    }
    public class TThreadInfo
    {
        public long CreatedAt { get; set; }
        public Thread Thread { get; set; }
        public TThreadOperation Operation { get; set; }
        public bool ShouldStartOnlyLast { get; set; }
    }

    public static class ThreadExtensions
    {
        /// <summary>
        /// Names the thread and starts it in one call.
        /// </summary>
        public static void Start2(this Thread t, string Name)
        {
            t.Name = Name;
            t.Start();
        }
    }

}
