/*
 * Covers the disposal helpers and both profilers. DisposableAction must run its action once,
 * however often it is disposed. DisposeAndSetToNull must report whether it disposed something,
 * clear the reference only on success, and swallow or rethrow a failing Dispose according to its
 * flag. The profiler tests use real sleeps, so their time bounds are wide: Profiler sums intervals
 * between marks per id and restarts its interval at each mark, while Profiler2 counts and sums
 * timed scopes per id with a running total.
 */
using System;
using System.Threading;
using Solrovia.Utilities;
using Xunit;

namespace Solrovia.Utilities.Tests
{
    public class DisposeAndProfileTests
    {
        private class Throwing : IDisposable
        {
            /// <summary>
            /// This Dispose always fails, which tests how DisposeAndSetToNull treats a throwing
            /// Dispose.
            /// </summary>
            public void Dispose() => throw new InvalidOperationException("dispose failed");
        }

        [Fact]
        public void DisposableActionRunsOnce()
        {
            int runs = 0;
            var action = new DisposableAction(() => runs++);
            action.Dispose();
            action.Dispose();
            Assert.Equal(1, runs);
        }

        [Fact]
        public void DisposeAndSetToNullDisposesAndNulls()
        {
            var action = new DisposableAction(() => { });
            Assert.True(Disposer.DisposeAndSetToNull(ref action));
            Assert.Null(action);

            object notDisposable = "text";
            // A value that is not IDisposable is left as it is, and the call returns false.
            Assert.False(Disposer.DisposeAndSetToNull(ref notDisposable));
            Assert.Equal("text", notDisposable);
        }

        [Fact]
        public void DisposeAndSetToNullRethrowsOnlyWhenAsked()
        {
            IDisposable throwing = new Throwing();
            // With rethrow off the failure is swallowed, false comes back and the reference is
            // kept.
            Assert.False(Disposer.DisposeAndSetToNull(ref throwing, false));
            Assert.NotNull(throwing);
            // With rethrow on the exception escapes, and the reference is still not cleared.
            Assert.Throws<InvalidOperationException>(() => Disposer.DisposeAndSetToNull(ref throwing, true));
            Assert.NotNull(throwing);
        }

        [Fact]
        public void ProfilerAccumulatesIntervalsPerId()
        {
            var profiler = new Profiler();
            Thread.Sleep(30);
            profiler.Accumulate("a");
            Thread.Sleep(30);
            profiler.Accumulate("a");
            // Each Accumulate restarts the interval, so the time since the second mark is under
            // the 30 ms slept before it.
            Assert.True(int.Parse(profiler.Elapsed()) < 30);

            // Accumulated returns text of the form id=a elapsed=N. Splitting on '=', space and ';'
            // puts the id and the summed milliseconds at fixed positions.
            var parts = profiler.Accumulated().Split('=', ' ', ';');
            Assert.Equal(new[] { "id", "a", "elapsed" }, parts[..3]);
            // Two 30 ms sleeps are summed, and the lower bound of 50 allows for timer granularity.
            Assert.InRange(int.Parse(parts[3]), 50, 5000);
            // After Accumulated the interval reads 0 again.
            Assert.Equal("0", profiler.Elapsed());
        }

        [Fact]
        public void Profiler2CountsAndSumsMeasurements()
        {
            var profiler = new Profiler2();
            using (profiler.Measure("a")) Thread.Sleep(20);
            using (profiler.Measure("a")) Thread.Sleep(20);
            using (profiler.Measure("b")) { }

            var a = profiler.Result("a");
            Assert.Equal(2, a.Item1);
            // Two 20 ms scopes should sum to near 40, and a bound of 30 leaves room for timer
            // slack.
            Assert.InRange(a.Item2, 30, 5000);
            // An id that was never measured gives count 0 and sum 0.
            Assert.Equal(Tuple.Create(0, 0L), profiler.Result("none"));
            Assert.Equal(3, profiler.TotalCount);
            // Accumulated holds one id=count:sum: entry per id, separated by spaces, starting with
            // a and including a Total entry for all three measurements.
            Assert.StartsWith("a=2:" + a.Item2 + ":", profiler.Accumulated);
            Assert.Contains(" b=1:", profiler.Accumulated);
            Assert.Contains(" Total=3:", profiler.Accumulated);
        }
    }
}
