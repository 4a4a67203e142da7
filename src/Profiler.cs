/*
 * Measures milliseconds between successive calls with one stopwatch started at construction, and
 * can sum those intervals per id.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Solrovia.Utilities
{
    public class Profiler
    {
        private readonly Stopwatch sw;
        private readonly IDictionary<string, int> dict;

        public Profiler()
        {
            sw = new Stopwatch();
            dict = new Dictionary<string, int>();
            sw.Start();
        }

        /// <summary>
        /// Returns the time since construction or the previous call, then restarts the stopwatch.
        /// </summary>
        public string Elapsed()
        {
            sw.Stop();
            long elapsed = sw.ElapsedMilliseconds;
            sw.Reset();
            sw.Start();
            return ((int)elapsed).ToString();
        }

        public void Accumulate(string id)
        {
            int accumulated;
            // An unknown id leaves accumulated at 0, so the first call just stores the interval.
            dict.TryGetValue(id, out accumulated);

            dict[id] = accumulated + int.Parse(Elapsed());
        }

        public string Accumulated()
        {
            // The stopwatch is left stopped at zero, so the next Elapsed returns 0 and timing
            // starts again from that call.
            sw.Stop();
            sw.Reset();
            StringBuilder result = new StringBuilder();
            foreach (var pair in dict)
            {
                result.Append(string.Format("id={0} elapsed={1}; ", pair.Key, pair.Value));
            }
            return result.ToString();
        }
    }
}
