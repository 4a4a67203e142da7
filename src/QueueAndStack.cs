/*
 * Fixed-size circular buffer filled at either end and read from the start, so it works as a queue
 * or a stack. When full, adding at the end drops the item at the start, and adding at the start
 * drops the item at the end. Public operations lock one private object, which Lock exposes for
 * holding across calls; the enumerator reads the fields directly without locking.
 */
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace Solrovia.Utilities
{
    public class QueueAndStack<T> : IEnumerable<T>
    {
        private readonly object sync = new object();
        internal readonly int size;
        internal T[] data;
        /// <summary>
        /// startIndex is the first item and endIndex one past the last, and endIndex may equal size
        /// until the next EnqueueAtEnd wraps it; equal indices mean empty or full, which IsEmpty
        /// tells apart.
        /// </summary>
        internal int startIndex;
        internal int endIndex;

        public QueueAndStack(int size)
        {
            this.size = size;
            clear();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return new QueueAndStackEnumerator<T>(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<T>)this).GetEnumerator();
        }

        public void EnqueueAtEnd(T item)
        {
            lock (sync)
            {
                // Wrapping comes before the write, so an endIndex left at size writes to slot 0.
                roll(ref endIndex); //move to the begining of the queue if we work with circle and we reach the end

                data[endIndex] = item;

                if (IsEmpty)
                {
                    endIndex++;
                }
                else
                {
                    // End meeting start here means the buffer was full and the oldest item was
                    // overwritten, so start moves on: size 3 holding a,b,c takes d over a, start
                    // becomes 1, order b,c,d.
                    if (endIndex == startIndex)
                    {
                        startIndex++;
                        roll(ref startIndex); //move to the begining of the queue if we work with circle and we reach the end
                        endIndex++;
                    }
                    else
                    {
                        endIndex++;
                    }
                }
                IsEmpty = false;
            }
        }

        public void EnqueueAtStart(T item)
        {
            lock (sync)
            {
                // On an empty buffer start steps back and end sits one past it; from start 0 this
                // gives start size-1, end size.
                if (IsEmpty)
                {
                    rollbackStartIndex();
                    endIndex = startIndex + 1;
                }
                else if (startAndEndAreEqual())
                {
                    // When full, the new start slot is the last item's slot: size 3 holding a,b,c
                    // at start 0 becomes x,a,b with start and end both 2; a start of 0 leaves end
                    // at size, since the enumerator never meets an end of 0.
                    rollbackStartIndex();
                    endIndex = startIndex == 0 ? size : startIndex;
                }
                else
                {
                    rollbackStartIndex();
                }
                data[startIndex] = item;
                IsEmpty = false;
            }
        }

        /// <summary>
        /// Dequeuing the head of the queue/stack so that if an object of the same type replaces it the ordering rule is maintained.
        /// </summary>        
        public bool TryDequeue(out T item)
        {
            lock (sync)
            {
                if (IsEmpty)
                {
                    item = default(T);
                    return false;
                }

                item = data[startIndex];
                // The slot is cleared so the buffer holds no reference to the removed item.
                data[startIndex] = default(T);
                startIndex++;
                roll(ref startIndex); //move to the begining of the queue if we work with circle and we reach the end

                IsEmpty = startIndex == endIndex || (startIndex == 0 && endIndex == size); //we are empty if startIndex == endIndex or if startIndex is 0 (and wasn't empty) and endIndex is size
                return true;
            }
        }

        /// <summary>
        /// Peeking the head of the queue/stack.
        /// </summary>        
        public bool TryPeek(out T item)
        {
            lock (sync)
            {
                if (IsEmpty)
                {
                    item = default(T);
                    return false;
                }

                item = data[startIndex];
                return true;
            }
        }

        public bool IsEmpty { get; private set; }
        public int Count
        {
            get
            {
                lock (sync)
                {
                    if (IsEmpty)
                        return 0;

                    if (endIndex > startIndex)
                        return endIndex - startIndex;

                    if (endIndex == startIndex)
                        return size;

                    // Wrapped case: size 5, start 3, end 1 gives 5 - 2 = 3 items in slots 3, 4 and
                    // 0.
                    return size - (startIndex - endIndex);
                }
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                clear();
            }
        }

        /// <summary>
        /// Monitor is re-entrant, so other methods still work while this lock is held; dispose the
        /// result on the same thread.
        /// </summary>
        public DisposableAction Lock()
        {
            Monitor.Enter(sync);
            return new DisposableAction(() => Monitor.Exit(sync));
        }

        private void roll(ref int index)
        {
            if (index == size)
                index = 0;
        }

        private void rollbackStartIndex()
        {
            if (startIndex == 0)
                startIndex = size - 1;
            else
                startIndex--;
        }

        private bool startAndEndAreEqual()
        {
            return (startIndex == endIndex) || (startIndex == 0 && endIndex == size);
        }

        private void clear()
        {
            data = new T[size];
            startIndex = 0;
            endIndex = 0;
            IsEmpty = true;
        }
    }

    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class QueueAndStackEnumerator<T> : IEnumerator<T>
    {
        private enum State
        {
            BeforeStart = 1,
            Normal = 2,
            AfterEnd = 3
        }

        private readonly QueueAndStack<T> host;
        private State state;
        private int curIndex;

        public QueueAndStackEnumerator(QueueAndStack<T> host)
        {
            this.host = host;
            this.curIndex = this.host.startIndex;
            Reset();
        }

        /// <summary>
        /// Outside the Normal state Current is the default value.
        /// </summary>
        public T Current => state == State.Normal ? host.data[curIndex] : default(T);

        object IEnumerator.Current => Current;

        public bool MoveNext()
        {
            if (host.IsEmpty)
            {
                return false;
            }

            if (state == State.BeforeStart)
            {
                state = State.Normal;
                curIndex = host.startIndex;
            }
            else if (state != State.AfterEnd)
            {
                // The end check comes before the wrap, so an endIndex of size ends the walk; a
                // full buffer of size 3 with start and end both 1 visits slots 1, 2 and 0.
                if (++curIndex == host.endIndex)
                    state = State.AfterEnd;
                else if (curIndex == host.size)
                    curIndex = 0;
            }

            return state == State.Normal;
        }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
        }

        public void Reset()
        {
            state = State.BeforeStart;
        }
    }
}
