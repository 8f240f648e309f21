/*
 * Runs the battle screen's interface as a scene-wide singleton reached through Get(). It holds the
 * battle panels and gates player input, where the touch, menu and special-skill flags combine with
 * separate tutorial overrides. Before a battle it shows a tips slideshow with a dialog via
 * ShowTips, then HideTips, then IsHideTips polled until it returns true. It starts the
 * special-skill cut-in, camera, sound and background effects, and pulses a countdown label. A
 * pause from the OS that arrives during a cut-in is held in _reqPause until Update sees the cut-in
 * end.
 */
using UnityEngine;
using System.Collections.Generic;

public class InterfaceManager : MonoBehaviour {

	//======================================================================
	//==============================( public )==============================
	//======================================================================

	//----------------------------------------------------
	// object
	public DragMarker		_dragMarker;
	public PanelBattleGUI	_panelBattleGUI;
	public PanelCharaInfo	_panelCharaInfo;
	public PanelManaGage	_panelManaGage;
	public PanelSpSkillCutIn	_panelSpSkillCutIn;

	public GameObject		_panelTips;
	public GameObject		_panelTipsPos;
	public GameObject		_panelStartLogo;

	public UITexture		_tipsTexture;
	public Texture[]		_tipsTexList;
	public float[]			_tipsTimeList;

	public Transform		_transformIndicator;	// ターゲット矢印の親

	public GameObject		_timeCounterObj;
	public UILabel			_timeCounterLabel;

	public TweenAlpha		_alphaBarricade;


	//======================================================================
	//==============================( private )=============================
	//======================================================================

	//----------------------------------------------------
	// object
	CharaTexManager			_charaTexMgr;

	//----------------------------------------------------
	// method
	static InterfaceManager _mgr = null;
    public void Awake() {
		
        // Only the first instance registers; later instances leave _mgr unchanged.
        if(_mgr == null){
            _mgr = this;
        }
		_charaTexMgr = GetComponent<CharaTexManager>();
		_panelBattleGUI._skillButton = _panelCharaInfo._nullSkillButton;	// one skill button: the chara info's (the scene shared it)
		if( _tipsTexList.Length == 0 ){ _tipsTexList = new Texture[1]; _tipsTimeList = new float[]{ 5f }; }	// one tips page (the scene held the list)
		_tipsTexture.gameObject.SetActive(false);		
    }

	/// <summary>
	/// Returns null before any Awake and after OnDestroy clears it.
	/// </summary>
	public static InterfaceManager Get() { return _mgr; }
	
	// Use this for initialization
	public void Start () {
		// Every input starts disabled and the drag is reset, so the battle flow must call
		// EnableInput to turn input back on.
		EnableInput(false,false,false, true);
		_timeCounterObj.SetActive(false);
		_timeCounterEffCnt = 0.0f;
		_timeCounterEffCntMax = 0.3f;
		_timeCounterEffTransform = _timeCounterLabel.transform;
		// The label's original x scale is the base size that the pulse effect in Update grows from
		// and returns to.
		_timeCounterEffScale = _timeCounterEffTransform.localScale.x;

		_dragMarker.initializeDragMarker();

		_reqPause = false;
	}

	// Applicationライフサイクルによる後処理
	public void OnDestroy() {

		_mgr = null;
		_dragMarker = null;
		_panelBattleGUI = null;
		_panelCharaInfo = null;
		_panelManaGage = null;	
		_panelSpSkillCutIn = null;
		_panelTips = null;
		_panelTipsPos = null;
		_panelStartLogo = null;
		_tipsTexture = null;
		_tipsTexList = null;
		_tipsTimeList = null;
		_transformIndicator = null;
		_timeCounterObj = null;
		_timeCounterLabel = null;
		_charaTexMgr = null;
		_cmnDialog = null;
		_timeCounterEffTransform = null;
	}
	
