/*
 * A growable array-backed list that exposes its raw buffer. Count tracks how many leading slots
 * are in use, and the array may be longer. Add and Insert double the buffer, with a minimum of 32,
 * when it is full. Removals shift later items down and blank the freed slot. ToArray trims the
 * buffer to Count and returns that same array. Clear keeps the buffer, while Release drops it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace PriveRen
{
	// Fastlist 는 커스텀클래스 리스트로 IEnumerable 상속받지 않아서 읽기전용은 느림.
    public class FastList<T>
	{
        public delegate int CompareFunc(T left, T right);

        /// <summary>
        /// Only the first m_size slots are live; the slots after them hold stale or default values.
        /// </summary>
        private T[] m_buffer;
        private int m_size = 0;

		/// <summary>
		/// Expand the buffer size.
		/// </summary>

		void AllocateMore ()
		{
			// Doubles capacity with a floor of 32; for example, 40 becomes 80 and 10 becomes 32.
			T[] newList = (m_buffer != null) ? new T[Mathf.Max(m_buffer.Length << 1, 32)] : new T[32];
			if (m_buffer != null && m_size > 0) m_buffer.CopyTo(newList, 0);
			m_buffer = newList;
		}


        /// <summary>
        /// Trim the unnecessary memory, resizing the buffer to be of 'Length' size.
        /// </summary>
        void Trim ()
        {
            // An empty list loses its buffer entirely, so buffer returns null afterwards.
            if (m_size > 0)
            {
                if (m_size < m_buffer.Length)
                {
                    T[] newList = new T[m_size];
                    for (int i = 0; i < m_size; ++i) newList[i] = m_buffer[i];
                    m_buffer = newList;
                }
            }
            else
			{
				m_buffer = null;
			}
        }

        public FastList()
		{
		}

		public FastList(FastList<T> list)
		{
			// A null or empty source leaves this list with no buffer.
			if (list == null || list.Count <= 0)
			{
				return;
			}
			m_buffer = new T[list.Count];
			Array.Copy(list.m_buffer, m_buffer, list.Count);
			m_size = list.Count;
		}

		public FastList(IEnumerable<T> collection, int count)
		{
			if (count <= 0)
			{
				return;
			}
			// The buffer is sized by count, not by the enumeration, so the collection must yield
			// no more than count items or the write overruns the array.
			m_buffer = new T[count];
			IEnumerator<T> enumerator = collection.GetEnumerator();
			while (enumerator.MoveNext())
			{
				m_buffer[m_size++] = enumerator.Current;
			}
		}

		public FastList(T[] array)
		{
			if (array == null || array.Length <= 0)
			{
				return;
			}
			m_buffer = new T[array.Length];
			// Copies through the buffer property, which at this point returns the m_buffer just
			// allocated.
			array.CopyTo(buffer, 0);
			m_size = array.Length;
		}

		public FastList(int capacity)
		{
			if (capacity <= 0)
			{
				return;
			}
			// Only capacity is reserved; Count stays 0.
			m_buffer = new T[capacity];
		}

        /// <summary>
        /// For 'foreach' functionality.
        /// </summary>

        [System.Diagnostics.DebuggerHidden]
        [System.Diagnostics.DebuggerStepThrough]
        public IEnumerator<T> GetEnumerator()
        {
            // Yields only live slots, so foreach never sees stale entries past Count.
            if (m_buffer != null)
            {
                for (int i = 0; i < m_size; ++i)
                {
                    yield return m_buffer[i];
                }
            }
        }

        /// <summary>
        /// The backing array itself, not a copy; its Length can exceed Count, so callers must stop
        /// at Count.
        /// </summary>
        public T[] buffer
        {
            get
            {
                return m_buffer;
            }
        }

        //! Number of entries in the list.
        public int Count { get { return m_size; } }

        /// <summary>
        /// Indexer access.
        /// </summary>

        [System.Diagnostics.DebuggerHidden]
        public T this[int i]
        {
            // There is no check against Count, so indices between Count and the array length read
            // stale slots, and larger ones throw.
            get { return m_buffer[i]; }
            set { m_buffer[i] = value; }
        }

        /// <summary>
        /// Clear the array.
        /// </summary>

        public void Clear()
        {
            // Resets only the count; old references stay in the array until they are overwritten.
            m_size = 0;
        }

        /// <summary>
        /// Remove all references from the list.
        /// </summary>

        public void Release()
        {
            m_size = 0;
            m_buffer = null;
        }

        public void Add(T item)
        {
            if (m_buffer == null || m_size == m_buffer.Length) AllocateMore();
            m_buffer[m_size++] = item;
        }	

        public void Insert(int index, T item)
        {
            // Grows first, so the shift below always has room for one more slot.
            if (m_buffer == null || m_size == m_buffer.Length) AllocateMore();

            // A negative index, or one at or past Count, appends instead; Insert(5, x) on three
            // items puts x at index 3.
            if (index > -1 && index < m_size)
            {
                // Moves items from the end backward so that none is overwritten before it is
                // copied.
                for (int i = m_size; i > index; --i) m_buffer[i] = m_buffer[i - 1];
                m_buffer[index] = item;
                ++m_size;
            }
            else Add(item);
        }	

        /// <summary>
        /// Returns 'true' if the specified item is within the list.
        /// </summary>

        public bool Contains(T item)
        {
            if (m_buffer == null) return false;

            for (int i = 0; i < m_size; ++i)
                if (EqualityComparer<T>.Default.Equals(m_buffer[i], item)) return true;
            return false;
        }	

    	public int IndexOf (T item)
		{
			if (m_buffer == null) return -1;

			for (int i = 0; i < m_size; ++i)
				if (EqualityComparer<T>.Default.Equals(m_buffer[i], item)) return i;
			return -1;
		}
	
		public bool Remove(T item)
		{
			if (m_buffer != null)
			{
				// Removes only the first matching item.
				EqualityComparer<T> comp = EqualityComparer<T>.Default;

				for (int i = 0; i < m_size; ++i)
				{
					if (comp.Equals(m_buffer[i], item))
					{
						// Shifts the later items left one place and blanks the old last slot so it
						// keeps no reference.
						--m_size;
						m_buffer[i] = default(T);
						for (int b = i; b < m_size; ++b) m_buffer[b] = m_buffer[b + 1];
						m_buffer[m_size] = default(T);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Remove an item at the specified index.
		/// </summary>

		public void RemoveAt (int index)
		{
			if (m_buffer != null && index > -1 && index < m_size)
			{
				--m_size;
				m_buffer[index] = default(T);
				for (int b = index; b < m_size; ++b) m_buffer[b] = m_buffer[b + 1];
				m_buffer[m_size] = default(T);
			}
		}

		/// <summary>
		/// Search the FastList like you search a List.
		/// </summary>

		public T Find(Predicate<T> match)
		{
			if (buffer != null)
			{
				// Returns default(T) when nothing matches, which a caller cannot tell apart from a
				// matching default value.
				for (int i = 0; i < m_size; ++i) if (match(buffer[i])) return buffer[i];
			}
			return default(T);
		}

		/// <summary>
		/// Get the last entry and remove it from the list.
		/// </summary>

		public T Pop()
		{
			if (m_buffer != null && m_size != 0)
			{
				// Takes the last live item and blanks its slot; an empty list returns default(T).
				T val = m_buffer[--m_size];
				m_buffer[m_size] = default(T);
				return val;
			}
			return default(T);
		}

		/// <summary>
		/// Convert the list to an array.
		/// </summary>

		public T[] ToArray()
		{
			// Trims in place, so the returned array is this list's own buffer, or null when the
			// list is empty.
			Trim();
			return m_buffer;
		}

        /// <summary>
        /// Shuffle the list randomly.
        /// </summary>
        public void Shuffle()
        {
            // Swaps each slot with a random slot in the live range; the integer Random.Range
            // excludes its upper bound, so k stays below m_size.
            for (int i = 0; i < m_size; ++i)
            {
                int k = UnityEngine.Random.Range(0, m_size);
                T tmp = m_buffer[i];
                m_buffer[i] = m_buffer[k];
                m_buffer[k] = tmp;
            }
        }

        /// <summary>
        /// Sort the list using the specified sort comparison function.
        /// </summary>

        [System.Diagnostics.DebuggerHidden]
        [System.Diagnostics.DebuggerStepThrough]
        public void Sort(CompareFunc comparer)
        {
            // Bubble sort that repeats passes until a pass makes no swap, and it keeps equal items
            // in order because only strictly greater pairs swap. Before the first swap of a pass,
            // start follows one behind each in-order pair. For example, in-order pairs at 0, 1 and
            // 2 followed by a swap at 3 make the next pass begin at 1.
            int start = 0;
            // max is Count - 1 and never shrinks, so an empty or single-item list makes no
            // comparisons.
            int max = m_size - 1;
            bool changed = true;

            while (changed)
            {
                changed = false;

                for (int i = start; i < max; ++i)
                {
                    // Check to see if the item is out of order
                    if (comparer(m_buffer[i], m_buffer[i + 1]) > 0)
                    {
                        // Swap the two items
                        T temp = m_buffer[i];
                        m_buffer[i] = m_buffer[i + 1];
                        m_buffer[i + 1] = temp;
                        changed = true;
                    }
                    else if (!changed)
                    {
                        start = (i == 0) ? 0 : i - 1;
                    }
                }
            }
        }
    }
}
