/*
 * Checks the bounded double-ended buffer QueueAndStack in both its uses. EnqueueAtEnd on a full
 * buffer drops the head, giving queue behaviour, while EnqueueAtStart on a full buffer drops the
 * tail, giving stack behaviour; TryDequeue and TryPeek work at the head. Enumeration yields
 * exactly Count items from head to tail, which Take calls with a larger bound verify after both
 * ends are mixed. Lock returns a scope inside which the holding thread can still call the buffer's
 * own methods.
 */
using System.Linq;
using Solrovia.Utilities;
using Xunit;

namespace Solrovia.Utilities.Tests
{
    public class QueueAndStackTests
    {
        private static string[] dequeueAll(QueueAndStack<string> q)
        {
            var items = new System.Collections.Generic.List<string>();
            // TryDequeue returns false once the buffer is empty, which ends the loop.
            while (q.TryDequeue(out var item))
                items.Add(item);
            return items.ToArray();
        }

        [Fact]
        public void UsedAsQueueItDropsTheOldestWhenFull()
        {
            var q = new QueueAndStack<string>(3);
            // Capacity is 3, so adding d evicts a, the oldest item.
            foreach (var s in new[] { "a", "b", "c", "d" })
                q.EnqueueAtEnd(s);

            Assert.Equal(3, q.Count);
            Assert.Equal(new[] { "b", "c", "d" }, q.ToArray());
            Assert.True(q.TryPeek(out var head));
            Assert.Equal("b", head);
            Assert.Equal(new[] { "b", "c", "d" }, dequeueAll(q));
            Assert.True(q.IsEmpty);
            Assert.False(q.TryPeek(out _));
        }

        [Fact]
        public void UsedAsStackItDropsTheBottomWhenFull()
        {
            var q = new QueueAndStack<string>(3);
            // Each item goes to the front, so d ends on top and a, at the bottom, is evicted.
            foreach (var s in new[] { "a", "b", "c", "d" })
                q.EnqueueAtStart(s);

            Assert.Equal(new[] { "d", "c", "b" }, q.ToArray());
            Assert.Equal(new[] { "d", "c", "b" }, dequeueAll(q));
            Assert.Equal(0, q.Count);
        }

        [Fact]
        public void EnqueueAtStartOnAFullBufferStartingAtOneStillEnds()
        {
            var q = new QueueAndStack<string>(3);
            foreach (var s in new[] { "a", "b", "c", "d" })
                q.EnqueueAtEnd(s);
            // The buffer holds b, c, d. x goes to the head and d is dropped from the tail.
            q.EnqueueAtStart("x");

            // Take(4) would show a fourth item if enumeration ran past Count.
            Assert.Equal(new[] { "x", "b", "c" }, q.Take(4).ToArray());
            Assert.Equal(3, q.Count);
            Assert.True(q.TryDequeue(out var first));
            Assert.Equal("x", first);
            Assert.Equal(new[] { "b", "c" }, q.Take(3).ToArray());
            Assert.Equal(2, q.Count);
            q.EnqueueAtEnd("e");
            q.EnqueueAtEnd("f");
            // After x was removed the buffer held b, c. Adding e filled it, and f evicted b,
            // leaving c, e, f.
            Assert.Equal(new[] { "c", "e", "f" }, q.Take(4).ToArray());
        }

        [Fact]
        public void ClearEmptiesAndLockIsReentrant()
        {
            var q = new QueueAndStack<int>(2);
            q.EnqueueAtEnd(1);
            // EnqueueAtEnd inside the Lock scope would block if the lock were not reentrant for
            // the thread holding it.
            using (q.Lock())
            {
                q.EnqueueAtEnd(2);
                Assert.Equal(2, q.Count);
            }
            q.Clear();
            Assert.Empty(q);
            Assert.False(q.TryDequeue(out _));
        }
    }
}