	// Update is called once per frame
	public void Update () {
		// Applies a pause deferred by OnApplicationPause on the first frame the cut-in reports it
		// has ended.
		if(_reqPause && _panelSpSkillCutIn.IsCutInEnd()){
			_reqPause = false;
			_panelBattleGUI.OnPauseButton();
		}

		// TIPS
		if(_panelTips.activeInHierarchy){
			_tipsTexCnt += Time.deltaTime;
			// Each page stays up for its own time from _tipsTimeList, so that list must be at
			// least as long as _tipsTexList.
			if( _tipsTexCnt > _tipsTimeList[_tipsTexId] ){
				// Wraps to the first page; with 3 pages, index 2 moves to 0.
				_tipsTexId = ( _tipsTexId+1 < _tipsTexList.Length )?  _tipsTexId+1 : 0;
				_tipsTexture.mainTexture = _tipsTexList[_tipsTexId];
				_tipsTexCnt = 0;
			}
		}

		// EFF
		if(_timeCounterEffCnt > 0.0f){
			// Counts down from _timeCounterEffCntMax (0.3 s) and is clamped at zero so the last
			// frame ends at the base scale.
			_timeCounterEffCnt = Mathf.Max(_timeCounterEffCnt-Time.deltaTime,0.0f);
			float rate = _timeCounterEffCnt / _timeCounterEffCntMax;
			// Rate falls from 1 to 0, so the label starts at 3 times its base scale and shrinks
			// back; halfway through, rate 0.5 gives 2 times.
			float scale = _timeCounterEffScale * ( 1.0f + rate*2.0f );
			_timeCounterEffTransform.localScale = Vector3.one * scale;
		}
	}

	/// <summary>
	/// Unity calls this with true when the application is suspended; during a cut-in the pause is
	/// deferred to Update.
	/// </summary>
	void OnApplicationPause(bool pause){
		if(pause){
			bool enableExec = _panelSpSkillCutIn.IsCutInEnd();
			if(enableExec){
				_panelBattleGUI.OnPauseButton();
			}else{
				_reqPause = true;
			}
		}
	}

	public PanelBattleGUI GetBattleGUI(){ return _panelBattleGUI; }

	public PanelCharaInfo GetCharaInfo(){ return _panelCharaInfo; }

	public PanelManaGage GetManaGagePanel(){ return _panelManaGage; }

	public Transform GetParentIndicator(){ return _transformIndicator; }

	public CharaTexManager GetCharaTexManager(){ return _charaTexMgr; }

	// ステータスゲージ生成
	public static StatusGage CreateStatusGage(){
		// Loads and instantiates the prefab on every call with no parent; the caller owns the
		// returned gauge.
		GameObject obj = Instantiate(Resources.Load("2D/Prefab/Battle/StatusGage")) as GameObject;
		StatusGage gage = obj.GetComponent<StatusGage>();

		return gage;
	}

	public void SetOpponentName(string name)
	{
		_pvpOpponentLabel.text = name;
	}

	/// <summary>
	/// Stores the three requested flags, then pushes them to the controls; touch controls also stay
	/// off while the tutorial has switched touch off.
	/// </summary>
	public void EnableInput(bool enableTouch, bool enableMenu, bool enableSPButton, bool bResetDrag){
		_inputEnableTouch  = enableTouch;
		_inputEnableMenu   = enableMenu;
		_inputEnableSPButton = enableSPButton;

		if(bResetDrag){
			_dragMarker.ResetDrag();
		}

		_dragMarker.enabled 							= !_tutorialTouchOff && enableTouch;
		_panelBattleGUI._pauseButton.enabled			= enableMenu;
		_panelBattleGUI._fastButton.enabled				= enableMenu;
		_panelBattleGUI._autoButton.enabled				= enableMenu;
		_panelBattleGUI._rangeButton.isEnabled			= !_tutorialTouchOff && enableTouch;

		// ＳＰスキルボタンのみ、有効/無効を判定する。
		if(!_inputEnableSPButton || _tutorialSPButtonOff){
			_panelBattleGUI._skillButton.isEnabled		= false;
		}else{
			// キャラ依存の入力制御は各キャラの有効/無効毎に切り替わるので、ここでは何もしない
		}
	}

	/// <summary>
	/// Writes the drag marker and range button directly, so enabling here turns them on even if
	/// EnableInput last turned touch off.
	/// </summary>
	public void SetTutorialTouch(bool enable){
		_tutorialTouchOff = !enable;
		_dragMarker.enabled = enable;
		_panelBattleGUI._rangeButton.isEnabled = enable;
	}

