using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The game's list: a List&lt;T&gt; with the extras of the old BetterList it replaced. It can
/// grow by a fixed step (pools), be reserved ahead of a batch of adds, hand out its storage at
/// full capacity, be released, and sort stably with a CompareFunc.
/// </summary>
public class ELNERO_List<T> : List<T>
{
	public delegate int CompareFunc(T left, T right);

	/// <summary>
	/// When above 0 a full list grows by this many slots instead of doubling.
	/// </summary>
	private int growBy;

	public ELNERO_List()
	{
	}

	public ELNERO_List(int capacity) : base(capacity)
	{
	}

	public ELNERO_List(int capacity, int growBy) : base(capacity)
	{
		this.growBy = growBy;
	}

	public ELNERO_List(IEnumerable<T> collection) : base(collection)
	{
	}

	public new void Add(T item)
	{
		if (growBy > 0 && Count == Capacity) {
			Capacity = Count + growBy;
		}
		base.Add(item);
	}

	/// <summary>
	/// Makes room for count more items, so a batch of adds does not reallocate on the way.
	/// </summary>
	public void Reserve(int count)
	{
		if (Count + count > Capacity) {
			Capacity = Count + count;
		}
	}

	/// <summary>
	/// Empties the list and gives its storage back.
	/// </summary>
	public void Release()
	{
		Clear();
		Capacity = 0;
	}

	/// <summary>
	/// The items in an array as long as the capacity; the slots past Count hold default values,
	/// so callers pass Count along with it.
	/// </summary>
	public T[] ToArrayFullSize()
	{
		T[] array = new T[Capacity];
		CopyTo(array, 0);
		return array;
	}

	/// <summary>
	/// Stable sort: items that compare equal keep their order.
	/// </summary>
	public void Sort(CompareFunc comparer)
	{
		Comparer<T> order = Comparer<T>.Create(new Comparison<T>(comparer));
		T[] sorted = this.OrderBy(item => item, order).ToArray();
		for (int i = 0; i < sorted.Length; i++) {
			this[i] = sorted[i];
		}
	}

	public new ELNERO_List<T> FindAll(Predicate<T> match)
	{
		ELNERO_List<T> found = new ELNERO_List<T>();
		for (int i = 0; i < Count; i++) {
			if (match(this[i])) {
				found.Add(this[i]);
			}
		}
		return found;
	}

	public new ELNERO_List<T> GetRange(int index, int count)
	{
		return new ELNERO_List<T>(base.GetRange(index, count));
	}
}
