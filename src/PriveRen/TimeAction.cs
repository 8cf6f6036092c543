/*
 * Two growable arrays of time-stamped entries, one holding callbacks and one holding values of any
 * type. Entries are appended with Add and put in ascending time order with Sort. They are then
 * consumed from the head: Time and Fire or Value read the head entry, and Next moves past it.
 * First resets only the read position, and Clear empties the queue so it can be refilled.
 */
using System;
using System.Collections.Generic;

namespace PriveRen
{
    public class TimeAction
    {
        public TimeAction()
        {
            this.m_buffer = new ActionData[_MinimumGrow];
            this.m_head = 0;
            this.m_size = 0;
        }

        /// <summary>
        /// A capacity of 0 is allowed; the first Add then grows the buffer to four slots.
        /// </summary>
        public TimeAction(int capacity)
        {
            if (capacity < 0)
                throw new ArgumentOutOfRangeException("capacity", "ArgumentOutOfRange_NeedNonNegNum");
            this.m_buffer = new ActionData[capacity];
            this.m_head = 0;
            this.m_size = 0;
        }

        /// <summary>
        /// Reads the head slot with no emptiness check: on an empty queue it returns leftover or
        /// default data, or throws when the buffer has no slots.
        /// </summary>
        public float Time { get { return this.m_buffer[m_head].time; } }

        public System.Action Fire { get { return this.m_buffer[m_head].callback; } }

        public int Count { get { return this.m_size; } }

        public void First()
        {
            this.m_head = 0;
        }

        /// <summary>
        /// Returns false once Count reaches 0. The consumed callback is set to null, so the queue
        /// stops holding a reference to the delegate and its target.
        /// </summary>
        public bool Next()
        {
            if (this.m_size == 0)
            {
                return false;
            }
            this.m_buffer[this.m_head].callback = null;
            this.m_head = this.m_head + 1;
            this.m_size = this.m_size - 1;
            return true;
        }

        /// <summary>
        /// Writes just past the last live entry, growing the buffer first when it is full.
        /// </summary>
        public void Add(float time, System.Action callback)
        {
            if (this.m_head + this.m_size == this.m_buffer.Length)
            {
                this.AllocateMore();
            }
            this.m_buffer[this.m_head + this.m_size].time = time;
            this.m_buffer[this.m_head + this.m_size].callback = callback;
            this.m_size = this.m_size + 1;
        }

        public void Clear()
        {
            int end = this.m_head + this.m_size;
            while (this.m_head < end)
            {
                this.m_buffer[this.m_head].time = 0;
                this.m_buffer[this.m_head].callback = null;
                this.m_head = this.m_head + 1;
            }
            this.m_head = 0;
            this.m_size = 0;
        }

        /// <summary>
        /// Doubles the capacity with a floor of four, so 0 becomes 4 and 4 becomes 8, then copies
        /// the whole old buffer.
        /// </summary>
        private void AllocateMore()
        {
            ActionData[] newBuffer = new ActionData[Math.Max(this.m_buffer.Length << 1, _MinimumGrow)];
            if (this.m_size > 0)
                this.m_buffer.CopyTo(newBuffer, 0);
            this.m_buffer = newBuffer;
        }

        /// <summary>
        /// Bubble sort over the m_size live entries by ascending time. Only a strictly greater
        /// time causes a swap, so equal times keep their insertion order. For times 3, 1, 2 the
        /// first pass gives 1, 3, 2 and then 1, 2, 3, and a second pass with no swaps ends the
        /// loop.
        /// </summary>
        public void Sort()
        {
            int start = this.m_head;
            int stop = this.m_head + this.m_size - 1;

            bool swapped = true;
            while (swapped)
            {
                swapped = false;
                for (int i = start; i < stop; ++i)
                {
                    if (this.m_buffer[i].time.CompareTo(this.m_buffer[i + 1].time) > 0)
                    {
                        ActionData temp = this.m_buffer[i];
                        this.m_buffer[i] = this.m_buffer[i + 1];
                        this.m_buffer[i + 1] = temp;
                        swapped = true;
                    }
                    else if (!swapped)
                    {
                        // Until the first swap of a pass, start trails the scan by one, so the
                        // next pass begins near the end of the ordered prefix instead of at the
                        // head.
                        start = i == this.m_head ? this.m_head : i - 1;
                    }
                }
            }
        }

        private ActionData[] m_buffer;
        private int m_head;
        private int m_size;
        private const int _MinimumGrow = 4;

        private struct ActionData
        {
            public float time;
            public System.Action callback;

            public int CompareTo(ActionData other)
            {
                return time.CompareTo(other.time);
            }
        }
    }

    /// <summary>
    /// Same layout, growth and sorting as TimeAction, but each entry carries a value instead of a
    /// callback.
    /// </summary>
    public class TimeList<TValue>
    {
        public TimeList()
        {
            this.m_buffer = new ValueData[_MinimumGrow];
            this.m_head = 0;
            this.m_size = 0;
        }

        public TimeList(int capacity)
        {
            if (capacity < 0)
                throw new ArgumentOutOfRangeException("capacity", "ArgumentOutOfRange_NeedNonNegNum");
            this.m_buffer = new ValueData[capacity];
            this.m_head = 0;
            this.m_size = 0;
        }

        public float Time { get { return this.m_buffer[m_head].time; } }

        public TValue Value { get { return this.m_buffer[m_head].value; } }

        public int Count { get { return this.m_size; } }

        public void First()
        {
            this.m_head = 0;
        }

        /// <summary>
        /// Unlike TimeAction.Next, the passed slot keeps its value, so that value stays referenced
        /// until it is overwritten.
        /// </summary>
        public bool Next()
        {
            if (this.m_size == 0)
            {
                return false;
            }
            this.m_head = this.m_head + 1;
            this.m_size = this.m_size - 1;
            return true;
        }


        public void Add(float time, TValue value)
        {
            if (this.m_head + this.m_size == this.m_buffer.Length)
            {
                this.AllocateMore();
            }
            this.m_buffer[this.m_head + this.m_size].time = time;
            this.m_buffer[this.m_head + this.m_size].value = value;
            this.m_size = this.m_size + 1;
        }

        /// <summary>
        /// Resets only the counters; old values stay in the buffer until later Adds overwrite them.
        /// </summary>
        public void Clear()
        {
            this.m_head = 0;
            this.m_size = 0;
        }

        private void AllocateMore()
        {
            ValueData[] newBuffer = new ValueData[Math.Max(this.m_buffer.Length << 1, _MinimumGrow)];
            if (this.m_size > 0)
                this.m_buffer.CopyTo(newBuffer, 0);
            this.m_buffer = newBuffer;
        }

        public void Sort()
        {
            int start = this.m_head;
            int stop = this.m_head + this.m_size - 1;

            bool swapped = true;
            while (swapped)
            {
                swapped = false;
                for (int i = start; i < stop; ++i)
                {
                    if (this.m_buffer[i].time.CompareTo(this.m_buffer[i + 1].time) > 0)
                    {
                        ValueData temp = this.m_buffer[i];
                        this.m_buffer[i] = this.m_buffer[i + 1];
                        this.m_buffer[i + 1] = temp;
                        swapped = true;
                    }
                    else if (!swapped)
                    {
                        start = i == this.m_head ? this.m_head : i - 1;
                    }
                }
        }
        }

        private ValueData[] m_buffer;
        private int m_head;
        private int m_size;
        private const int _MinimumGrow = 4;

        private struct ValueData
        {
            public float time;
            public TValue value;

            public int CompareTo(ValueData other)
            {
                return time.CompareTo(other.time);
            }
        }
    }
}
