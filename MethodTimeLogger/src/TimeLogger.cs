/*
 * Measures how long named sections of code take, in milliseconds, against one process-wide
 * stopwatch started when the class is first used. A caller marks a start with RegisterMethod and
 * an end with UnRegisterMethod. Both use either a given name or the caller's class, method and
 * managed thread id, read from the stack. PrintResult turns every entry into a text table, then
 * empties the map and sets a flag so later registrations are ignored. The public methods catch and
 * ignore exceptions raised inside their bodies.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace MethodTimeLogger
{
    public static class TimeLogger
    {
        private static readonly Stopwatch stopwatch;
        private static readonly ConcurrentDictionary<string, Times> methodNameTimesMapping;
        /// <summary>
        /// Set by PrintResult and never reset, so once results are printed no new timings are
        /// recorded.
        /// </summary>
        private static bool _resultWasAlreadyShown;

        static TimeLogger()
        {
            stopwatch = new Stopwatch();
            methodNameTimesMapping = new ConcurrentDictionary<string, Times>();
            _resultWasAlreadyShown = false;

            stopwatch.Start();
        }

        public static void RegisterMethod(string name = "")
        {
            try
            {
                if (_resultWasAlreadyShown)
                {
                    return;
                }

                if (string.IsNullOrEmpty(name))
                {
                    name = ReflectCallingMethodName();
                }

                // A repeated name keeps its first start time, and each UnRegisterMethod overwrites
                // the stop time, so the last stop counts.
                if (methodNameTimesMapping.ContainsKey(name))
                {
                    return;
                }

                methodNameTimesMapping.TryAdd(name, new Times() { StartTime = stopwatch.ElapsedMilliseconds });
            }
            catch
            {
                // ignore
            }
        }

        public static void UnRegisterMethod(string name = "")
        {
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    name = ReflectCallingMethodName();
                }

                if (!methodNameTimesMapping.ContainsKey(name))
                {
                    return;
                }

                // Times is a struct, so this is a copy and must be written back below or the stop
                // time is lost.
                Times times = methodNameTimesMapping[name];

                times.StopTime = stopwatch.ElapsedMilliseconds;
                methodNameTimesMapping[name] = times;
            }
            catch
            {
                // ignore
            }
        }

        private static string ReflectCallingMethodName()
        {
            string name = "unknown";
            var st = new StackTrace();

            try
            {
                // Frame 0 is this method and frame 1 is RegisterMethod or UnRegisterMethod, so
                // frame 2 is their caller.
                string method = st.GetFrame(2).GetMethod().Name;
                string @class = st.GetFrame(2).GetMethod().DeclaringType?.Name;

                int threadId = GetThreadId();

                // For example "Worker.Run | 7"; the thread id keeps the same method on different
                // threads as separate entries.
                name = $"{@class ?? "unknown"}.{method} | {threadId}";
            }
            catch
            {
                // ignore
            }

            return name;
        }

        public static string PrintResult()
        {
            StringBuilder stringBuilder = new StringBuilder();
            string delimiterLine = "--------------------------------------------------------------------------------------------------";

            try
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(delimiterLine);
                stringBuilder.AppendLine("----------------------------------- METHOD TIME LOGGER RESULTS -----------------------------------");
                stringBuilder.AppendLine("");

                foreach (var pair in methodNameTimesMapping)
                {
                    // A start of 120 and a stop of 470 prints "350 ms"; a missing stop prints "not
                    // stopped".
                    stringBuilder.AppendLine(pair.Value.StopTime != null
                        ? FormatString(pair.Key, $"{pair.Value.StopTime - pair.Value.StartTime} ms")
                        : FormatString(pair.Key, "not stopped"));
                }

                stringBuilder.AppendLine("");
                stringBuilder.AppendLine(delimiterLine);
                stringBuilder.Append(delimiterLine);

                methodNameTimesMapping.Clear();
                _resultWasAlreadyShown = true;
            }
            catch
            {
                // ignore
            }

            return stringBuilder.ToString();
        }

        private static string FormatString(string methodName, string duration)
            => string.Format("{0,-85} - {1,10}", methodName, duration);

        private static int GetThreadId()
        {
            return Thread.CurrentThread.ManagedThreadId;
        }
    }

    internal struct Times
    {
        public double StartTime;
        /// <summary>
        /// Stays null until UnRegisterMethod runs for this name.
        /// </summary>
        public double? StopTime;
    }
}
