/*
 * A small super-soul select panel that slides in and out with its own tween, next to the raid boss
 * window that creates it. Initialize stores the object that receives the "SelectSuperSoul" message
 * and sets the title from the bonus. EnableButton lets that owner lock or unlock the button. A
 * finished backward tween deactivates the panel.
 */
using UnityEngine;

public class PanelSelectSuperGuts : MonoBehaviour
{
	public UILabel	_txtTitle;
	public UIButton	_btnSelect;
	public UITweener	_tweener;
	
	private GameObject	_seqObj;
	private bool		_decided;
	
	// -------------------------------------------------- 初期化
	void Awake()
	{
		_tweener.eventReceiver = gameObject; _tweener.callWhenFinished = "TweenEventReceiver";	// the prefab's tween hand-over
		// Starts reversed and inactive, so the first BringIn plays it forward.
		_tweener.Play( false );
		_tweener.gameObject.SetActive( false );
		_decided = false;
	}
	
	public void Initialize( GameObject seqObj, float bonusVal )
	{
		_seqObj = seqObj;
		_txtTitle.text = Text.Get( "PanelSelectSuperGuts_742" ) + bonusVal.ToString() + Text.Get( "PanelSelectSuperGuts_743" );
	}
	
	// -------------------------------------------------- 演出
	public void BringIn()
	{
		_tweener.gameObject.SetActive( true );
		_btnSelect.isEnabled = true;
		_decided = false;
		_tweener.Play( true );
	}
	
	public void Dismiss()
	{
		_tweener.Play( false );
	}
	
	
	// -------------------------------------------------- 操作
	public void EnableButton( bool enable )
	{
		_btnSelect.isEnabled = enable;
		// Disabling also marks it decided, so OnSelect ignores presses until it is enabled again.
		_decided = !enable;
	}
	
	private void OnSelect()
	{
		if( _decided )
		{ return; }
		
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		
		_btnSelect.isEnabled = false;
		// SendMessage without options needs a receiver on the stored object.
		_seqObj.SendMessage( "SelectSuperSoul" );
		_decided = true;
	}
	
	// -------------------------------------------------- コールバック
	private void TweenEventReceiver()
	{
		// Only a finished backward tween hides the panel; a forward one leaves it shown.
		if( _tweener.direction != AnimationOrTween.Direction.Forward )
		{
			_tweener.gameObject.SetActive( false );
		}
	}
}
