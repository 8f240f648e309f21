/*
 * Runs the result screen shown after a compose operation as a state machine driven by Update and
 * screen taps. Start reads the player's compose info, compares the before and after stats to set
 * which follow-up effects are owed, and requests the card texture and, if needed, the full-body
 * texture and weapon models. When the textures are ready, the card effect and result play. Each
 * tap or finished effect then calls GoNextEffect, which shows in turn the character level-up, the
 * weapon change or upgrade, or the upgrade-failed dialog. Each start method clears its own flag so
 * the next call moves on. After the last effect, the screen returns to the "Compose" sequence.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SeqComposeResult : MonoBehaviour {

	public static int			_resourceCharaNum		= 0;
	public static int[]			_resourceCharaRarity	= new int[10];	// 過去の訓練実績のレア度を記録しておく
    
	
	public Camera			_cam2d;
	public PanelComposeEffect _composeEffect;

	public GameObject		_nullCharaLvUp;
	public GameObject		_nullWeaponUp;

	
	private PanelLvUpChara	_panelCharaLvUp;
	private PanelWeaponEffect _panelWeaponEffect;
	private PanelCommonDialog _commonDialog;
	
	
	private enum SeqState {
		WaitLoad,
		CardEffect,
		ComposeResult,
		Wait,
		CharaLvUp,
		WeaponLvUp,
		WeaopnLvUpFailed,
		Done,
		Max
	}
	

	/// <summary>
	/// Taps are ignored until _counter, reset to 0 whenever a new state begins, passes this many
	/// seconds.
	/// </summary>
	private readonly float	_effectWaitTime			= 0.5f;		// エフェクト発生後、演出とのインタラクティブを許可させるまでの時間
	private SeqState		_state;
	private bool			_isCardTexReady;
	private bool			_isCharaWholeReady;
	private float			_counter;
	
	private CharaResultInfo	_charaResult;
	private bool			_isCharaLvUp;
	private bool			_isWeaponChanged;		// 武器付け替え
	private bool			_isWeaponUp;			// 武器ステータスUP
	private bool			_isWeaponUpFailed;		// 強化に失敗
	private bool			_isModelLoading;		// モデル(武器|キャラ)のAssetBundleが読みこみ完了するまで保留

	private PanelDisplayProfile _panelProfile;		// ユーザープロフィール画面


	//----------------------------------------
	void Awake() {
		_panelCharaLvUp		= null;
		_panelWeaponEffect	= null;
		_charaResult		= null;
	}
	
	/// <summary>
	/// The ready flags are set before the loads start, because the LoadTexture coroutines later set
	/// them to true.
	/// </summary>
	void Start() {
		_state				= SeqState.WaitLoad;
		_counter			= -1f;

		_isCharaLvUp		= false;
		_isWeaponChanged	= false;
		_isWeaponUp			= false;
		_isWeaponUpFailed	= false;

		_charaResult		= DataManager.user.player.composeInfo;
		CheckLvUp();

		// 御城で使える様にキャッシュは前提
		_isCardTexReady = false;
		LoadCardTexture();

		// テクスチャー化のリクエストは重複させない
		_isCharaWholeReady = true;
		// The full-body texture is only needed by the level-up and weapon panels, so otherwise its
		// flag stays true and loading waits only for the card.
		if (_isCharaLvUp || _isWeaponUp || _isWeaponChanged) {
			_isCharaWholeReady = false;
			LoadCharaWholeTexture();
		}
	}
	
	void Update () {
		if (_state >= SeqState.Done) {
			// 完了
			return;
		}
		
		// _counter does not advance during loading, so the tap delay counts only from when an
		// effect starts.
		if (_state != SeqState.WaitLoad) {
			_counter += Time.deltaTime;
		}
		
		switch (_state) {
		case SeqState.WaitLoad:
			if (_isCardTexReady && _isCharaWholeReady) {
				_composeEffect.StartEffect();
				_counter = 0f;
               
				// 出現演出
				SequenceManager.FinishTransition();
				_state = SeqState.CardEffect;
			}
			break;
			
		case SeqState.CardEffect:
			if (_composeEffect.IsEffectDone()) {
				StartResult();
			}
			break;
			
		case SeqState.ComposeResult:
			if (_composeEffect.IsResultDone()) {
                _state = SeqState.Wait;
				SequenceManager.ShowTouchPlease(true);
			}
			break;

		// The character level-up panel moves straight on when it finishes, with no tap needed.
		case SeqState.CharaLvUp:
			if (_panelCharaLvUp.IsDone()) {
                GoNextEffect();
            }
			break;

		case SeqState.WeaponLvUp:
			if (_panelWeaponEffect.IsEffectDone()) {
                _state = SeqState.Wait;
				SequenceManager.ShowTouchPlease(true);
			}
			break;
		}
	}
	
	/// <summary>
	/// Subscribing and unsubscribing in pairs means no tap reaches this object while it is
	/// disabled.
	/// </summary>
	void OnEnable() {
		FingerGestures.OnFingerTap += ComposeResult_OnFingerTap;
	}
	
	void OnDisable() {
		FingerGestures.OnFingerTap -= ComposeResult_OnFingerTap;
	}
	
	//----------------------------------------
    private void CheckLvUp() {
		// A rise in either the level or the level cap counts as a level-up. A weapon counts as
		// upgraded if any one of its three options rose. A failure is recorded only when a
		// reinforce was requested and no option rose.
		CharaLvInfo prev = _charaResult.prev;
		CharaLvInfo now = _charaResult.now;
		
		// キャラLvまたはLv限界値の比較
		_isCharaLvUp = false;
		if (now.lv - prev.lv > 0 || now.maxlv - prev.maxlv > 0) {
			_isCharaLvUp = true;
		}
		
		// 装備武器ステータスの比較
		_isWeaponChanged	= false;
		_isWeaponUp			= false;
		_isWeaponUpFailed	= false;
		
		if (prev.weaponid != now.weaponid) {
			_isWeaponChanged = true;
		}
		
		if (prev.attackOpt < now.attackOpt || prev.criticalOpt < now.criticalOpt || prev.guardOpt < now.guardOpt) {
			_isWeaponUp = true;
		}
		if (SeqCompose._weaponReinforce && !_isWeaponUp) {
			_isWeaponUpFailed = true;
		}
		
		// 3D武器モデルの事前読み込み
		if (_isWeaponChanged || _isWeaponUp) {
			
			// 付け替え前の武器は外しておく
			if (prev.weaponid != now.weaponid) {
				CharacterFactory.LoadWeapon(prev.weaponid, false, false);
			}

			// CheckBundleLoadNum clears _isModelLoading once the bundle manager reports no pending
			// requests.
			CharacterFactory.LoadWeapon(now.weaponid, false, false);
			_isModelLoading = true;
			StartCoroutine("CheckBundleLoadNum");
		} else {
			// 武器モデルなし
			_isModelLoading = false;
		}
    }
	
	private void LoadCardTexture() {
		AssetBundleManager top = AssetBundleManager.Get();
		string bundlePath = "Bundle/Card_OrgSize";
		// D5 pads the ID to five digits, so charaID 42 gives "cha_2d_card_00042".
		string texName = string.Format("cha_2d_card_{0:D5}", _charaResult.charaID);
		top.LoadRequest(typeof(Texture2D), bundlePath, texName);
		
		StartCoroutine("LoadTexture", texName);
	}
	
	private void LoadCharaWholeTexture() {
		AssetBundleManager top = AssetBundleManager.Get();
		string bundlePath = "Bundle/Trimmed_Whole";
		string texName = string.Format("cha_2d_whole_{0:D5}", _charaResult.charaID);
		top.LoadRequest(typeof(Texture2D), bundlePath, texName);
		
		StartCoroutine("LoadTexture", texName);
	}

	/// <summary>
	/// If the result effect reports done right after starting, nothing is waiting for a tap, so the
	/// next effect starts at once.
	/// </summary>
	private void StartResult() {
		_composeEffect.StartResult(_charaResult.prev, _charaResult.now);
		
		if (_composeEffect.IsResultDone()) {
			// データなしなど終了演出がない場合
			GoNextEffect();
		} else {
			_state = SeqState.ComposeResult;
			_counter = 0f;
		}
	}
	
	private void StartCharaLvUp() {
		// 移行前は不要なので非表示へ
		_composeEffect.gameObject.SetActive(false);

		if (_panelCharaLvUp == null) {
			GameObject obj = NGUITools.AddChild(_nullCharaLvUp, Resources.Load("2D/Prefab/Common/Panel_LvUpChara") as GameObject);
			_panelCharaLvUp = obj.GetComponent<PanelLvUpChara>();
		}
		
		_panelCharaLvUp.SetLevelUpInfo(_charaResult);
		
		// キャラLvが上がっていた場合
		_state = SeqState.CharaLvUp;
		_counter = 0f;
		_isCharaLvUp = false;
	}
	
	private void StartWeaponLvUp() {
		// 移行前は不要なので非表示へ
		_composeEffect.gameObject.SetActive(false);

		// 情報をセットする前にテクスチャーを表示して表示飛び防止
		// 既存のものがあればスキップする意味で追加
		bool isEmanatePlay = true;
		// When the panel already exists from a character level-up, isEmanatePlay stays true; a
		// newly created panel passes false.
		if (_panelCharaLvUp == null) {
			GameObject obj = NGUITools.AddChild(_nullCharaLvUp, Resources.Load("2D/Prefab/Common/Panel_LvUpChara") as GameObject);
			_panelCharaLvUp = obj.GetComponent<PanelLvUpChara>();
			
			// 通常はテクスチャー表示して来てるので
			isEmanatePlay = false;
		}
		
		_panelCharaLvUp.HideInfoPanel();
		_panelCharaLvUp.SetCharaTex(_charaResult.charaTex);
		
		if (_panelWeaponEffect == null) {
			GameObject obj = NGUITools.AddChild(_nullWeaponUp, Resources.Load("2D/Prefab/Compose/Null_WeaponUp") as GameObject);
			_panelWeaponEffect = obj.GetComponent<PanelWeaponEffect>();
		}
		
		_panelWeaponEffect.Initialize(_cam2d, _charaResult, isEmanatePlay);

		// 武器に変化がある場合
		_state = SeqState.WeaponLvUp;
		_counter = 0f;
		_isWeaponChanged = false;
		_isWeaponUp = false;
    }
	
	private void StartWeaponFailInfo() {
		
		if (_panelWeaponEffect != null) {
			// 演出を隠す。「TOPへ」を前面に出したいので小細工
			_panelWeaponEffect.HideModel(true);
		}
		
		GameObject obj = NGUITools.AddChild(_nullWeaponUp, Resources.Load("2D/Prefab/Common/Panel_Common") as GameObject);
        _commonDialog  = obj.GetComponent<PanelCommonDialog>();
        _commonDialog.SetCommonDialog(
						(bool ret) => {
							DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
							if( null == this ) return;
							
							_commonDialog.Dismiss();
							_commonDialog = null;
							SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
							ExitSequence();
							return;
            			},
						PanelCommonDialog.TitleType.Texture, 
						"com_gui_Caption_Fail", 
						Text.Get("SeqComposeResult_644"), 
						true,
						false
						);
		_commonDialog.SetOKButtonTxt(Text.Get("U_Panel_Common_17"));
		
		// 武器強化が失敗した場合
		_state = SeqState.WeaopnLvUpFailed;
		_counter = 0f;
		_isWeaponUpFailed = false;
    }

	/// <summary>
	/// Priority is character level-up, then weapon change or upgrade, then the failure dialog, then
	/// exit. While the weapon model is still loading, nothing starts and the state stays Wait, so a
	/// later tap retries.
	/// </summary>
	private void GoNextEffect() {
		// 演出中は非表示
		SequenceManager.ShowTouchPlease(false);
		
		if (_isCharaLvUp) {
			StartCharaLvUp();
		} else {
			// 武器LvUp基準に書き換え
			if (_isWeaponChanged || _isWeaponUp) {
				if (!_isModelLoading) {
					StartWeaponLvUp();
				}
			} else if (_isWeaponUpFailed) {
				StartWeaponFailInfo();
			} else {
				// 強化前は通る
				ExitSequence();
			}
		}
	}
	
	/// <summary>
	/// Setting Max makes Update return and the tap handler ignore taps during the sequence change.
	/// </summary>
	private void ExitSequence() {
		_state = SeqState.Max;

		// 離脱時にキャラLvUpインフォの状態をクリアしておく
		if (_panelCharaLvUp != null) {
			_panelCharaLvUp.enabled = false;
		}
		
		SequenceManager.ChangeSequence("Compose");
	}
	
	private void ComposeResult_OnFingerTap( int fingerIndex, Vector2 fingerPos ) {
        // The failed state has no case below, so the dialog callback alone ends it.
        if (_state == SeqState.WaitLoad || _state >= SeqState.Max) {
            return;
        }
        
		if (_counter < _effectWaitTime) {
			// エフェクトが混線するのでななめお時間以前の場合スキップする
			return;
		}
        
        switch (_state) {
        case SeqState.CardEffect:
            // エフェクトをスキップ
            _composeEffect.StopEffect();
            StartResult();
            break;
            
        case SeqState.ComposeResult:
            // 訓練結果 Card演出をスキップ
            _composeEffect.StopResult();
            SequenceManager.ShowTouchPlease(true);
            _state = SeqState.Wait;
            break;
            
        case SeqState.WeaponLvUp:
            // 武器アップをスキップ
            _panelWeaponEffect.StopResult();
            SequenceManager.ShowTouchPlease(true);
            _state = SeqState.Wait;
            break;
            
        case SeqState.Wait:
            // 各演出終了待機中
            SoundManager.GetSePlayer().StopAll();
            GoNextEffect();
            break;
        }
	}

	/// <summary>
	/// Polls the bundle manager once per frame until the texture exists. Whether "card" appears in
	/// the name decides whether it goes to the card effect or is stored as charaTex.
	/// </summary>
	private IEnumerator LoadTexture(string texName) {
		// バンドルマネージャーもしくはassetbundleを利用する方法に変更
		AssetBundleManager	bundleManager = AssetBundleManager.Get();
		Texture2D			tex = null;
		
		while (tex == null) {
			tex = bundleManager.GetObject(typeof(Texture2D), texName) as Texture2D;
			yield return null;
		}
		
		if (texName.Contains("card")) {
			_composeEffect.SetCardTexture(tex);
			_isCardTexReady = true;
		} else {
			_charaResult.charaTex = tex;
			_isCharaWholeReady = true;
		}
		
		yield return null;
	}
	
	/// <summary>
	/// 武器モデルのロード待機中
	/// </summary>
	/// <returns>The bundle load.</returns>
	private IEnumerator CheckBundleLoadNum() {
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		
		// リクエスト数
		int num = 1;
		while (num > 0) {
			num = bundleManager.GetLoadRequestNum();
			yield return null;
		}
		
		// ダウンロード完了フラグ
		_isModelLoading = false;
		
		yield return null;
	}

    /// <summary>
    /// ユーザープロフィール画面通知処理
    /// </summary>
    /// <param name="id">被通知側ユーザーＩＤ</param>
    private void DisplayUserProfile(string id) {
        if (null == _panelProfile) {
            GameObject obj = NGUITools.AddChild( _nullWeaponUp, Resources.Load("2D/Prefab/Friend/Panel_DisplayProfile") as GameObject);
            _panelProfile = obj.GetComponent<PanelDisplayProfile>();
        }
        _panelProfile.Initialize(id);
        _panelProfile.BringIn();
    }


	//----------------------------------------
	
}
