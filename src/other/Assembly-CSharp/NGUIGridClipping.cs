using System.Collections.Generic;
using UnityEngine;

// Grid for long scroll lists (in the manner of UIGrid): lays its children out in cells, one column by default.
public class NGUIGridClipping : MonoBehaviour
{
	public enum Arrangement {
		Horizontal,
		Vertical,
	}

	public Arrangement	arrangement = Arrangement.Vertical;
	public int			maxPerLine = 0;
	public float		cellWidth = 200f;
	public float		cellHeight = 200f;
	public bool			sorted = true;
	public bool			hideInactive = true;
	public bool			repositionNow = false;

	private List<Transform>	_items = new List<Transform>();
	private bool		_initialized = false;

	void Start()
	{
		if( ! _initialized ) {
			Initialize( true );
		}
	}

	void Update()
	{
		if( repositionNow ) {
			Reposition();
		}
	}

	// takes the current children as the list items; reposition lays them out again
	public void Initialize( bool reposition )
	{
		_initialized = true;
		CollectItems();
		if( reposition ) {
			Reposition();
		}
	}

	// forgets the items (the caller has destroyed them)
	public void Reset()
	{
		_items.Clear();
		repositionNow = false;
	}

	public void Reposition()
	{
		repositionNow = false;
		CollectItems();

		int x = 0;
		int y = 0;
		foreach( Transform t in _items ) {
			if( hideInactive && ! t.gameObject.activeSelf ) {
				continue;
			}
			float depth = t.localPosition.z;
			if( arrangement == Arrangement.Horizontal ) {
				t.localPosition = new Vector3( cellWidth * x, -cellHeight * y, depth );
			}
			else {
				t.localPosition = new Vector3( cellWidth * y, -cellHeight * x, depth );
			}

			if( ++x >= maxPerLine && maxPerLine > 0 ) {
				x = 0;
				++y;
			}
		}
	}

	private void CollectItems()
	{
		_items.Clear();
		Transform myTrans = transform;
		for( int i = 0 ; i < myTrans.childCount ; ++i ) {
			Transform child = myTrans.GetChild( i );
			if( child != null ) {
				_items.Add( child );
			}
		}
		if( sorted ) {
			_items.Sort( ( a, b ) => string.CompareOrdinal( a.name, b.name ) );
		}
	}
}
