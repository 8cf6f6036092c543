// Stand-in for NGUI's BetterList<T> (NGUI not available here): a growable array whose buffer and size are open.
using System;
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	public T[] buffer;
	public int size = 0;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; ++i)
		{
			yield return buffer[i];
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	private void Grow()
	{
		T[] newList = new T[buffer == null ? 32 : Math.Max(buffer.Length * 2, 32)];
		if (buffer != null && size > 0)
		{
			Array.Copy(buffer, newList, size);
		}
		buffer = newList;
	}

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length)
		{
			Grow();
		}
		buffer[size++] = item;
	}

	public void Insert(int index, T item)
	{
		if (index < 0 || index >= size)
		{
			Add(item);
			return;
		}
		if (size == buffer.Length)
		{
			Grow();
		}
		Array.Copy(buffer, index, buffer, index + 1, size - index);
		buffer[index] = item;
		++size;
	}

	public int IndexOf(T item)
	{
		return buffer == null ? -1 : Array.IndexOf(buffer, item, 0, size);
	}

	public bool Contains(T item)
	{
		return IndexOf(item) >= 0;
	}

	public bool Remove(T item)
	{
		int index = IndexOf(item);
		if (index < 0)
		{
			return false;
		}
		RemoveAt(index);
		return true;
	}

	public void RemoveAt(int index)
	{
		if (index < 0 || index >= size)
		{
			return;
		}
		--size;
		Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	/// <summary>
	/// Empties the list but keeps the buffer, as the CSV reader reuses one list per row.
	/// </summary>
	public void Clear()
	{
		if (buffer != null)
		{
			Array.Clear(buffer, 0, size);
		}
		size = 0;
	}

	public T[] ToArray()
	{
		T[] result = new T[size];
		if (size > 0)
		{
			Array.Copy(buffer, result, size);
		}
		return result;
	}
}
