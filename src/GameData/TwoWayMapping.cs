using System;
using System.Collections.Generic;

namespace GameData
{
	/// <summary>
	/// Class to map from object of type T1 to object of type T2 and back again. Instead of using casts and using the underlying value as a representation; we create the object here.
	/// </summary>
	public class TwoWayMapping<T1, T2>
	{
		#region Members
		
		/// <summary>
		/// The A1 array. Index representation for T1 objects.
		/// </summary>
		private T1[] mA1;
		
		/// <summary>
		/// The A2 array. Index representation for T2 objects.
		/// </summary>
		private T2[] mA2;
		
		#endregion //Members
		
		#region Constructor and associates
		/// <summary>
		/// Initializes a new instance of the <see cref="TwoWayMapping{T1,T2}"/> class.
		/// </summary>
		/// <param name="a1">The a1.</param>
		/// <param name="a2">The a2.</param>
		public TwoWayMapping(T1[] a1, T2[] a2)
		{
			// On null or mismatched input both arrays stay null, so a later lookup gets -1 from
			// Array.IndexOf only if it tolerates null; callers must pass equal-length arrays.
			if ((null == a1) || (null == a2))
			{
				UnityEngine.Debug.Log("a1 or a2 is null.");
				return;
			}
			if (a1.Length != a2.Length)
			{
				UnityEngine.Debug.LogError(string.Format("a1.Length ({0}) != a2.Length ({1})", a1.Length, a2.Length));
				return;
			}
			
			// The arrays are kept by reference, so changing the caller's array afterwards changes
			// the mapping.
			mA1 = a1;
			mA2 = a2;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TwoWayMapping{T1,T2}"/> class.
		/// </summary>
		/// <param name="l1">The l1.</param>
		/// <param name="l2">The l2.</param>
		public TwoWayMapping(IList<T1> l1, IList<T2> l2)
		{
			if ((null == l1) || (null == l2))
			{
				UnityEngine.Debug.Log("l1 or l2 is null.");
				return;
			}
			if (l1.Count != l2.Count)
			{
				UnityEngine.Debug.LogError(string.Format("l1.Count ({0}) != l2.Count ({1})", l1.Count, l2.Count));
				return;
			}
			
			// The list constructor copies into fresh arrays, so later changes to the lists don't
			// affect the mapping.
			mA1 = new T1[l1.Count];
			l1.CopyTo(mA1, 0);
			
			mA2 = new T2[l2.Count];
			l2.CopyTo(mA2, 0);
		}
		#endregion //Constructor
		
		/// <summary>
		/// Determines the A object by finding its array corresponding to the position of the B object.
		/// </summary>
		/// <returns>
		/// The a from b.
		/// </returns>
		/// <param name='b'>
		/// B.
		/// </param>
		public T1 AFromB(T2 b)
		{
			// Linear search by position: entry i of the first array pairs with entry i of the
			// second. With duplicates the first match wins.
			int i = Array.IndexOf<T2>(mA2, b);
			
			if (i >= 0)
			{
				return mA1[i];
			}
			else
			{
				// A missing key logs an error and returns default(T1), e.g. '\0' for char or null
				// for string, which callers can't tell from a real value.
				UnityEngine.Debug.LogError(b.ToString() + " not found.");
				return default(T1);
			}
		}
		
		/// <summary>
		/// Determines the B object by finding its array corresponding to the position of the A object.
		/// </summary>
		/// <returns>
		/// The from a.
		/// </returns>
		/// <param name='a'>
		/// If set to <c>true</c> a.
		/// </param>
		public T2 BFromA(T1 a)
		{
			// Same positional lookup in the other direction; the cost grows with the table length.
			int i = Array.IndexOf<T1>(mA1, a);

			if (i >= 0)
			{
				return mA2[i];
			}
			else
			{
				UnityEngine.Debug.LogError(a.ToString() + " not found.");
				return default(T2);
			}
		}
	}
}
