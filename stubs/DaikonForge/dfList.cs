// Stand-in for Daikon Forge GUI's dfList<T>: a list over an array (Items) kept between uses, lists pooled with
// Obtain/Release, and ReleaseItems returning pooled items (IPoolable) to their own pools.
using System;
using System.Collections;
using System.Collections.Generic;

public interface IPoolable
{
	void Release();
}

public class dfList<T> : IEnumerable<T>
{
	static Queue<dfList<T>> pool = new Queue<dfList<T>>();

	T[] items;
	int count;

	public dfList() : this(16) { }
	public dfList(int capacity) { items = new T[capacity]; }

	public static dfList<T> Obtain() { return pool.Count > 0 ? pool.Dequeue() : new dfList<T>(); }

	public void Release()
	{
		Clear();
		pool.Enqueue(this);
	}

	public T[] Items { get { return items; } }
	public int Count { get { return count; } }

	public T this[int index]
	{
		get { if (index >= count) throw new IndexOutOfRangeException(); return items[index]; }
		set { if (index >= count) throw new IndexOutOfRangeException(); items[index] = value; }
	}

	public void EnsureCapacity(int size)
	{
		if (items.Length < size) Array.Resize(ref items, Math.Max(size, items.Length * 2));
	}

	public void Add(T item)
	{
		EnsureCapacity(count + 1);
		items[count++] = item;
	}

	public void Clear()
	{
		Array.Clear(items, 0, count);
		count = 0;
	}

	public void ReleaseItems()
	{
		for (int i = 0; i < count; ++i)
			if (items[i] is IPoolable) ((IPoolable)items[i]).Release();
		Clear();
	}

	public dfList<T> Clone()
	{
		var copy = new dfList<T>(Math.Max(count, 1));
		Array.Copy(items, copy.items, count);
		copy.count = count;
		return copy;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < count; ++i) yield return items[i];
	}

	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
}
