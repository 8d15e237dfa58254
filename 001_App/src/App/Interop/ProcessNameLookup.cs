/*
 * Maps process IDs to lowercase process names and keeps each result in a lock-guarded dictionary
 * that all callers share. The static constructor creates the cache, registers PurgeExpired with
 * the application's periodic worker at 60000 ms, and reads once whether names get decorated by the
 * platform engine. GetProcessName returns a fresh cached name if there is one. Otherwise it drops
 * any stale entry, queries the OS, optionally decorates the name and caches it; any failure yields
 * an empty string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PlatformSupport;
using Fiddler;

namespace App.Interop
{
    internal static class ProcessNameLookup
    {
        static ProcessNameLookup()
        {
            ProcessNameLookup.decorateWithAppName = false;
            ProcessNameLookup.cache = new Dictionary<int, CacheEntry>();
            FiddlerApplication.PeriodicWorker.AddTask(new SimpleEventHandler(ProcessNameLookup.PurgeExpired), 60000U);
            // Decoration needs both platform support and the pref, which defaults to true. It is
            // read only here, so later pref changes have no effect.
            if (Utilities.IsProcessDecorationSupported() && FiddlerApplication.Prefs.GetBoolPref("fiddler.ProcessInfo.DecorateWithAppName", true))
            {
                ProcessNameLookup.decorateWithAppName = true;
            }
        }

        internal static void PurgeExpired()
        {
            lock (cache)
            {
                var expiredKeys = new List<int>();
                foreach (var keyValuePair in cache)
                {
                    // An entry expires once it is more than 30000 ms old; at tick 100000, entries
                    // stamped before 70000 are removed.
                    if (keyValuePair.Value.TimestampTicks < Utilities.GetTickCount() - ExpiryMilliseconds)
                    {
                        expiredKeys.Add(keyValuePair.Key);
                    }
                }

                // Keys are removed in a second pass because removing from a Dictionary while
                // enumerating it throws.
                foreach (var key in expiredKeys)
                {
                    cache.Remove(key);
                }
            }
        }

        internal static string GetProcessName(int processId)
        {
            string result;
            try
            {
                ProcessNameLookup.CacheEntry entry;
                bool bCached;
                // The lock covers only the lookup, so the slower OS query below does not block
                // other callers.
                lock (ProcessNameLookup.cache)
                {
                    bCached = ProcessNameLookup.cache.TryGetValue(processId, out entry);
                }
                if (bCached)
                {
                    if (entry.TimestampTicks > Utilities.GetTickCount() - ExpiryMilliseconds)
                    {
                        return entry.ProcessName;
                    }

                    lock (ProcessNameLookup.cache)
                    {
                        ProcessNameLookup.cache.Remove(processId);
                    }
                }

                string processName;
                using (var processById = Process.GetProcessById(processId))
                {
                    processName = processById.ProcessName.ToLower();
                }
                if (string.IsNullOrEmpty(processName))
                {
                    // An empty name is returned without being cached, so the next call queries
                    // again.
                    result = string.Empty;
                }
                else
                {
                    if (ProcessNameLookup.decorateWithAppName)
                    {
                        processName = PlatformProvider.Instance.GetEngine().DecorateProcessName(processId, processName);
                    }

                    lock (ProcessNameLookup.cache)
                    {
                        // Another thread may have cached this ID since the earlier lock; the check
                        // keeps its entry and stops Add from throwing on a duplicate key.
                        if (!ProcessNameLookup.cache.ContainsKey(processId))
                        {
                            ProcessNameLookup.cache.Add(processId, new ProcessNameLookup.CacheEntry(processName));
                        }
                    }

                    result = processName;
                }
            }
            catch (Exception)
            {
                // GetProcessById throws for an ID with no running process, so such IDs resolve to
                // an empty string and nothing is cached.
                result = string.Empty;
            }

            return result;
        }

        private static bool decorateWithAppName;

        private const uint ExpiryMilliseconds = 30000U;

        private static readonly Dictionary<int, ProcessNameLookup.CacheEntry> cache;

        internal struct CacheEntry
        {
            internal CacheEntry(string _sProcessName)
            {
                this.TimestampTicks = Utilities.GetTickCount();
                this.ProcessName = _sProcessName;
            }

            internal readonly ulong TimestampTicks;

            internal readonly string ProcessName;
        }
    }
}
