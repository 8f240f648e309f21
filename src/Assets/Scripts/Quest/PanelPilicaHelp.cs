/*
 * Runs a helper character that crosses the screen, cycles through mana icons and drops one into
 * the mana gauge. SetHelpPilica loads the element list from BattleManager, shows a random one,
 * starts the entry clip queued into the stay clip and sets state In. Update moves In to Move when
 * the stay clip plays, slides left until x reaches -220 (Stay), releases mana in Stay once the
 * gauge has room, and in Out waits for the exit clip to end before hiding. During In, Move and
 * Stay the shown icon changes every 0.4 s. A message panel is made by SetPilicaMsg on first use
 * and hidden when its clip stops.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelPilicaHelp : MonoBehaviour {

	private enum AnimState
	{
		In = 0,
		Move,
		Stay,
		Out,
		Max,
	}
	public UISprite _spriteMana;		// 操作
	public GameObject _rootObj;

	// アニメ
	private Transform _thisTrans;
	/// <summary>
	/// Index 0 is the entry clip, 1 the looping stay clip, 2 the exit clip.
	/// </summary>
	private static readonly string[] _animName = { "PilicaHelp_In", "PilicaHelp_stay", "PilicaHelp_Out"};
	private Animation _animation;

	private readonly float _slotSpeed = 0.40f;				// スロットのスピード

															// 移動
	private static readonly string[] _manaIconName
																// アイコン名前
		= { "btl_gui_jem_blue_03", "btl_gui_jem_green_03", "btl_gui_jem_purple_03", "btl_gui_jem_red_03", "btl_gui_jem_yellow_03"};
	private readonly float _moveTargetX = -220.0f;
	private readonly float _moveSpeed   = 40.0f;			// 移動のスピード

															// マナリスト
	private List<ELEMENT_TYPE> _flagList;				// 使用属性フラグ
	private int _curManaIdx;
	private AnimState _state;
	private float _manaCounter;
	private PanelManaGage _manaGage;

	private GameObject _pilicaMsg;
	private UILabel    _msgTxt;
	private bool _isPilicaMsgPlaying;

	public void  Awake ()
	{
		_thisTrans = transform;

		_flagList = new List<ELEMENT_TYPE>();

		_animation = _rootObj.animation;
		_spriteMana.transform.parent = _rootObj.transform;	// the prefab's mana icon, carried by Pilica
		_rootObj.SetActive( false);

		// Max is the idle state while nothing is shown.
		_state = AnimState.Max;
		_isPilicaMsgPlaying = false;
		_manaGage = InterfaceManager.Get().GetManaGagePanel();
	}

	public void Update () 
	{
		if(_isPilicaMsgPlaying && !_pilicaMsg.animation.isPlaying ) {
			_pilicaMsg.animation.Stop();
			_pilicaMsg.SetActive( false);
			_isPilicaMsgPlaying = false;
		}

		switch( _state ){
		case AnimState.In:
			// The entry clip is queued into the stay clip, so the stay clip playing means the
			// entry has finished.
			if( _animation.IsPlaying( _animName[1] ) )	// アニメ制御
			{
				_state = AnimState.Move;
			}
			break;
		case AnimState.Move:
			Vector3 pos = _thisTrans.localPosition;
			// Starting from x 0 at 40 units per second, reaching -220 takes 5.5 s.
			pos.x -= _moveSpeed *Time.deltaTime;
			_thisTrans.localPosition = pos;

			if(pos.x <= _moveTargetX){
				_state = AnimState.Stay;
			}
			break;
		case AnimState.Stay:
			// マナ発射
			if( _manaGage.GetCurrentManaNum() < _manaGage.GetMaxManaNum() ){
				ReleaseMana();
			}
			break;
		case AnimState.Out:					// フェードアウトアニメが終了したら戻す
			if( !_animation.isPlaying ){
				_animation.Stop();
				_rootObj.SetActive( false );
				_state = AnimState.Max;
			}
			break;
		}

		// マナを順に切り替え
		if( ( _state == AnimState.In) || ( _state == AnimState.Move) || ( _state == AnimState.Stay ) ){
			_manaCounter += Time.deltaTime;
			if ( _manaCounter >= _slotSpeed ){
				// The modulo wraps the index back to 0; the list is non-empty whenever state In is
				// entered.
				_curManaIdx = ( _curManaIdx +1) % _flagList.Count;
				ELEMENT_TYPE type = _flagList[ _curManaIdx ];
				_spriteMana.spriteName = _manaIconName[ (int)type ];
				_manaCounter = 0f;
			}
		}
	}

	// 破棄する時は削除
	public void OnDestroy()
	{
		if( _pilicaMsg != null )
		{
			_pilicaMsg.animation.Stop();
		}

		if( _rootObj != null)
		{
			_rootObj.animation.Stop ();
		}
		_state = AnimState.Max;
		_isPilicaMsgPlaying = false;

		_thisTrans = null;
		_flagList = null;
		_animation = null;
		_pilicaMsg = null;
		_msgTxt = null;
		_manaGage = null;

	}
	
	// ピリカを画面外から流して、マナを生成するヘルプをつくる-----------------------------
	public void SetHelpPilica(){
		_flagList.Clear();
		// The returned list is kept as it is; an empty list hides the helper at once.
		_flagList = BattleManager.Get().GetActiveManaList( false);
		if(_flagList.Count <= 0 )
		{
			HidePilica();
			return;
		}

		// リストからランダムで選択
		_curManaIdx = UnityEngine.Random.Range( 0, _flagList.Count);
		ELEMENT_TYPE type = _flagList[ _curManaIdx ];
		_spriteMana.spriteName = _manaIconName[ (int) type];
		_spriteMana.enabled = true;
		_thisTrans.localPosition = Vector3.zero;	// initial position

		// アニメ開始
		_rootObj.SetActive( true );
		// Sampling frame 0 first shows the clip's start pose before it is played.
		_rootObj.SampleAnimation( _animation.GetClip( _animName[0]), 0);	// 一度すすめておく
		_animation.Play( _animName[0] );
		_animation.CrossFadeQueued( _animName[1] );
		_state = AnimState.In;

		_manaCounter = 0;
	}

	public bool IsPilicaHelpEnd(){
		// Also true during the exit clip, not only once it is hidden.
		return ( _state == AnimState.Out || _state == AnimState.Max );
	}

	public void SetPilicaOut(){
		// Does nothing while the helper is not shown.
		if( _rootObj.activeSelf == false ){ return; }
		
		_spriteMana.enabled = false;
		_animation.CrossFade( _animName[2] );
		_state = AnimState.Out;

		if( _pilicaMsg != null)
		{
			_pilicaMsg.animation.Stop();
			_pilicaMsg.SetActive( false);
			_isPilicaMsgPlaying = false;
		}
	}

	public void HidePilica(){
		_animation.Stop();
		_rootObj.SetActive( false);
		
		if( _pilicaMsg != null )
		{
			_pilicaMsg.animation.Stop();
			_pilicaMsg.SetActive( false );
			_isPilicaMsgPlaying = false;
		}
		
		_state = AnimState.Max;
	}
	
	// Messageのセット
	public void SetPilicaMsg(string msg) {
		if(_pilicaMsg == null )
		{			
			// The message panel is a sibling of the helper under the same parent; its first
			// UILabel, inactive ones included, receives the text.
			_pilicaMsg = NGUITools.AddChild(transform.parent.gameObject, ( Resources.Load ("2D/Prefab/Battle/Panel_PilicaMessage" ) as GameObject ));
			UILabel[] temp = _pilicaMsg.GetComponentsInChildren<UILabel>(true);
			_msgTxt = temp[0];
		}
		else
		{
			_pilicaMsg.SetActive( true);
		}
		_msgTxt.text = msg;

		_pilicaMsg.SampleAnimation(_pilicaMsg.animation.clip, 0);	// 一度すすめておく
		_pilicaMsg.animation.Play();
		_isPilicaMsgPlaying = true;
	}

	// マナ生成
	private void ReleaseMana(){
		// The type shown right now is the one released; the list is reloaded first, and if that
		// type is no longer available a random available one is used instead.
		ELEMENT_TYPE targetType = _flagList[ _curManaIdx];

		// マナが出る可能性のあるものを更新する
		_flagList.Clear();
		_flagList = BattleManager.Get().GetActiveManaList( false);

		if( _flagList.Count == 0 )
		{	// 残りのマナを配り終わったか
			// An empty list means no mana is left to hand out, so the helper leaves without
			// releasing.
			SetPilicaOut();
			return;
		}

		if(!_flagList.Contains(targetType))
		{	// ちゃんと存在するマナを出す
			int targetNumber = UnityEngine.Random.Range(0, _flagList.Count);
			targetType = _flagList[targetNumber];
		}
		// The sprite's world position is passed as a GUI position; the gauge replaces its z, and
		// its return value is not checked.
		_manaGage.ProduceManaFromGUI( targetType, _spriteMana.transform.position);

		// フェードアウトアニメ
		_spriteMana.enabled = false;
		_animation.CrossFade( _animName[2] );
		_state = AnimState.Out;
	}

	private void  OnTapMana( ){
		// A tap releases only while sliding in Move; in Stay the release happens on its own.
		if( _state != AnimState.Move ){ return;}
		if( _manaGage.GetCurrentManaNum() == _manaGage.GetMaxManaNum() ){ return; }
		
		ReleaseMana();
	}
}
