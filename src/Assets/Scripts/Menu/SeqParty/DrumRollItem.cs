/*
 * Holds the label text and index of one drum entry and passes NGUI's OnClick to its DrumRoll,
 * which colours the snapped item white and the others gray through SetSnapped.
 */
using UnityEngine;

// One item of a DrumRoll.
public class DrumRollItem : MonoBehaviour
{
	public UILabel		_label;

	private DrumRoll	_drumRoll;
	private int			_index;
	private string		_text;

	public void Initialize( DrumRoll drumRoll, int index, string text )
	{
		_drumRoll = drumRoll;
		_index = index;
		SetText( text );
	}

	public void SetText( string text )
	{
		_text = text;
		_label.text = text;
	}

	public void SetSnapped( bool snapped )
	{
		_label.color = snapped ? Color.white : Color.gray;
	}

	public int GetIndex()
	{
		return _index;
	}

	public string GetText()
	{
		return _text;
	}

	void OnClick()
	{
		if( _drumRoll != null ) {
			_drumRoll.OnItemClick( this );
		}
	}
}
