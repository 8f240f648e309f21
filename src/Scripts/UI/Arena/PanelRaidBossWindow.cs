/*
 * Raid boss popup window laid out in one of four modes: soul selection, reward receipt, attack log
 * and rescue request. InitWindow or InitRescueCall fills the boss info, scroll text and buttons,
 * then BringIn plays the tween forward. Each choice handler sets _decided to lock further input
 * and reports a SelectType to the callback; when no callback was given, it dismisses with destroy
 * instead. Dismiss plays the tween backward, and TweenEnd, which the tweener calls on finish, then
 * destroys or only hides the window depending on _destroyOnDismiss. Soul selection may also create
 * a sibling PanelSelectSuperGuts panel whose tween and buttons follow this window's.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PanelRaidBossWindow : MonoBehaviour
{
	public enum RaidBossWindowType
	{
		SelectSoulNum = 0,		// ── 魂の設定
		RewardGet,				// ── 討伐報酬取得
		ViewLog,				// ── 討伐履歴反映
		HelpRequest,			// ── レイド現状と救援依頼
		
		Max
	};
	
	public enum SelectType
	{
		OK = 0,					// ・・・OKが押された
		Cancel,					// ・・・キャンセルが押された
		AnotherFriend,			// ・・・フレンド選択が押された
		Soul_3,					// ・・・魂3が押された
		Soul_1,					// ・・・魂1が押された
		SuperSoul,				// ・・・スーパー魂が押された
		Close,					// ・・・×ボタンが押された
		
		Max
	};
	
	// UIオブジェクト
	public UITweener	_tweener;
	public UITexture	_bossIcon;			// ボスアイコン
	public GameObject	_nullBossName;		// ボス名
	public UILabel		_txtBossName;
	public GameObject	_nullHPGage;		// HPゲージ
	public UIFilledSprite	_hpGage;
	public UILabel		_txtHP;
	public GameObject	_nullRewardInfo;	// 報酬情報
	public UILabel		_txtRewardPt;
	public GameObject	_nullHelpRequest;	// 救援メッセージ
	public Transform	_trResqueMsg;
	public GameObject	_panelWindow;		// ポップアップウィンドウ
	public Transform	_transBase;
	public Transform	_transTxtBase;
	public UIDraggablePanel	_scrollPanel;
	public GameObject	_nullScrollTxt;		// テキストロール
	public UILabel		_scrollText_L;
	public UILabel		_scrollText_R;
	public UILabel		_scrollText_Top;
	public UILabel		_scrollTxtLine;
	public Transform[]	_nullBtnPos;		// ボタン配置場所指定
	public Transform	_btnClose;			// 閉じるボタン
	public Transform	_btnRoot;
	public Transform	_soulIcon;			// 魂アイコン
	public GameObject	_nullBtnInfo;		// 魂情報
	public UIButton[]	_button;
	public UILabel[]	_btnLabel;
	public UISprite		_cancelBtnSprite;	// キャンセル・選び直しボタンの色
	public UIButton		_btnFriendSelect;	// 報酬を譲る相手を探す
	public UILabel[]	_btnDetail;
	public Collider		_touchBlock;
	
	// プライベート
	private readonly float		_txtBaseSizeL			= 325.0f;	// ウィンドウテキスト枠サイズ大
	/// <summary>
	/// The small height (260) is used by SelectSoulNum and HelpRequest, and the large one (325) by
	/// RewardGet and ViewLog.
	/// </summary>
	private readonly float		_txtBaseSizeS			= 260.0f;	// ウィンドウテキスト枠サイズ小
	/// <summary>
	/// Width per soul: the icon's x scale is 26 times powerNow, so 3 souls give 78.
	/// </summary>
	private readonly float		_soulIconSize			= 26.0f;	// 魂アイコンのサイズ
	/// <summary>
	/// Red styles the second button in the rescue layout and green styles it in soul selection,
	/// with the matching text effect colours below.
	/// </summary>
	private readonly Color		_btnColorRed			= new Color(0.81f, 0.03f, 0.21f, 1.0f);
	private readonly Color		_btnColorGreen			= new Color(0.56f, 1.0f, 0.24f, 1.0f);
	private readonly Color		_txtColorRed			= new Color(0.12f, 0.0f, 0.0f, 1.0f);
	private readonly Color		_txtColorGreen			= new Color(0.06f, 0.2f, 0.3f, 1.0f);
	/// <summary>
	/// One copy goes on each text line so the ruled lines line up with the names and numbers beside
	/// them.
	/// </summary>
	private readonly string		_txtUnderLine			= Text.Get("U_Panel_RaidBossWindow_94");
	private MapTextureManager	_texManager;
	private RaidBossWindowType	_windowType;
	private RaidInfo			_raidInfo;
	private UIPanel				_panelScrollText;	// テキストのクリップ
	/// <summary>
	/// True when the friend list length is at or below raid_rescue_max; SetButtons then disables
	/// the friend-select button.
	/// </summary>
	private bool				_disableAnotherFriend;
	private PanelSelectSuperGuts	_panelSuperSoul;	// スーパーガッツ選択ウィンドウ
	private bool				_enableSuperSoul;
	private Action<SelectType>	_callback;
	/// <summary>
	/// Set by any choice handler so later presses and the back key are ignored; BringIn,
	/// SetButtons, EnableButtons and UpdateRescueFriendList clear it.
	/// </summary>
	private bool				_decided;			// 決定済み
	/// <summary>
	/// Read by TweenEnd once the backward tween ends, to choose between destroying and hiding.
	/// </summary>
	private bool				_destroyOnDismiss;
	/// <summary>
	/// True from BringIn or Dismiss until TweenEnd, and blocks the back key meanwhile.
	/// </summary>
	private bool				_isPlayingTween;
	/// <summary>
	/// True while the first super-soul explanation is open, which blocks the back key until its
	/// callback runs.
	/// </summary>
	private bool				_isShowingFirstDesc;
	
	
	// 初期化
	void Awake()
	{
		// The UIPanel is cached so later layout code can set its clip range.
		_panelScrollText = _scrollPanel.gameObject.GetComponent<UIPanel>();
		// Routes the tween's finish to TweenEnd, which decides what happens after an in or out
		// animation.
		_tweener.eventReceiver = gameObject; _tweener.callWhenFinished = "TweenEnd";	// the prefab's tween hand-over
		
		// The window parts stay hidden and the touch blocker off until an init method shows them.
		_panelWindow.SetActive( false );
		_scrollPanel.gameObject.SetActive( false );
		_touchBlock.enabled = false;
		
		_panelSuperSoul = null;
		_enableSuperSoul = false;
		_decided = false;
		_destroyOnDismiss    = true;
		_isPlayingTween      = false;
		_isShowingFirstDesc = false;
	}
	
	// 更新
	void Update()
	{
		//キー入力
		if(SequenceManager.IsAndroidBack()
		&& !SequenceManager.GetBlockFlag()
		&& gameObject.activeSelf
		&& _panelWindow.activeSelf
		&& !_decided
		&& !_isPlayingTween
		&& !_isShowingFirstDesc)
		{
			// The back key acts like the close button only while the window is shown and idle: no
			// global block, no choice made, no tween running and no explanation open.
			Close();
		}
	}
	
	// 破棄
	void OnDisable()
	{
		// Stops the icon polling started by name in SetBossInfo, so it does not go on for a hidden
		// or destroyed window.
		StopCoroutine( "LoadBossIcon" );
	}
	
	// ウィンドウ初期化
	public void InitWindow( MapTextureManager mapTexManager,
							RaidBossWindowType type, RaidInfo info,
							Action<SelectType> callback )
	{
		// The window parts are shown before filling so the text and layout below act on active
		// objects.
		_panelWindow.SetActive( true );
		_scrollPanel.gameObject.SetActive( true );
		_touchBlock.enabled = true;

		_texManager = mapTexManager;
		_windowType = type;
		_raidInfo   = info;
		_enableSuperSoul = false;
		_callback   = callback;
		
		switch( type )
		{
		case RaidBossWindowType.SelectSoulNum:
			SetBossInfo();
			
			// スーパーガッツ選択ウィンドウ
			Dictionary<int, int> dic = DataManager.user.player.item;
			// Super soul is enabled when the held count under item key 5 is above zero.
			if( dic.ContainsKey( 5 ) && dic[5] > 0 )	// スーパーガッツ所持
			{
				_enableSuperSoul = true;
			}
			else
			{
				int timeLimit     = DataManager.gameinfo.settings.raid_item;
				// Otherwise it is enabled once server time reaches raid_item: with a limit of
				// 1000, time 999 gives false and 1000 gives true, and any negative limit gives
				// false.
				bool gotSuperSoul = !(timeLimit < 0 || DataManager.getServerTime() < timeLimit);
				_enableSuperSoul  = gotSuperSoul;
			}
			// The panel is created once and reused by later InitWindow calls, as a sibling placed
			// at this window's local position.
			if( _enableSuperSoul && _panelSuperSoul == null )
			{
				// 生成
				GameObject work = NGUITools.AddChild( transform.parent.gameObject, Resources.Load( "2D/Prefab/NetEvent/Panel_SupperGuts_Button" ) as GameObject );
				work.transform.localPosition = transform.localPosition;
				work.name = "PanelSelectSuperGuts";
				_panelSuperSoul = work.GetComponent<PanelSelectSuperGuts>();
				
				// 初期化
				float bonus = DataManager.gameinfo.raid.atk_up;
				// Passing this gameObject lets the panel's "SelectSuperSoul" message reach
				// SelectSuperSoul here.
				_panelSuperSoul.Initialize( gameObject, bonus );
			}
			
			// 汎用テキスト
			_scrollText_Top.gameObject.SetActive( false );
			
			// An empty left column means GetAttakers adds no leading padding lines.
			_scrollText_L.text = string.Empty;
			
			// 攻撃者名
			GetAttakers();
			
			break;
			
		case RaidBossWindowType.RewardGet:
			SetBossInfo();
			
			// 汎用テキスト
			string infoText = DataManager.raid.record.result;
			infoText += "\n\n";
			_scrollText_Top.gameObject.SetActive( true );
			_scrollText_Top.text = infoText;
			
			string fixHeadText = string.Empty;
			if( infoText.Length > 0 )
			{
				char[] splitSpecial = { '\r', '\n' };
				// The wrapped result text is counted in lines so the names start below it. For
				// "A\nB\n\n", splitting gives 4 parts, so 3 newlines go into the left column.
				string[] infoLine = _scrollText_Top.processedText.Split(splitSpecial);	// スプリットで確実な行数をとっている.
				for( int i=0; i<infoLine.Length - 1; ++i )	// 最後に空白行が入ってくるのでマイナス1する.
				{
					fixHeadText += "\n";
				}
			}
			_scrollText_L.text = fixHeadText;
			
			// 攻撃者名
			GetAttakers();
			
			break;
			
		case RaidBossWindowType.ViewLog:
			SetBossInfo();
			
			// 汎用テキスト
			_scrollText_Top.gameObject.SetActive( false );
			
			_scrollText_L.text = string.Empty;
			
			// 攻撃者名
			GetAttakers();
			
			break;
		}
		
		// テキストサイズ指定
		// the prefab's scroll bar
		if( _scrollPanel.verticalScrollBar == null )
		{
			// If the prefab has no scroll bar, one is built with a background so the scale code
			// below has objects to work on.
			_scrollPanel.verticalScrollBar = NGUITools.AddChild<UIScrollBar>( _scrollPanel.gameObject );
			_scrollPanel.verticalScrollBar.background = NGUITools.AddChild<UISprite>( _scrollPanel.verticalScrollBar.gameObject );
		}
		// the prefab's button places, two buttons with their labels
		if( _button.Length == 0 )
		{
			// If the prefab has no buttons, three position anchors and two buttons with label and
			// detail children are built, matching the indices SetButtons uses.
			_nullBtnPos = new Transform[3];
			for( int i = 0; i < 3; ++i )
			{
				_nullBtnPos[i] = NGUITools.AddChild( _panelWindow ).transform;
				_nullBtnPos[i].name = "_nullBtnPos";
			}
			_button = new UIButton[2];
			_btnLabel = new UILabel[2];
			_btnDetail = new UILabel[2];
			for( int i = 0; i < 2; ++i )
			{
				_button[i] = NGUITools.AddChild<UIButton>( _btnRoot.gameObject );
				_button[i].name = "_button" + i;
				_btnLabel[i] = NGUITools.AddChild<UILabel>( _button[i].gameObject );
				_btnDetail[i] = NGUITools.AddChild<UILabel>( _button[i].gameObject );
				_btnLabel[i].name = "_btnLabel";
				_btnDetail[i].name = "_btnDetail";
			}
		}
		Vector3  baseScale    = _transTxtBase.localScale;
		Vector4  panelClip    = _panelScrollText.clipRange;
		Vector3  barBackScale = _scrollPanel.verticalScrollBar.background.transform.localScale;
		// The clip vector is centre x, centre y, width, height. The small layout clips 240 high at
		// y 35 with a 230 bar, and the large one clips 305 high at y 0 with a 300 bar.
		if( type == RaidBossWindowType.SelectSoulNum || type == RaidBossWindowType.HelpRequest )
		{
			baseScale.y = _txtBaseSizeS;
			panelClip.y = 35.0f;
			panelClip.w = 240.0f;
			barBackScale.y = 230.0f;
		}
		else
		{
			baseScale.y = _txtBaseSizeL;
			panelClip.y = 0.0f;
			panelClip.w = 305.0f;
			barBackScale.y = 300.0f;
		}
		_transTxtBase.localScale   = baseScale;
		_panelScrollText.clipRange = panelClip;
		_scrollPanel.verticalScrollBar.background.transform.localScale = barBackScale;
		
		// スクロールバー位置
		BoxCollider scTextCol = NGUITools.AddWidgetCollider( _nullScrollTxt );
		Vector3 tmpPos = scTextCol.center;
		tmpPos.z = 0.0f;
		scTextCol.center = tmpPos;
		
		// ボタン
		SetButtons();
		
		// Resets the flags after layout; BringIn sets the tween flag again right after.
		_destroyOnDismiss    = false;
		_isPlayingTween      = false;
		_isShowingFirstDesc = false;
		
		// 生成完了。演出開始
		BringIn();
	}
	
	// ウィンドウ初期化・救援依頼レイアウト
	public void InitRescueCall( MapTextureManager mapTexManager,
								RaidInfo raidinfo, FriendInfo[] friends,
								Action<SelectType> callback )
	{
		_panelWindow.SetActive( true );
		_scrollPanel.gameObject.SetActive( true );
		_touchBlock.enabled = true;

		// パラメータのセット
		_texManager = mapTexManager;
		_windowType = RaidBossWindowType.HelpRequest;
		_raidInfo   = raidinfo;
		_callback   = callback;
		
		// ボス情報
		SetBossInfo();
		
		// レイアウト変更
		_nullHelpRequest.SetActive( true );
		// SetBossInfo may have set or started loading an icon, but this layout hides it and clears
		// its texture.
		_bossIcon.enabled = false;
		_bossIcon.mainTexture = null;
		_nullBossName.SetActive( true );
		_nullHPGage.SetActive( true );
		_nullRewardInfo.SetActive( false );
		
		// ボタンのトグル設定用
		_disableAnotherFriend = ( DataManager.user.friendList.Length <= DataManager.config.raid_rescue_max );
		
		// テキストボックス
		_scrollText_Top.gameObject.SetActive( false );
		
		// 救援依頼者フレンド格納
		GetHelperFriends( friends );
		
		// テキストサイズ指定
		Vector3  baseScale    = _transTxtBase.localScale;
		// Applies the same small text layout that InitWindow uses for HelpRequest; the fixed
		// placement below overrides parts of it.
		Vector4  panelClip    = _panelScrollText.clipRange;
		Vector3  barBackScale = _scrollPanel.verticalScrollBar.background.transform.localScale;
		baseScale.y    = _txtBaseSizeS;
		panelClip.y    = 35.0f;
		panelClip.w    = 240.0f;
		barBackScale.y = 230.0f;
		_transTxtBase.localScale   = baseScale;
		_panelScrollText.clipRange = panelClip;
		_scrollPanel.verticalScrollBar.background.transform.localScale = barBackScale;
		
		// スクロールバー位置
		BoxCollider scTextCol = NGUITools.AddWidgetCollider( _nullScrollTxt );
		Vector3 tmpPos = scTextCol.center;
		tmpPos.z = 0.0f;
		scTextCol.center = tmpPos;
		
		// ボタン
		SetButtons();
		
		// 配置
		_btnClose.localPosition               = new Vector3( 300.0f, 280.0f, 0.0f );
		// These positions come after SetButtons, because it moved _btnRoot to _nullBtnPos[2],
		// which is replaced here by y -265.
		_bossIcon.cachedTransform.localPosition   = new Vector3( -184.0f, 167.0f, -1.0f );
		_nullBossName.transform.localPosition = new Vector3( -130.0f, 186.0f, 0.0f );
		_nullHPGage.transform.localPosition   = new Vector3( -120.0f, 140.0f, 0.0f );
		_btnRoot.localPosition                = new Vector3( 0.0f, -265.0f, 0.0f );
		Vector3 localPos = _btnFriendSelect.transform.localPosition;
		localPos.y = 74.0f;
		_btnFriendSelect.transform.localPosition = localPos;
		_nullHelpRequest.transform.localPosition  = new Vector3( 12.0f, 16.0f, 0.0f );
		_trResqueMsg.localPosition             = new Vector3( -12.0f, 77.0f, -1.0f );
		// Replaces the clip set above with a 540 by 220 area centred at y -40.
		_scrollPanel.panel.clipRange          = new Vector4( 0.0f, -40.0f, 540.0f, 220.0f );
		UILabel[] scLabel = _scrollPanel.GetComponentsInChildren<UILabel>();
		foreach( UILabel l in scLabel )
		{
			Vector3 tmpLocalPos = l.cachedTransform.localPosition;
			// The label named "Text_UnderLine" moves to y 45 and every other scroll label to y 60.
			tmpLocalPos.y = (l.name == "Text_UnderLine") ? 45.0f : 60.0f;
			l.cachedTransform.localPosition = tmpLocalPos;
		}
		_transTxtBase.localPosition = new Vector3( 0.0f, 73.0f, 0.0f );
		// The text frame height becomes 220, replacing the 260 set above.
		Vector3 tmpScale  = _transTxtBase.localScale;	// フォント違うので下げといた
		tmpScale.y        = 220.0f;
		_transTxtBase.localScale = tmpScale;
			
		_destroyOnDismiss = false;
		
		// 生成完了。演出開始
		BringIn();
	}
	
	// 救援依頼者フレンド更新
	public void UpdateRescueFriendList( FriendInfo[] friends )
	{
		// テキストボックス
		_scrollText_Top.gameObject.SetActive( false );
		
		// 救援依頼者フレンド格納
		GetHelperFriends( friends );
		
		// スクロールバー位置
		BoxCollider scTextCol = NGUITools.AddWidgetCollider( _nullScrollTxt );
		Vector3 tmpPos = scTextCol.center;
		tmpPos.z = 0.0f;
		scTextCol.center = tmpPos;
		
		// スクロール位置を初期化
		_scrollPanel.DisableSpring();
		Vector3 movePos = _scrollPanel.transform.localPosition;
		movePos *= -1f;
		_scrollPanel.MoveRelative(movePos);
		
		// Allows another choice against the refreshed list.
		_decided = false;
	}
	
	// 演出開始
	public void BringIn()
	{
		_panelWindow.SetActive( true );
		_scrollPanel.gameObject.SetActive( true );
		_touchBlock.enabled = true;
		
		// Plays forward; TweenEnd is called when it finishes and clears _isPlayingTween.
		_tweener.Play( true );
		_isPlayingTween = true;
		
		// 魂ウィンドウ
		if( _enableSuperSoul && _panelSuperSoul != null )
		{
			// The super soul panel slides in along with the window when it is enabled and exists.
			_panelSuperSoul.BringIn();
		}
		
		_decided = false;
	}
	
	// 演出終了
	public void Dismiss( bool destroy )
	{
		_tweener.Play( false );
		_isPlayingTween = true;
		
		// 魂ウィンドウ
		if( _enableSuperSoul && _panelSuperSoul != null )
		{
			_panelSuperSoul.Dismiss();
		}
		
		// The flag takes effect only when the backward tween ends in TweenEnd.
		_destroyOnDismiss = destroy;
	}
	
	// 破棄
	public void DestroyWindow()
	{
		// Deactivating first runs OnDisable, which stops any icon polling before destruction.
		gameObject.SetActive( false );
		
		_texManager = null;
		_bossIcon.mainTexture = null;
		_raidInfo   = null;
		_callback   = null;
		
		// このパネル破棄
		NGUITools.Destroy( gameObject );
		
		// スーパーソウルパネル破棄
		if( _panelSuperSoul != null )
		{
			// The super soul panel is a sibling, not a child, so it has to be destroyed
			// separately.
			_panelSuperSoul.gameObject.SetActive( false );
			NGUITools.Destroy( _panelSuperSoul.gameObject );
			_panelSuperSoul = null;
		}
	}
	
	// ボタンの有効・無効をリセットする(暫定対処)
	public void EnableButtons()
	{
		// Re-enables the buttons a handler disabled, so the caller can accept a new choice without
		// reopening the window.
		for( int i = 0; i < _button.Length; ++i )
		{
			_button[i].isEnabled = true;
		}
		_decided = false;
	}
	
	// ボス情報更新
	private void SetBossInfo()
	{
		BossParam bossInfo = _raidInfo.boss_param;
		
		// アイコン
		string texName = _texManager.GetIconTexName( bossInfo.boss_eneid );
		// If the texture already shown has the wanted name, it is reused without a lookup.
		if( _bossIcon.mainTexture != null && _bossIcon.mainTexture.name == texName )
		{
			_bossIcon.enabled = true;
		}
		else
		{
			_bossIcon.enabled = false;
			
			// マネージャーからもらってくる
			if( _texManager.IsIconTextureExists( texName ) )
			{
				_bossIcon.mainTexture = _texManager.GetIconTexture( texName );
				_bossIcon.enabled     = true;
			}
			else
			{
				// まだマネージャにはテクスチャがいない.ダミーテクスチャを見せてコルーチンでロード開始。
				_bossIcon.mainTexture = _texManager.GetDummyIconTex();
				_bossIcon.enabled     = true;
				
				AssetBundleManager.Get().LoadRequest( typeof(Texture2D), "Bundle/Card_Icon", texName );
				StartCoroutine( "LoadBossIcon", texName );
			}
		}
		
		// 名前
		_nullBossName.SetActive( true );
		// The name reads as name, colon, level text, then the level number with no space between.
		_txtBossName.text = bossInfo.name + ": " + Text.Get("Common_Lvl") + bossInfo.lv;
		
		if( _windowType == RaidBossWindowType.RewardGet )
		{
			// 報酬
			_nullHPGage.SetActive( false );
			_nullRewardInfo.SetActive( true );
			// ○ポイント獲得！
			_txtRewardPt.text = DataManager.raid.record.title;
		}
		else
		{
			// HP
			_nullRewardInfo.SetActive( false );
			_nullHPGage.SetActive( true );
			// Only the label clamps hp to 0, so -50 of 1000 shows "0/1000".
			int hp = bossInfo.hp;
			if( hp < 0 )
			{
				hp = 0;
			}
			_txtHP.text = hp + "/" + bossInfo.hpMax;
			// The gauge fill is hp divided by hpMax, so 250 of 1000 fills 0.25.
			float rate = (float)bossInfo.hp / (float)bossInfo.hpMax;
			_hpGage.fillAmount = rate;
		}
		
		// Hidden for every mode; InitRescueCall shows it again after this call.
		_nullHelpRequest.SetActive( false );
	}
	
	// ボタンセット
	private void SetButtons()
	{
		// The background height is 580 for reward and log, 600 for soul selection and 620 for the
		// rescue request.
		float winSizeY = 580.0f;
		
		if( _windowType == RaidBossWindowType.RewardGet ||
			_windowType == RaidBossWindowType.ViewLog )
		{
			// 受取・閉じる（共通の位置にボタンを配置）
			_button[1].gameObject.SetActive( false );
			Vector3 nullPos = _nullBtnPos[0].localPosition;
			_btnRoot.localPosition = nullPos;
			_btnLabel[0].text = Text.Get("U_Panel_Common_17");
			
			_nullBtnInfo.SetActive( false );
			_btnFriendSelect.gameObject.SetActive( false );
		}
		else
		{
			_button[1].gameObject.SetActive( true );
			
			Vector3 nullPos;
			if( _windowType == RaidBossWindowType.SelectSoulNum )
			{
				// 負けそう。参加するボタン
				winSizeY = 600.0f;
				nullPos  = _nullBtnPos[1].localPosition;
				_btnLabel[0].text = Text.Get("PanelRaidBossWindow_731");
				_btnLabel[1].text = Text.Get("PanelRaidBossWindow_732");
				// The detail lines join the raid's full_time and part_time values with a shared
				// suffix text.
				_btnDetail[0].text = DataManager.gameinfo.raid.full_time + Text.Get("PanelRaidBossWindow_735");
				_btnDetail[1].text = DataManager.gameinfo.raid.part_time + Text.Get("PanelRaidBossWindow_735");
				
				_cancelBtnSprite.color       = _btnColorGreen;
				_button[1].defaultColor      = _btnColorGreen;
				_btnLabel[1].effectColor   = _txtColorGreen;
				
				// 魂アイコン設定
				int soulNum = DataManager.user.player.powerNow;
				// The soul icon is hidden when powerNow is zero or less.
				if( soulNum > 0 )
				{
					_soulIcon.gameObject.SetActive( true );
					Vector3 soulScale = _soulIcon.localScale;
					soulScale.x = _soulIconSize * soulNum;
					_soulIcon.localScale = soulScale;
				}
				else
				{
					_soulIcon.gameObject.SetActive( false );
				}
				
				// 魂情報
				_nullBtnInfo.SetActive( true );
				
				// 救援依頼者選択画面ボタン
				_btnFriendSelect.gameObject.SetActive( false );
			}
			else
			{
				// 救援依頼送信画面
				winSizeY = 620.0f;
				_btnLabel[0].text  = Text.Get("PanelBattleGUI_345");
				_btnLabel[1].text = Text.Get("PanelBattleGUI_346");
				_cancelBtnSprite.color      = _btnColorRed;
				_button[1].defaultColor     = _btnColorRed;
				_btnLabel[1].effectColor  = _txtColorRed;
				nullPos = _nullBtnPos[2].localPosition;
				
				// 救援依頼者選択画面ボタン
				_btnFriendSelect.gameObject.SetActive( true );
				// UpdateColor right after the enable toggle makes the button show its new state
				// immediately.
				if( _disableAnotherFriend )
					_btnFriendSelect.isEnabled = false;
				else
					_btnFriendSelect.isEnabled = true;
				_btnFriendSelect.UpdateColor( _btnFriendSelect.isEnabled, true );
				
				// 魂情報
				_nullBtnInfo.SetActive( false );
			}
			_btnRoot.localPosition = nullPos;
		}
		
		// 背景サイズ指定
		Vector3 baseScale = _transBase.localScale;
		// Only the height of the background changes; its other scale values are kept.
		baseScale.y       = winSizeY;
		_transBase.localScale = baseScale;
		
		_decided = false;
	}
	
	// 参加者名をセット
	private void GetAttakers()
	{
		string  realText  = string.Empty;
		string  underLine = string.Empty;
		int     lineCnt   = 0;
		
		// Leading lines already in the left column, such as the reward header padding, are counted
		// so the right column and the underlines get the same blank lines; lineCnt includes them.
		if( _scrollText_L.text.Length > 0 )
		{
			char[] splitSpecial = { '\r', '\n' };
			string[] textLine = _scrollText_L.processedText.Split(splitSpecial);
			for( int i=0; i<textLine.Length - 1; ++i )
			{
				realText  += "\n";
				underLine += "\n";
				++lineCnt;
			}
		}
		
		// 攻撃者名・下線
		string  chaName  = Text.Get("PanelRaidBossWindow_736");
		// The header line gets its own underline.
		underLine += _txtUnderLine;
		++lineCnt;
		
		// With no attackers, the "none" text joins the header line, the right column is hidden and
		// one extra underline is added.
		if( _raidInfo.attacker.Length == 0 )
		{
			chaName += Text.Get("PanelRaidBossWindow_737");
			_scrollText_R.gameObject.SetActive( false );
			underLine = underLine + "\n" + _txtUnderLine;
			++lineCnt;
		}
		else
		{
			// Each attacker adds one line to the names, the damage column and the underlines,
			// keeping the three columns in step.
			foreach( RaidAttacker atker in _raidInfo.attacker )
			{
				chaName = chaName + "\n" + atker.name;
				realText = realText + "\n" + atker.damage + Text.Get("PanelRaidBossWindow_738");
				underLine = underLine + "\n" + _txtUnderLine;
				++lineCnt;
			}
			_scrollText_R.gameObject.SetActive( true );
			_scrollText_R.text = realText;
		}
		// Appended rather than assigned, so any leading padding stays in place.
		_scrollText_L.text += chaName;
		
		// 行数調整
		int maxLines = 7;
		// Underlines are padded up to 7 lines, or 5 in soul selection. The header and two
		// attackers give lineCnt 3, so the log view adds 4 more; a count already at the limit adds
		// none.
		if( _windowType == RaidBossWindowType.SelectSoulNum )
		{
			maxLines = 5;
		}
		for( int i=lineCnt; i<maxLines; ++i )
		{
			underLine = underLine + "\n" + _txtUnderLine;
		}
		_scrollTxtLine.text = underLine;
	}
	
	// 救援依頼者セット
	private void GetHelperFriends( FriendInfo[] friends )
	{
		string friendName = string.Empty;
		string friendLv   = string.Empty;
		string underLine  = string.Empty;
		int    lineCnt    = 0;
		// フレンド情報を整形して詰める
		foreach( FriendInfo fri in friends )
		{
			friendName = friendName + fri.name;
			friendLv   = friendLv + Text.Get("Panel_Option_Social") + " " + fri.lv;
			underLine  = underLine + _txtUnderLine;
			// A newline goes only between entries, so no line trails and lineCnt ends equal to the
			// number of friends.
			if( ++lineCnt < friends.Length )
			{
				friendName = friendName + "\n";
				friendLv   = friendLv + "\n";
				underLine  = underLine + "\n";
			}
		}
		_scrollText_L.text = friendName;
		_scrollText_R.gameObject.SetActive( true );
		_scrollText_R.text = friendLv;
		
		// 行数調整
		for( int i=lineCnt; i<5; ++i )
		{
			// Pads to 5 underlines: 2 friends get 3 more, and an empty list gets 5, each after a
			// newline.
			underLine = underLine + "\n" + _txtUnderLine;
		}
		_scrollTxtLine.text = underLine;
	}
	
	// フレンド一覧の取得
	private FriendInfo[] SamplingFriends()
	{
		// Returns the user's friend list as stored in DataManager.
		return DataManager.user.friendList;
	}
	
	// 確定
	private void OK()
	{
		// Once a choice is made, repeated presses are ignored until something clears _decided.
		if( _decided )
		{ return; }
		
		SoundManager.GetSePlayer().PlaySE("SE_FIX");
		
		// This window's buttons and the super soul button are both locked while the caller handles
		// the choice.
		for( int i = 0; i < _button.Length; ++i )
		{
			_button[i].isEnabled = false;
		}
		
		if( _panelSuperSoul != null )
		{
			_panelSuperSoul.EnableButton( false );
		}
		
		_decided = true;
		// Without a callback there is no one to act on the choice, so the window dismisses itself
		// and is destroyed.
		if( _callback == null )
		{
			Dismiss( true );
		}
		else
		{
			// In soul selection the first button reports Soul_3; every other mode reports OK.
			SelectType type = SelectType.OK;
			if( _windowType == RaidBossWindowType.SelectSoulNum )
			{
				type = SelectType.Soul_3;
			}
			_callback( type );
		}
	}
	
	// キャンセル
	private void Cancel()
	{
		if( _decided )
		{ return; }
		
		for( int i = 0; i < _button.Length; ++i )
		{
			_button[i].isEnabled = false;
		}
		
		if( _panelSuperSoul != null )
		{
			_panelSuperSoul.EnableButton( false );
		}
		
		_decided = true;
		if( _callback == null )
		{
			Dismiss( true );
		}
		else
		{
			// In soul selection the second button reports Soul_1 with the fix sound; every other
			// mode reports Cancel with the cancel sound. The sound plays only when a callback
			// exists.
			SelectType type = SelectType.Cancel;
			if( _windowType == RaidBossWindowType.SelectSoulNum )
			{
				SoundManager.GetSePlayer().PlaySE("SE_FIX");
				type = SelectType.Soul_1;
			}
			else
			{
				SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
			}
			_callback( type );
		}
	}
	
	// フレンド選択ボタン
	private void FriendSelect()
	{
		if( _decided )
		{ return; }
		
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		
		// Only _decided is set here; the buttons stay enabled.
		_decided = true;
		if( _callback == null )
		{
			Dismiss( true );
		}
		else
		{
			_callback( SelectType.AnotherFriend );
		}
	}
	
	// スーパー魂ボタン
	private void SelectSuperSoul()
	{
		// ボタン操作を止める
		for( int i = 0; i < _button.Length; ++i )
		{
			// Called by message from the super soul panel, which has already locked its own
			// button; this window's buttons are locked here.
			_button[i].isEnabled = false;
		}
		
		// スーパー魂に入ったのがはじめてだったら説明を出し、そうでなければ選択完了を返す
		if( !DataManager.user.player.CheckClientFlag( USER_FLAGS.READ_SUPER_GUTS ) )
		{
			// The first time, the explanation opens and the choice is reported only from its
			// callback; the flag blocks the back key until then.
			_isShowingFirstDesc = true;
			FirstDesc.ShowFirstDesc( delegate()
			{
				// 「選択する」押下
				
				// 演出中にレイドボスダイアログが閉じられてしまった場合は無視する
				DebugUtils.Assert( this != null, "Lambda execution , Object is NULL" );
				// A destroyed Unity object compares equal to null, so a callback arriving after
				// the window was destroyed does nothing.
				if( this == null ) {
					return;
				}
				
				if( _callback == null )
				{
					Dismiss( true );
				}
				else
				{
					_callback( SelectType.SuperSoul );
				}
				
				_isShowingFirstDesc = false;
			}, eFirstDescID.SUPER_GUTS, this.transform.parent.gameObject );
		}
		else
		{
			if( _callback == null )
			{
				Dismiss( true );
			}
			else
			{
				_callback( SelectType.SuperSoul );
			}
		}
	}
	
	// 閉じる
	private void Close()
	{
		if( _decided )
		{ return; }
		
		// The close button and the back key both come through here and report Close.
		SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
		
		for( int i = 0; i < _button.Length; ++i )
		{
			_button[i].isEnabled = false;
		}
		
		if( _panelSuperSoul != null )
		{
			_panelSuperSoul.EnableButton( false );
		}
		
		_decided = true;
		if( _callback == null )
		{
			Dismiss( true );
		}
		else
		{
			_callback( SelectType.Close );
		}
	}
	
	// 演出終了
	private void TweenEnd()
	{
		_isPlayingTween = false;
		
		// A finished forward tween needs no action; a finished backward tween destroys or hides
		// the window as Dismiss chose.
		if( _tweener.direction == AnimationOrTween.Direction.Forward )
		{
			// 表示する
		}
		else
		{
			// 消す
			if( _destroyOnDismiss )
			{
				DestroyWindow();
			}
			else
			{
				// Hiding without destroying keeps the object, so BringIn or an init method can
				// show it again.
				_panelWindow.SetActive( false );
				_scrollPanel.gameObject.SetActive( false );
				_touchBlock.enabled = false;
			}
		}
	}
	
	//ボスアイコンを取得
	private IEnumerator LoadBossIcon( string texName )
	{
		Texture2D icon = null;
		// Polls once per frame until the asset manager returns a Texture2D with the requested
		// name.
		while( icon == null )
		{
			icon = AssetBundleManager.Get().GetObject( typeof(Texture2D), texName ) as Texture2D;
			yield return null;
		}
		
		_bossIcon.enabled = false;
		_bossIcon.mainTexture = icon;
		
		_bossIcon.enabled = true;
		
		yield return null;
	}
}
