/*
 * Union-find over dense integer ids, using union by rank with path compression in Find. Ids are
 * list indices handed out by MakeSet.
 */
using System.Collections.Generic;


public class MergeFind
{
	public const int Undefined = -1;
	
	private List<int> _parent = new List<int>();
	private List<int> _rank = new List<int>();

	public MergeFind() { }

	public int Count { get { return _parent.Count; } }

	public void Clear()
	{
		_parent.Clear();
		_rank.Clear();
	}
	
	/// <summary>
	/// The new set is its own parent, with rank 0, and its id is the previous Count.
	/// </summary>
	public int MakeSet()
	{
		int ix = _parent.Count;
		_rank.Add(0);
		_parent.Add(ix);
		return ix;
	}

	// join
	public void Join(int x, int y)
	{
		int xx = Find(x);
		int yy = Find(y);

		if (xx == yy)
			return;

		// Example: joining fresh sets 0 and 1 makes 0 the root with rank 1. Joining 2 next
		// attaches it under 0, because rank 0 is less than rank 1.
		if (_rank[xx] < _rank[yy])
			_parent[xx] = yy;
		else if (_rank[xx] > _rank[yy])
			_parent[yy] = xx;
		else
		{
			_parent[yy] = xx;
			_rank[xx] += 1;
		}
	}


	// find representative of s
	public int Find(int s)
	{
		// An out-of-range id returns Undefined (-1) instead of throwing.
		if ( s < 0 || s >= _parent.Count )
			return Undefined;
		
        if (_parent[s] != s)
		{
			// Path compression points s straight at the root found by recursion.
			_parent[s] = Find(_parent[s]);
		}
		return _parent[s];
	}
}
