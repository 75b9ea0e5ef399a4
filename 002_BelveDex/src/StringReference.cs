using System;
using System.Collections.Generic;
using System.Threading;

public static class StringReference
{
    #region Public Constants

    public static readonly int SmallCollectionSize = 10000;

    #endregion Public Constants

    #region Private Fields

    private static Dictionary<int, LinkedList<WeakReference>> s_StringReferences = new System.Collections.Generic.Dictionary<int, LinkedList<WeakReference>>(1024);
    private static readonly Object s_Lock = new Object();
    private static volatile bool s_DisableCache = false;
    private static volatile int _ValsDone = 0;
    private static volatile int _iPackCount = 0;

    #endregion Private Fields

    #region Public Properties

    public static bool Disabled
    {
        get { return s_DisableCache; }
        set { s_DisableCache = value; }
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Caches the input string by swapping the parameter with a preexisting reference to a string equivelent to the input
    /// if one exists.  Should be done sparingly as this does take time to execute.  This has the effect of enforcing single
    /// instance of a specific string which can ease memory pressure in rare cases.
    /// e.g. SwapReference(ref myString);
    /// </summary>
    /// <param name="baseline">String reference to compare/replace</param>
    public static void SwapReference(ref string baseline)
    {
        baseline = GetReference(baseline);
    }


    /// <summary>
    /// Replaces the specified input string with a reference (if one exists) to a prior string with the same (case sensitive) value.
    ///
    /// Alternate: SwapReference(ref string baseline);
    /// </summary>
    /// <param name="baseline">Baseline string to be cached</param>
    /// <returns>a reference to the cached string (or the new baseline string if all else fails or caching is disabled)</returns>
    public static string GetReference(string baseline)
    {
        if (s_DisableCache) return baseline;

        if (baseline == null) return null;

        if (baseline.Length == 0) return String.Empty;

        var original = baseline;

        string result = null;

        try
        {
            lock (s_Lock)
            {
                // Equal strings share a hash code but unequal strings may too, so each bucket
                // holds a list that is searched with Equals.
                int key = baseline.GetHashCode();

                LinkedList<WeakReference> list;

                // if the entry exists
                if (s_StringReferences.TryGetValue(key, out list) && list.Count > 0)
                {
                    var node = list.First;
                    while (node != null)
                    {
                        var value = node.Value;

                        bool isObsolete = false;

                        if (value == null)
                        {
                            isObsolete = true;
                        }
                        else
                        {
                            string strRef = value.Target as System.String;

                            if (strRef == null)
                            {
                                isObsolete = true;
                            }
                            else
                            {
                                if (baseline.Equals(strRef))
                                {
                                    result = strRef; // found in cache, all done
                                    break;
                                }
                            }
                        }

                        // Entries whose string has been collected are dropped while scanning, so a
                        // bucket never keeps dead references past a lookup.
                        if (isObsolete)
                        {
                            // obsolete, this means the (weak) reference to the string
                            // was collected (meaning no other references to that string)
                            // there is no point in keeping a weak reference to it so
                            // later if a string with the  same hashvalue is requested
                            // the same weak reference can be reused
                            var temp = node;
                            // Step to the next node before removing the current one, since a
                            // removed node no longer links into the list.
                            node = node.Next;
                            list.Remove(temp);
                        }
                        else
                        {
                            node = node.Next;
                        }
                    }
                } // found in cache

                // No live equal string was found, so the caller's own instance becomes the shared
                // one for later callers.
                if (result == null)
                {
                    // not found in cache, add new value for reuse by other equivelent strings
                    result = original;

                    if (list == null)
                    {
                        list = new LinkedList<WeakReference>();
                        s_StringReferences.Add(key, list);
                    }

                    // AddFirst puts the newest string at the front, so it is the first one checked
                    // on the next lookup for this hash.
                    list.AddFirst(new WeakReference(result));
                }

                Monitor.PulseAll(s_Lock);
            }
        }
        catch (Exception ex)
        {
            // Any failure falls back to returning the caller's string unchanged, so a lookup never
            // throws to the caller.
            GC.KeepAlive(ex);

            result = original;
        }

        return result;
    }

    /// <summary>
    /// Empties the internal cache
    /// </summary>
    public static void Renew()
    {
        // The dictionary is replaced without taking s_Lock, and the forced collection afterwards
        // frees strings held only by the old cache.
        s_StringReferences = new Dictionary<int, LinkedList<WeakReference>>();

        System.GC.Collect();
    }

    /// <summary>
    /// Releases (weak) references to any strings collected.
    /// Irrelevant/negligable in non-debug clr runtimes perhaps.
    /// </summary>
    public static void Pack()
    {
        if (s_DisableCache) return;

        // Every 100th call discards the whole cache instead of scanning it, e.g. calls 100, 200
        // and 300 each rebuild it from empty.
        if ((++_iPackCount) % 100 == 0)
        {
            Renew();
            return;
        }
        try
        {
            lock (s_Lock)
            {
                if (s_StringReferences.Count == 0) return;

                // 'List' because in normal runtime debugging. for stability, to allow modification while enumerating
                List<int> nullKeys = new List<int>(s_StringReferences.Count / 4 + 1);

                foreach (KeyValuePair<int, LinkedList<WeakReference>> kv in s_StringReferences)
                {
                    var value_list = kv.Value;

                    ReleaseCollectedNodes(value_list);

                    if (value_list.Count == 0)
                        nullKeys.Add(kv.Key);

                }

                foreach (int key in nullKeys)
                {
                    s_StringReferences.Remove(key);
                }

                _ValsDone += nullKeys.Count;

                // After more than 50000 emptied buckets in total the counter resets and a full
                // collection is forced.
                if (_ValsDone > 50000)
                {
                    _ValsDone = 0;
                    System.GC.GetTotalMemory(false);
                    System.GC.GetTotalMemory(true);
                }

                Monitor.PulseAll(s_Lock);
            }
        }
        catch (Exception ex)
        {
            GC.KeepAlive(ex);
        }
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Removes nodes whose weak reference is null or whose target was collected; an empty list is
    /// left unchanged.
    /// </summary>
    private static void ReleaseCollectedNodes(LinkedList<WeakReference> list)
    {
        if (list.Count > 0)
        {
            var node = list.First;
            while (node != null)
            {
                var value = node.Value;

                bool isObsolete = false;

                if (value == null)
                {
                    isObsolete = true;
                }
                else
                {
                    if (value.Target == null)
                    {
                        isObsolete = true;
                    }
                }

                if (isObsolete)
                {
                    var temp = node;
                    node = node.Next;

                    list.Remove(temp);
                }
                else
                {
                    node = node.Next;
                }
            }
        }
    }

    #endregion Private Methods
}
