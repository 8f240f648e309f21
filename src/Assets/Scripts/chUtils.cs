/*
 * Holds a mutable two-value pair and a comparer that orders character-and-float pairs by their
 * float, smallest first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace chUtils
{
	/// <summary>
	/// The Chara and Length properties read and write the two stored values with no checks.
	/// </summary>
	public class Pair<K, V>
	{
	    private K chr;
	    private V len;
	    public Pair(K k, V v)
	    {
			chr = k;
			len = v;
		}
		
		public K Chara {
			get { return chr; }
			set { chr = value; }
			}
		
		
		public V Length {
			get { return len; }
			set { len = value; }
			}

	}

	public class CompareFindList : IComparer<Pair<CharaBehavior,float>>
	{
	      /// <summary>
	      /// Example: lengths 1.5 and 3.0 give -1, so 1.5 sorts first; equal lengths give 0.
	      /// </summary>
	      public int Compare(Pair<CharaBehavior,float> x, Pair<CharaBehavior,float> y)
	      {
	        Pair<CharaBehavior,float> oa = x;
	        Pair<CharaBehavior,float> ob = y;
	
	            if(oa.Length == ob.Length){
	              return 0;
	            }else if(oa.Length > ob.Length){
	              return 1;
	            }else{
	              return -1;
	            }
	      }
	}
}
