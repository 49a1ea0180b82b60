/*
 * Pairs a grid node ID with a search cost so open-list entries can be ordered, and is pooled
 * through Reset and ClearAll, which toggle isInPoolUnused. Both CompareTo and SortOnFvalue order
 * by the integer F, ascending, and Fv plays no part in either comparison.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PathGridNodeSearch : System.IComparable<PathGridNodeSearch>
{
	private int id;
	
	// f = g + h
	public int F;
	public float Fv;

	public bool isInPoolUnused = true;


	public PathGridNodeSearch(int i, int f)
	{
		id = i;
		this.F = f;

		isInPoolUnused = false;
	}

	public PathGridNodeSearch(int i, float f)
	{
		id = i;
		this.Fv = f;
		
		isInPoolUnused = false;
	}

	public int ID
	{
		get { return id; }
		private set { id = value; }
	}

	public int CompareTo(PathGridNodeSearch b)
	{
		return this.F.CompareTo(b.F);
	}

	public void ClearAll()
	{
		id = 0;
		F = 0;
		Fv = 0;

		isInPoolUnused = true;
	}

	public void Reset(int i, int f)
	{
		id = i;
		this.F = f;
		
		isInPoolUnused = false;
	}
	
	public void Reset(int i, float f)
	{
		id = i;
		this.Fv = f;
		
		isInPoolUnused = false;
	}
}

//sorting function, ascending order
public class SortOnFvalue : IComparer<PathGridNodeSearch>
{
	public int Compare(PathGridNodeSearch a, PathGridNodeSearch b)		
	{
		if(a.F > b.F) {
			return 1;
		}
		else if(a.F < b.F) {
			return -1;
		}
		else {
			return 0;
		}
	}
}