	public void SetTutorialSPButton(bool enable){
		_tutorialSPButtonOff = !enable;
		// Also overwrites the EnableInput flag, so enabling here re-allows the button without
		// another EnableInput call.
		_inputEnableSPButton = enable;

		if(!enable){
			_panelBattleGUI._skillButton.isEnabled		= false;
		}else{
			// キャラ依存の入力制御は各キャラの有効/無効毎に切り替わるので、ここでは何もしない
		}
	}
	
	/// <summary>
	/// Leaves _inputEnableMenu unchanged, so IsEnableInputMenu can disagree with the buttons'
	/// actual state.
	/// </summary>
	public void SetTutorialMenuButton(bool enable){
		_panelBattleGUI._pauseButton.enabled			= enable;
		_panelBattleGUI._fastButton.enabled				= enable;
		_panelBattleGUI._autoButton.enabled				= enable;
	}

	public bool IsEnableInputTouch(){ return _inputEnableTouch; }
	public bool IsEnableInputMenu(){ return _inputEnableMenu; }
	public bool IsEnableInputSPButton(){
		// The special-skill button counts as enabled only if EnableInput allowed it and the
		// tutorial has not switched it off.
		return (_inputEnableSPButton && (!_tutorialSPButtonOff));
	}

	// スペシャル移動：ドラッグ開始時のイベント
	public void OnPressSpSkill(){

		// スキル使用可能状態にないのに押されたらイベントを終了。
		if(this._panelBattleGUI != null){
			UIButton button = _panelBattleGUI._rangeButton;
			BoxCollider boxCode = button.gameObject.GetComponent<BoxCollider>();
			// A disabled collider on the range button means the press is ignored and no skill
			// range is shown.
			if(boxCode != null && !boxCode.enabled){
				return;
			}
		}
		
		_dragMarker.DispSkillRange();
	}

	// スペシャル移動：サークル内で指を離した時のイベント
	public void OnClickSpSkill(){

		// スキル使用可能状態にないのに押されたらイベントを終了。
		if(this._panelBattleGUI != null){
			UIButton button = _panelBattleGUI._skillButton;
			BoxCollider boxCode = button.gameObject.GetComponent<BoxCollider>();
			if(boxCode != null && !boxCode.enabled){
				return;
			}
		}

		// Guards in order: skill button collider enabled, a current character with a skill id of 0
		// or more, battle sequence in Battle, then the character's own state.
		CharaBehavior chara = _panelCharaInfo.GetCurrentChara();
		int skillID = _panelCharaInfo.GetCurrentSpSkillID();

		if(chara == null || skillID < 0){
			return;
		}
		if (BattleManager.Get().GetBattleSequence() != BattleManager.eBattleSeq.Battle) {
			return;
		}

		// スキル可能な状態か確認。(窒息など)
		eCharaState state = chara.GetState();
		if (state != eCharaState.Dead && chara.isSkillAction == false && 
			chara._skillRequest == false && chara._charaStatus.isSilent() == false && chara._charaStatus.isSteelGuard() == false) {
			// Executes the skill and spends mana before any effects, so turning off the effects
			// option does not change the skill itself.
			PlayerManager.Get().ExecSkill(chara);
			_panelManaGage.ExecSpSkill();

			if (DataManager.user.player.CheckOptionFlag(OPTION_FLAGS.ON_EFFECT)) {
				// スキルカットイン
				_panelSpSkillCutIn.SetCutIn(chara._param, PlayerManager.Get().GetSkillChainNum());

				// カメラ
				CameraManager.Get().SetZoom( chara._transform.position+new Vector3(-1.5f,0.0f,0.7f), 2.0f );

				// バリケード
				_alphaBarricade.duration = 0.2f;
				_alphaBarricade.delay = 0.0f;
				// Plays the barricade alpha tween in reverse over 0.2 s with no delay.
				_alphaBarricade.Play(false);

				SePlayer se = SoundManager.GetSePlayer();
				se.PlaySE ("SE_HISSATSU");

				// ＳＥ
				string voiceName = System.String.Format("VOICE_{0:D5}_2", chara._param.cid);
				se.PlayVoice(voiceName, Vector3.zero, 1.0f);
			}

			// 背景
			Color targetColor1 = new Color( 0.1f, 0.1f, 0.1f, 1.0f );
			Color targetColor2 = new Color( 0.4f, 0.4f, 0.4f, 1.0f );

			// The background colour change runs even when the effects option is off.
			GroundManager.Get().SetColorMode( GroundManager.eBgColorMode.SkillExec, targetColor1, targetColor2, 2.0f, chara );
		}
	}


