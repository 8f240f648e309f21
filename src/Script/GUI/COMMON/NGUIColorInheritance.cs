using UnityEngine;

// While enabled, the widgets in _targets take the colour of _source (e.g. a greyed-out list item greys its icons).
public class NGUIColorInheritance : MonoBehaviour
{
	public UISprite		_source;
	public UISprite[]	_targets = new UISprite[0];
	public UILabel[]	_labelTargets = new UILabel[0];

	void LateUpdate()
	{
		if( _source == null ) {
			return;
		}
		Color color = _source.color;
		foreach( UISprite sprite in _targets ) {
			if( sprite != null ) {
				sprite.color = color;
			}
		}
		foreach( UILabel label in _labelTargets ) {
			if( label != null ) {
				label.color = color;
			}
		}
	}
}
