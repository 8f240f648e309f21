/*
 * Shows a list of strings as a vertical drum of DrumRollItem children under _nullItems. The items
 * are placed so the snapped item sits at the middle and the others stack by _itemHeight. Taps come
 * in through OnItemClick: a tap on another item snaps to it and raises changeIndexCallback, and a
 * tap on the snapped item sends the decided item to the target by message. Initialize must run
 * before use; it rebuilds the items and shows the drum at the start index.
 */
using System.Collections.Generic;
using UnityEngine;

// A vertical drum of text items: tapping an item snaps the drum to it, tapping the snapped item decides it.
public class DrumRoll : MonoBehaviour
{
	private static readonly string _defaultItemPrefab = "2D/Prefab/Party/DrumRollItem";

	public Transform	_nullItems;
	public float		_itemHeight = 60f;

	// (drum, item now in the middle)
	public System.Action<DrumRoll, DrumRollItem> changeIndexCallback;

	private List<DrumRollItem>	_items = new List<DrumRollItem>();
	private GameObject	_target;
	private string		_function;
	private int			_snappedIdx;
	private bool		_isShown;

	public void Initialize( List<string> texts, int startIdx, GameObject target, string function )
	{
		Initialize( texts, startIdx, target, function, _defaultItemPrefab );
	}

	// target.SendMessage(function, DrumRollItem) when an item is decided
	public void Initialize( List<string> texts, int startIdx, GameObject target, string function, string itemPrefabPath )
	{
		_target = target;
		_function = function;

		// Items from an earlier Initialize are destroyed, so calling it again replaces the list
		// rather than adding to it.
		foreach( DrumRollItem item in _items ) {
			if( item != null ) {
				Destroy( item.gameObject );
			}
		}
		_items.Clear();

		GameObject prefab = Resources.Load( itemPrefabPath ) as GameObject;
		for( int i = 0 ; i < texts.Count ; ++i ) {
			GameObject obj = NGUITools.AddChild( _nullItems.gameObject, prefab );
			obj.name = string.Format( "DrumRollItem_{0:D2}", i );
			DrumRollItem item = obj.GetComponent<DrumRollItem>();
			item.Initialize( this, i, texts[i] );
			_items.Add( item );
		}
		BringIn( startIdx );
	}

	public void SetItemText( int index, string text )
	{
		if( index >= 0 && index < _items.Count ) {
			_items[index].SetText( text );
		}
	}

	public void BringIn()
	{
		BringIn( _snappedIdx );
	}

	public void BringIn( int index )
	{
		gameObject.SetActive( true );
		_isShown = true;
		// notify is false here, so showing the drum never raises changeIndexCallback; only a tap
		// on another item does.
		Snap( index, false );
	}

	public void Dismiss( bool destroy )
	{
		_isShown = false;
		if( destroy ) {
			Destroy( gameObject );
		}
		else {
			// The items and the snapped index are kept, so BringIn() with no argument shows the
			// same item again.
			gameObject.SetActive( false );
		}
	}

	public DrumRollItem GetSnappedItem()
	{
		if( _snappedIdx < 0 || _snappedIdx >= _items.Count ) {
			return null;
		}
		return _items[_snappedIdx];
	}

	// from DrumRollItem
	public void OnItemClick( DrumRollItem item )
	{
		if( ! _isShown ) {
			return;
		}
		if( item.GetIndex() != _snappedIdx ) {
			SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
			Snap( item.GetIndex(), true );
			return;
		}
		Decide();
	}

	private void OnClickOK()
	{
		if( _isShown ) {
			Decide();
		}
	}

	private void Decide()
	{
		DrumRollItem item = GetSnappedItem();
		if( item != null && _target != null && ! string.IsNullOrEmpty( _function ) ) {
			_target.SendMessage( _function, item );
		}
	}

	private void Snap( int index, bool notify )
	{
		// With no items the index is set to 0, which GetSnappedItem still treats as out of range,
		// so it answers null.
		if( _items.Count == 0 ) {
			_snappedIdx = 0;
			return;
		}
		_snappedIdx = Mathf.Clamp( index, 0, _items.Count - 1 );
		for( int i = 0 ; i < _items.Count ; ++i ) {
			// Item i sits (snapped - i) item heights above the middle: with snapped 2 and height
			// 60, item 0 is at y 120, item 2 at 0 and item 4 at -120.
			_items[i].transform.localPosition = new Vector3( 0f, ( _snappedIdx - i ) * _itemHeight, 0f );
			_items[i].SetSnapped( i == _snappedIdx );
		}
		if( notify && changeIndexCallback != null ) {
			changeIndexCallback( this, _items[_snappedIdx] );
		}
	}
}
