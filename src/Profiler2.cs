/*
 * Counts calls and sums elapsed milliseconds per id, timing each call with one shared stopwatch
 * under one monitor. Measure enters the monitor and the returned action records the result and
 * leaves it, so measurements run one after another and the action must be disposed on the thread
 * that called Measure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Solrovia.Utilities
{
    public class Profiler2
    {
	    readonly object sync=new object(); 

		readonly Stopwatch sw=new Stopwatch();
		
		/// <summary>
		/// Per id, Item1 is the call count and Item2 the total milliseconds.
		/// </summary>
		readonly IDictionary<string,Tuple<int, long>> dict=new Dictionary<string, Tuple<int, long>>();
        
		public DisposableAction Measure(string id)
        {
			Monitor.Enter(sync);
			sw.Reset();
			sw.Start();
			
            return new DisposableAction(() =>
            {
                sw.Stop();
                Tuple<int, long> accumulated;
                if (!dict.TryGetValue(id, out accumulated))
                    accumulated = new Tuple<int, long>(0, 0);

                dict[id] = new Tuple<int, long>(accumulated.Item1 + 1,
                    accumulated.Item2 + sw.ElapsedMilliseconds);
                Monitor.Exit(sync);
            });
        }

        public Tuple<int, long> Result(string id)
        {
			lock (sync)
			{
				Tuple<int, long> result;

				return dict.TryGetValue(id, out result) ? result : new Tuple<int, long>(0, 0);
			}
        }
		
		public int TotalCount 
		{
			get
			{
				lock(sync)
				{
					return dict.Values.Sum(v => v.Item1);
				}
			}
		}

        /// <summary>
        /// One "id=count:ms:average " per id, then a total: one id "a" with 2 calls and 10 ms gives
        /// "a=2:10:5.000 Total=2:10:5.000".
        /// </summary>
        public string Accumulated
        {
            get
            {
				lock (sync)
				{
					int totalCount = 0;
					long totalElapsed = 0;
					var result = new System.Text.StringBuilder();
					foreach (var pair in dict)
					{
						totalCount += pair.Value.Item1;
						totalElapsed += pair.Value.Item2;
						result.AppendFormat("{0}={1}:{2}:{3} ", pair.Key, pair.Value.Item1, pair.Value.Item2,
							average(pair.Value.Item1, pair.Value.Item2));
					}
					return result + "Total=" + totalCount + ":" + totalElapsed + ":" +
						average(totalCount, totalElapsed);
				}
			}
        }

        /// <summary>
        /// A zero count prints "0.000" instead of dividing by zero; the current culture sets the
        /// decimal separator.
        /// </summary>
        private static string average(int count, long elapsed)
        {
            return string.Format("{0:F3}", count == 0 ? 0 : (double)elapsed / count);
        }
    }
}
