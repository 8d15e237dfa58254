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
            // Purges every 60 seconds, so a stale entry can linger up to about 90 seconds unless a
            // lookup replaces it first.
            FiddlerApplication.PeriodicWorker.AddTask(new SimpleEventHandler(ProcessNameLookup.PurgeExpired), 60000U);
            if (Utilities.IsProcessDecorationSupported() && FiddlerApplication.Prefs.GetBoolPref("fiddler.ProcessInfo.DecorateWithAppName", true))
            {
                ProcessNameLookup.decorateWithAppName = true;
            }
        }

        internal static void PurgeExpired()
        {
            lock (cache)
            {
                // Expired keys are gathered first because removing from a Dictionary while
                // enumerating it throws.
                var list = new List<int>();
                foreach (var keyValuePair in cache)
                {
                    if (keyValuePair.Value.TimestampTicks < Utilities.GetTickCount() - 30000UL)
                    {
                        list.Add(keyValuePair.Key);
                    }
                }

                foreach (var key in list)
                {
                    cache.Remove(key);
                }
            }
        }

        internal static string GetProcessName(int processId)
        {
            string text;
            try
            {
                ProcessNameLookup.CacheEntry entry;
                bool bCached;
                lock (ProcessNameLookup.cache)
                {
                    bCached = ProcessNameLookup.cache.TryGetValue(processId, out entry);
                }
                if (bCached)
                {
                    if (entry.TimestampTicks > Utilities.GetTickCount() - 30000UL)
                    {
                        return entry.ProcessName;
                    }

                    lock (ProcessNameLookup.cache)
                    {
                        ProcessNameLookup.cache.Remove(processId);
                    }
                }

                string text2;
                using (var processById = Process.GetProcessById(processId))
                {
                    text2 = processById.ProcessName.ToLower();
                }
                if (string.IsNullOrEmpty(text2))
                {
                    // Empty names are not cached, so they are looked up again on each call.
                    text = string.Empty;
                }
                else
                {
                    if (ProcessNameLookup.decorateWithAppName)
                    {
                        text2 = PlatformProvider.Instance.GetEngine().DecorateProcessName(processId, text2);
                    }

                    lock (ProcessNameLookup.cache)
                    {
                        // Another thread may have cached this ID since the lookup above, and Add
                        // would throw on a duplicate key, which would make this call return empty.
                        if (!ProcessNameLookup.cache.ContainsKey(processId))
                        {
                            ProcessNameLookup.cache.Add(processId, new ProcessNameLookup.CacheEntry(text2));
                        }
                    }

                    text = text2;
                }
            }
            catch (Exception)
            {
                // Any failure, such as the process having exited or being inaccessible, yields an
                // empty name, and nothing is cached.
                text = string.Empty;
            }

            return text;
        }

        private static bool decorateWithAppName;

        private const uint ExpiryMilliseconds = 30000U;

        private static readonly Dictionary<int, ProcessNameLookup.CacheEntry> cache;

        internal struct CacheEntry
        {
            internal CacheEntry(string _sProcessName)
            {
                // Age counts from when the entry is built, not from when it is last read.
                this.TimestampTicks = Utilities.GetTickCount();
                this.ProcessName = _sProcessName;
            }

            internal readonly ulong TimestampTicks;

            internal readonly string ProcessName;
        }
    }
}
