/*
 * Collects static extension helpers for the UI. They wrap arbitrary objects into PflegeListBoxItem
 * lists and read them back, offer small int and string checks, and tell whether any of the
 * application's WPF windows is the Win32 foreground window. Others run a callback on a
 * Dispatcher's thread directly or through its queue, split a sequence by a predicate, and attach
 * error-logging continuations to tasks nobody awaits. The FireAndLogException overloads lead to
 * two ContinueWith calls, and the pattern-based ones first turn types or messages into (predicate,
 * message) pairs. Apart from the settable AppTitle, no state is shared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using DraleRia;
using System.Reflection;
using System.Windows.Threading;

namespace BelveDex
{
    public static class ControlHelper
    {
        public static string AppTitle { get; set; }
        
        #region AllowSetForegroundWindow
        /// <summary>
        /// Passed to AllowSetForegroundWindow, -1 lets any process bring a window to the foreground
        /// instead of one given process ID.
        /// </summary>
        public const int ASFW_ANY = -1;

        [DllImport("user32.dll")]
        public static extern bool AllowSetForegroundWindow(int dwProcessId);
        #endregion

        #region Liste Konvertierungen
        /// <summary>
        /// Builds one PflegeListBoxItem per element, in list order, each sharing the same display
        /// member name and the same optional predicate delegates; a null deaktiviert skips the
        /// graying pass below.
        /// </summary>
        public static List<PflegeListBoxItem> ToPflegeList<T>(this List<T> list, string DisplayMemberPropertyName, Func<object, bool> deaktiviert = null, Func<object, bool> durchgestrichen = null, Func<object, bool> CheckBox1Fkt = null, Func<object, bool> CheckBox2Fkt = null, Func<object, bool> CheckBox3Fkt = null)
        {
            PropertyInfo pi = null;
            if (list.Count > 0)
            {
                // Background is looked up once, on the runtime type of the first element, and that
                // PropertyInfo is reused for every element; an empty list leaves pi null and
                // yields an empty result.
                pi = list[0].GetType().GetProperties().FirstOrDefault(n => n.Name == "Background");
            }

            List<PflegeListBoxItem> lst = new List<PflegeListBoxItem>();
            for (int i = 0; i < list.Count; i++)
            {
                PflegeListBoxItem pli = new PflegeListBoxItem();
                pli.Content = list[i];
                pli.DisplayMemberPropertyName = StringReference.GetReference(DisplayMemberPropertyName);
                pli.IstDeaktiviertFunc = deaktiviert;
                pli.IstDurchgestrichenFunc = durchgestrichen;
                pli.CheckBox1Func = CheckBox1Fkt;
                pli.CheckBox2Func = CheckBox2Fkt;
                pli.CheckBox3Func = CheckBox3Fkt;
                // Keeps the element's original position, e.g. the third element gets 2.
                pli.DefaultOrder = i;

                if (pi != null)
                {
                    // Invokes the first public accessor of Background with no arguments and casts
                    // the value to Brush, copying the element's own background onto its wrapper.
                    pli.Background = (Brush)pi.GetAccessors(false)[0].Invoke(pli.Content, null);
                }

                lst.Add(pli);
            }
            // Runs only after every item has its delegates set, giving each item whose
            // istDeaktiviert reads true a gray istDeaktiviertColor.
            if (deaktiviert != null)
            {
                for (int i = 0; i < lst.Count; i++)
                {
                    if (lst[i].istDeaktiviert == true)
                    {
                        lst[i].istDeaktiviertColor = Brushes.Gray;
                    }
                }
            }

            return lst;
        }
        #endregion
        /// <summary>
        /// Inclusive on both ends: 5.Between(1, 5) and 1.Between(1, 5) are true, 6.Between(1, 5) is
        /// false.
        /// </summary>
        public static bool Between(this int i, int iMin, int iMax)
        {
            return i >= iMin && i <= iMax;
        }
        /// <summary>
        /// Unwraps the Content of a PflegeListBoxItem; if o is no such item or its content is not a
        /// T, default(T) comes back, null for reference types and 0 for int.
        /// </summary>
        public static T GetObject<T>(this object o)
        {
            if (o is PflegeListBoxItem pli)
            {
                if (pli.Content is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Applies get only when o is a T and returns null otherwise, so a caller can tell a non-T
        /// object apart from a real 0.
        /// </summary>
        public static int? TryGetInt<T>(this object o, Func<T, int> get)
        {
            if (o is T t)
            {
                return get(t);
            }

            return null;
        }

        /// <summary>
        /// Same for a getter that already yields int?, so a null from get and a non-T object both
        /// give null.
        /// </summary>
        public static int? TryGetInt<T>(this object o, Func<T, int?> get)
        {
            if (o is T t)
            {
                return get(t);
            }

            return null;
        }

        public static string TryGetString<T>(this object o, Func<T, string> get)
        {
            if (o is T t)
            {
                return get(t);
            }

            return null;
        }

        public static bool IsNullOrEmpty(this string str)
        {
            return String.IsNullOrEmpty(str);
        }

        #region IsAppilcationActive
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        private static bool IsActive(Window wnd)
        {
            if (wnd is null)
            {
                return false;
            }

            return GetForegroundWindow() == new WindowInteropHelper(wnd).Handle;
        }

        /// <summary>
        /// True as soon as any window in Application.Current.Windows has the handle Windows reports
        /// as foreground; a window of another process in front gives false.
        /// </summary>
        public static bool IsApplicationActive()
        {
            foreach (var a in Application.Current.Windows.OfType<Window>())
            {
                if (IsActive(a))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// On the dispatcher's own thread the callback runs inline and a completed task is
        /// returned, so an exception from callback reaches the caller directly instead of being
        /// stored in the task.
        /// </summary>
        public static Task ExecOrInvokeAsync(this Dispatcher thiz, Action callback)
        {
            if (thiz.CheckAccess()) // Ist im UI-Thread ausführen / warten
            {
                callback();
                return Task.CompletedTask;
            }
            else
            {
                return thiz.InvokeAsync(callback).Task; // Wird nicht direkt gestartet, sondern in den Message Pump gepackt, geht nicht anderst.
            }
        }

        /// <summary>
        /// Blocking variant: from another thread Invoke waits until the dispatcher thread has run
        /// callback.
        /// </summary>
        public static void ExecOrInvoke(this Dispatcher thiz, Action callback)
        {
            if (thiz.CheckAccess()) // Ist im UI-Thread ausführen / warten
            {
                callback();
            }
            else
            {
                thiz.Invoke(callback);
            }
        }

        /// <summary>
        /// Lazily pairs each element with the selector's result, e.g. [1, 2] with x =&gt; x * 10
        /// gives (1, 10), (2, 20); the selector runs again on every enumeration.
        /// </summary>
        public static IEnumerable<Tuple<TSource, TAdditional>> SelectTuple<TSource, TAdditional>(this IEnumerable<TSource> enumerable, Func<TSource, TAdditional> selector)
        {
            return enumerable.Select(x => new Tuple<TSource, TAdditional>(x, selector(x)));
        }

        public static Tuple<ICollection<T>, ICollection<T>> SplitBy<T>(this IEnumerable<T> thiz, Predicate<T> predicate)
        {
            // Count enumerates the source once before the loop enumerates it again; 10000 or more
            // elements make both buckets LinkedLists, fewer make them Lists.
            int count = thiz.Count();
            ICollection<T> t, f;
            if (count >= 10000)
            {
                (t, f) = (new LinkedList<T>(), new LinkedList<T>());
            }
            else
            {
                (t, f) = (new List<T>(), new List<T>());
            }

            foreach (var item in thiz)
            {
                (predicate(item) ? t : f).Add(item);
            }

            // Item1 holds the elements matching the predicate, Item2 the rest, each in source
            // order.
            return new Tuple<ICollection<T>, ICollection<T>>(t, f);
        }

        public static void FireAndLogException(this Task thiz, LoggerWrapper logger)
        {
            FireAndLogException(thiz, logger, "Fire-and-Forget Task hat eine Exception verursacht.");
        }

        /// <summary>
        /// These options let the continuation run only when the task faulted, on the thread that
        /// completes it; completed or cancelled tasks log nothing.
        /// </summary>
        public static void FireAndLogException(this Task thiz, LoggerWrapper logger, string message)
        {
            thiz.ContinueWith(task =>
            {
                logger.LogError(task.Exception, message);
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        }

        public static void FireAndLogException(this Task thiz, LoggerWrapper logger, string message, params Type[] patterns)
        {
            FireAndLogException(thiz, logger, patterns.Select(x => (x, message)).ToArray());
        }

        public static void FireAndLogException(this Task thiz, LoggerWrapper logger, params (Type, string)[] patterns)
        {
            // A null Type becomes a catch-all predicate; otherwise a pattern matches when the
            // exception is an instance of that type or a subclass.
            FireAndLogException(thiz, logger, patterns.Select(x => (x.Item1 == null ? (Func<Exception, bool>)(_ => true) : (ex => x.Item1.IsInstanceOfType(ex)), x.Item2)).ToArray());
        }

        public static void FireAndLogException(this Task thiz, LoggerWrapper logger, string message, params Func<Exception, bool>[] patterns)
        {
            FireAndLogException(thiz, logger, patterns.Select(x => (x, message)).ToArray());
        }

        /// <summary>
        /// Patterns are tried in order and only the first match logs, with its own message; a null
        /// predicate matches anything, and if none matches nothing is logged. E.g. (IOException,
        /// "A"), (null, "B") logs an IOException with "A" and any other exception with "B".
        /// </summary>
        public static void FireAndLogException(this Task thiz, LoggerWrapper logger, params (Func<Exception, bool>, string)[] patterns)
        {
            thiz.ContinueWith(task =>
            {
                try
                {
                    foreach (var (predicate, message) in patterns)
                    {
                        if (predicate != null)
                        {
                            // Predicates see the first inner exception of the AggregateException,
                            // not the wrapper, while the log call below still gets the full
                            // AggregateException.
                            Exception e = task.Exception?.InnerException ?? task.Exception;
                            if (!predicate(e))
                            {
                                continue;
                            }
                        }

                        logger.LogError(task.Exception, message);
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // If a predicate throws, its own failure and the task's exception are both
                    // logged, the latter with the default message, so the task's error still
                    // reaches the log.
                    logger.LogError(ex, "Fehler bei der Auswertung der Prädikate ob eine Exception eines Tasks von FireAndLogException gelogged werden soll.");
                    logger.LogError(task.Exception, "Fire-and-Forget Task hat eine Exception verursacht.");
                }
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
