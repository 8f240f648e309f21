using System.Collections.Generic;
using UnityEngine;

public class PanelLvUpChara : MonoBehaviour
{
	// characters whose level-up opened a new character quest (shown later on the map)
	public static List<CharaResultInfo> _newQuestCharaList = new List<CharaResultInfo>();

	public GameObject	_nullInfoPanel;
	public UITexture	_texChara;
	public UILabel		_txtLvPrev;
	public UILabel		_txtLvNow;
	public UILabel		_txtMaxLv;
	public UILabel		_txtAtk;
	public UILabel		_txtHp;
	public UILabel		_txtNewQuest;

	// time before a touch is accepted
	public float		_waitTime = 1.0f;

	private float		_counter;
	private bool		_isShowing;
	private bool		_isDone;
	private float		_lastTapTime = -1f;

	public void SetLevelUpInfo( CharaResultInfo info )
	{
		_nullInfoPanel.SetActive( true );
		_txtLvPrev.text = info.prev.lv.ToString();
		_txtLvNow.text = info.now.lv.ToString();
		_txtMaxLv.text = info.now.maxlv.ToString();
		_txtAtk.text = info.prev.atk + " > " + info.now.atk;
		_txtHp.text = info.prev.hp + " > " + info.now.hp;

		if( info.newOpenedQuest != null ) {
			_txtNewQuest.gameObject.SetActive( true );
			_txtNewQuest.text = Text.Get( "PanelLvUpChara_NewQuest" );
			if( ! _newQuestCharaList.Contains( info ) ) {
				_newQuestCharaList.Add( info );
			}
		}
		else {
			_txtNewQuest.gameObject.SetActive( false );
		}

		if( info.charaTex != null ) {
			SetCharaTex( info.charaTex );
		}

		SoundManager.GetSePlayer().PlaySE( "SE_FIX" );
		_counter = 0f;
		_isShowing = true;
		_isDone = false;
	}

	public void SetCharaTex( Texture tex )
	{
		_texChara.mainTexture = tex;
		_texChara.gameObject.SetActive( tex != null );
	}

	public void HideInfoPanel()
	{
		_nullInfoPanel.SetActive( false );
	}

	public bool IsDone()
	{
		return _isDone;
	}

	void Update()
	{
		if( ! _isShowing ) {
			return;
		}
		if( _counter < _waitTime ) {
			_counter += Time.deltaTime;
			if( _counter >= _waitTime ) {
				SequenceManager.ShowTouchPlease( true );
			}
		}
	}

	void OnClick()
	{
		Tap();
	}

	void OnEnable()
	{
		FingerGestures.OnFingerTap += LvUpChara_OnFingerTap;
	}

	void OnDisable()
	{
		FingerGestures.OnFingerTap -= LvUpChara_OnFingerTap;
	}

	private void LvUpChara_OnFingerTap( int fingerIndex, Vector2 fingerPos )
	{
		Tap();
	}

	// a touch on the screen (one per frame)
	private void Tap()
	{
		if( _lastTapTime == Time.time ) {
			return;
		}
		_lastTapTime = Time.time;
		if( ! _isShowing || _counter < _waitTime ) {
			return;
		}
		SoundManager.GetSePlayer().PlaySE( "SE_TOUCH" );
		SequenceManager.ShowTouchPlease( false );
		_isShowing = false;
		_isDone = true;
	}
}