	/// <summary>
	/// Shows the counter on first use and prints time with two decimals, showing "0.00" for zero or
	/// negative time.
	/// </summary>
	public void SetTimeCounter(float time, float pretime){	// ゲージマックスまでの時間表示

		if(!_timeCounterObj.activeInHierarchy){
			_timeCounterObj.SetActive(true);
		}

		_timeCounterLabel.text = (time>0.0f) ? string.Format("{0:f2}",time) : "0.00";

		// Pulses and turns red when the whole-second part drops while under 10; pretime 5.02 and
		// time 4.98 give 5 > 4, so it fires.
		if((int)pretime > (int)time && (int)time < 10){
			_timeCounterEffCnt = _timeCounterEffCntMax;
			_timeCounterLabel.color = Color.red;
		}
		// From 10 seconds up the label is white; below 10 the colour stays as it was until the
		// next drop turns it red.
		if((int)time >= 10){
			_timeCounterLabel.color = Color.white;
		}
	}

	/// <summary>
	/// Restarts the slideshow at page 0, hides the start logo and adds a common dialog under
	/// _panelTipsPos holding one chosen tip.
	/// </summary>
	public void ShowTips(){
		_panelTips.SetActive(true);
		_panelStartLogo.SetActive(false);
		_tipsTexture.gameObject.SetActive(true);
		_tipsTexture.mainTexture = _tipsTexList[0];
		_tipsTexId = 0;
		_tipsTexCnt = 0;

		// デカスレボタン
		GameObject obj = NGUITools.AddChild(_panelTipsPos, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
		_cmnDialog = obj.GetComponent<PanelCommonDialog>();

		sTipsInfo info = GetTipsInfo();
		_cmnDialog.SetCommonDialog(
			delegate(bool val){ return; },
			PanelCommonDialog.TitleType.Texture, 
			"com_gui_Caption_Tips",
			Text.Get(info.text),
			false,
			false
		);
		// Fade background and tween are switched off while the dialog is shown; HideTips switches
		// the tweener back on before releasing it.
		_cmnDialog.EnableFadeBG(false);
		_cmnDialog.EnableTweener(false);
	}

	public void HideTips(){
		// Starts the tips panel's animation; IsHideTips polls it to learn when to deactivate the
		// panel.
		_panelTips.animation.Play();
		_panelStartLogo.SetActive(true);
		
		// バトルスタートのSE
		SoundManager.GetSePlayer().PlaySE("SE_BATTLE_START");

		// デカスレボタンを消す
		if(_cmnDialog!=null){
			_cmnDialog.Dismiss(true);
			_cmnDialog.EnableTweener(true);
			_cmnDialog = null;
		}
	}

	public bool IsHideTips(){
		// Meant to be polled each frame after HideTips; once the animation has stopped it
		// deactivates the panel and returns true.
		if(!_panelTips.animation.isPlaying){
			_panelTips.gameObject.SetActive(false);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Builds a candidate list in priority order and picks one at random; raid and hidden-area tips
	/// are added when they apply and always block the fallback categories.
	/// </summary>
	public sTipsInfo GetTipsInfo(){ // TIPSのテキストを抽出する

		List<sTipsInfo> list = new List<sTipsInfo>();
		bool bCheckFlag = true;
		int no = 0;

		if (DataManager.battle.getBattleMode() == BattleMode.RaidBoss) { // レイド
			bCheckFlag = false;
			foreach( sTipsInfo data in TipsText._data ){
				if(data.raid){
					list.Add(data);
				}
			}
		}

		if (SeqMap.isCoverEventArea) {	// 隠しエリア（青い扉）
			bCheckFlag = false;
			foreach( sTipsInfo data in TipsText._data ){
				if(data.cover){
					list.Add(data);
				}
			}
		}

		if(DataManager.quest.lastPlayedQuest != null){
			int questId = DataManager.quest.lastPlayedQuest.quest_id;

			// Fixed-helper, mission, enemy set, town and area are tried in turn, each only while
			// no earlier category has matched; a category with no matching tips leaves the flag
			// set.
			if( bCheckFlag ){
				bool isFixedHelper = DataManager.quest.IsExistFixedHelper(questId);
				if(isFixedHelper == true){
					foreach( sTipsInfo data in TipsText._data ){	// 固定パーティ・固定仲間
						if(data.fixedhelper){
							bCheckFlag = false;
							list.Add(data);
						}
					}
				}
			}
			if( bCheckFlag ){
				int missionId = DataManager.missionlist.IsMissionExist(questId);
				MissionDigest digest = DataManager.missionlist.FindDigest(missionId);
				if(digest != null){
					foreach( sTipsInfo data in TipsText._data ){	// ミッション
						if(data.mission){
							bCheckFlag = false;
							list.Add(data);
						}
					}
				}
			}
			// The block number stays 0 when no quest was last played.
			no = DataManager.episode.getMainBlockNo(questId);
		}

		// eneset
		if( bCheckFlag ){
			foreach( sTipsInfo data in TipsText._data ){
				// A tip that lists the same enemy set id twice is added twice, doubling its
				// chance.
				foreach(int val in data.eneset){
					if( val == DataManager.battle.id ){
						bCheckFlag = false;
						list.Add(data);
					}
				}
			}
		}

		// タウン
		if( bCheckFlag ){
			foreach( sTipsInfo data in TipsText._data ){
				foreach(int val in data.town){
					if( val == SeqMap._currentTownID ){
						bCheckFlag = false;
						list.Add(data);
					}
				}
			}
		}

		// エリア
		if( bCheckFlag ){
			foreach( sTipsInfo data in TipsText._data ){
				foreach(int val in data.area){
					if( val == SeqMap._currentAreaID ){
						bCheckFlag = false;
						list.Add(data);
					}
				}
			}
		}

		// エピソードマップ番号による表示テキスト制御
		foreach( sTipsInfo data in TipsText._data ){
			// Block-based tips are added whatever the earlier categories chose.
			if(data.disp_block == null || data.disp_block.Length <= 0){
				continue;
			}

			bool bHit = false;
			foreach( int block_no in data.disp_block ){
				if(block_no == no){
					bHit = true;
					break;
				}
			}

			// Skips tips already added by an earlier category.
			if(bHit && !list.Contains(data)){
				list.Add(data);
			}
		}

		// ランダムに決定。
		if( list.Count <= 0 ){
			// With no candidates the tip is drawn from the whole table; Random.Range with ints
			// excludes the upper bound.
			int rnd = Random.Range( 0, TipsText._data.Length );
			return TipsText._data[rnd];
		}else{
			int rnd = Random.Range( 0, list.Count );
			return list[rnd];
		}
	}



	/// <summary>
	/// The dialog created by ShowTips; null before that and after HideTips.
	/// </summary>
	PanelCommonDialog _cmnDialog;
	bool _inputEnableTouch;
	bool _inputEnableMenu;
	bool _inputEnableSPButton;
	/// <summary>
	/// Tutorial overrides that hold until the matching SetTutorial method turns them off again.
	/// </summary>
	bool _tutorialTouchOff;
	bool _tutorialSPButtonOff;
	bool _reqPause;
	int _tipsTexId;
	float _tipsTexCnt;
	float _timeCounterEffCnt;
	float _timeCounterEffCntMax;
	float _timeCounterEffScale;
	Transform _timeCounterEffTransform;

	/// <summary>
	/// Assigned in the inspector and written only by SetOpponentName.
	/// </summary>
	[SerializeField] UILabel _pvpOpponentLabel;
}
