/*
 * Drives a character-detail panel: it shows a card's art, stats, skills, abilities, next quest and
 * a spinning 3D model, and routes menu actions back to a parent object. Initialize must run first;
 * it supplies the 2D camera and parent and picks the side-menu buttons for the calling context.
 * Each Show call compares the incoming card with the stored _cardInfo to decide what to reload. It
 * requests textures, voices and the model from the asset bundle manager, then polls for them in
 * coroutines started by string name; StopCoroutines cancels those polls before every Show and
 * Hide. Finger-gesture handlers zoom the card, arm spins and trigger the skill motion, while
 * Update applies the decaying spin, stun timing and gyro-driven hologram. Map and compose statics
 * are captured in Awake and written back by ResetStaticData after SelectGo or Compose changes
 * them.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// メインメニュー側で表示するキャラ情報.
/// </summary>
public class CharaInfo : MonoBehaviour {
	[SerializeField]
	public UIViewport _modelView;					///< キャラモデル表示用カメラ
	[SerializeField]
	public GameObject _panelInfo;					///< 2d情報
	[SerializeField]
	public GameObject _nullCharaCard;				///< 2dキャラクターカードルート
	[SerializeField]
	public GameObject _nullCardPara;				///< カードテクスチャ押下判定のオブジェクト
	[SerializeField]
	public UITexture _cardTex;						///< キャラクターカード
	[SerializeField]
	public UILabel _labelAtk;						///< 攻撃力
	[SerializeField]
	public UILabel _labelHP;						///< HP
	[SerializeField]
	public PanelCamera cameraPanel;					///< カメラパネル
	[SerializeField]
	public GameObject _nullChara3d;				///< 3dキャラクターモデルルート
	[SerializeField]
	public GameObject _nullCharaData;				///< キャラ詳細情報の表示ルート
	[SerializeField]
	public BoxCollider _colliderCharaIcon;			///< 回転させるキャラアイコンのコライダー
	[SerializeField]
	public BoxCollider _colliderCharaCard;			///< カードのコライダー
	[SerializeField]
	public Transform _nullCharaModel;				///< 動的に生成するキャラモデルの親ノード
	[SerializeField]
	public GameObject _nullDramaSelect;			///< パネルドラマ選択の親ノード
	[SerializeField]
	public UILabel _txtLv;							///< 現在のレベル情報
	[SerializeField]
	public UILabel _txtCost;						///< パーティ編成時に必要なコスト
	[SerializeField]
	public UISprite _growthLv;						///< 成長レート表示アイコン
	[SerializeField]
	public UILabel _txtGrowthRate;					///< 成長レートの数値表示
	[SerializeField]
	public Transform _nullLimitBreak;				///< リミットブレイク用各LMインジケータのインスタンス親ノード
	[SerializeField]
	public Transform _curLimitBreak;				///< 現在のLMインジケータ
	[SerializeField]
	public Transform _maxLimitBreak;				///< 最大LMインジケータ
	[SerializeField]
	public UILabel _txtWeaponName;					///< 装備している武器の名前
	[SerializeField]
	public UILabel _txtWeaponNameShadow;			///< 装備している武器の名前（影用テキスト）
	[SerializeField]
	public UILabel _txtWeaponType;					///< 装備している武器の武器種
	[SerializeField]
	public UISprite _weaponTypeIcon;				///< 装備している武器の武器種アイコン
	[SerializeField]
	public UISprite _weaponRank;					///< 装備している武器のランク
	[SerializeField]
	public UILabel _txtSpSkill;					///< 必殺スキルの名前
	[SerializeField]
	public UILabel _txtManaNum;					///< 必殺スキルのマナ表示
	[SerializeField]
	public UILabel _txtSpSkillInfo;				///< 必殺スキルの詳細
	[SerializeField]
	public UILabel _txtProfile;					///< キャラクター設定
	[SerializeField]
	public UILabel _txtIllust;						///< イラスト担当者名
	[SerializeField]
	public UILabel _txtCV;							///< ボイス担当者名
	[SerializeField]
	public UILabel _questName;						///< ゴールしていないキャラなら次のクエスト名を表示する
	[SerializeField]
	public UILabel _questInfo;						///< クエスト詳細
	[SerializeField]
	public GameObject _nullCharaIcon;				///< キャラアイコンのルート
	[SerializeField]
	public UITexture[] _questCharaIcon;			///< クエスト条件キャラのアイコン表示
	[SerializeField]
	public UIButton _goQuestBtn;					///< ゴールしていないキャラならクエストへ行くボタンを表示
	[SerializeField]
	public UIDraggablePanel _dragPanel;			///< キャラ詳細項目リストのドラッグパネル
	[SerializeField]
	public UITable _infoTable;						///< 各項目のリスト表示を行うテーブル
	[SerializeField]
	public Transform[] _nullDetail;				///< 詳細項目の入れ替え座標
	[SerializeField]
	public Transform[] _detailBase;				///< 詳細項目表示ルート
	[SerializeField]
	public Transform _nullSpCardInfo;				///< カードプロフィール表示ルート
	[SerializeField]
	public Transform _spCardInfoBase;				///< カードプロフィール表示用タイトルルート
	[SerializeField]
	public UILabel _txtSpCardInfo;					///< カードプロフィール表示
	[SerializeField]
	public UISprite _manaIcon;						///< マナアイコン表示
	[SerializeField]
	public UISprite[] _abilityIcon;				///< 確定アビリティのアイコン表示（キャラ特性）
	[SerializeField]
	public GameObject[] _nullAbilityItem;			///< 確定アビリティのアイコン表示ルート（キャラ特性）
	[SerializeField]
	public UISprite _weaponAbilityIcon;			///< 武器の固有アビリティ表示（武器）
	[SerializeField]
	public UILabel[] _weaponAbilityName;			///< 武器の固有アビリティ表示名（武器）
	[SerializeField]
	public WeaponInfo _weaponInfo;					///< 武器詳細情報ウィンドウ
	[SerializeField]
	public CharaInfoSub _subWindow;				///< スキル、アビリティ詳細情報ウィンドウ
	[SerializeField]
	public GameObject[] _menuButtons;				///< 戦闘前情報ウィンドウを開いた際に表示するボタン
	[SerializeField]
	public UISprite _backBtnSprite;				///< 戻るボタンのスプライト
	[SerializeField]
	public UITexture _hologram;					///< カードに重ねるホログラム
	[SerializeField]
	public UITexture _bgtext;						///< iPadの背景テキスト

	/// <summary>
	/// Stays null until Initialize; the tap, finger-down and drag handlers return early while it is
	/// null, so gestures do nothing before initialization.
	/// </summary>
	private UnityEngine.Camera _cam2d;

	/// <summary>
	/// When true, double taps on Null_Card play a touch sound and CameraBack slides cameraPanel
	/// away before clearing the flag.
	/// </summary>
	private bool _cameraPanelLoaded = false;		///< カメラパネルが読み込まれたか
	private int _portraitTap = 0;					///< キャラの顔をタップされたかのタップ回数

	private PanelDramaSelect _panelDramaSelect;		///< パネルドラマ選択

	/// <summary>
	/// Receives the OnClickGo, OnClickExit, OnClickMap and OnClickCompose messages, and is handed
	/// to PanelDramaSelect as its own notify target.
	/// </summary>
	private GameObject _parentObj;					///< 完了通知先
	private SideMenuType _menuType;					///< 戦闘前情報ウィンドウを開いた部分を識別するID

	private UITweener[] _cardTween;					///< カードアニメーション再生用
	private GameObject _charaModel;					///< キャラ表示モデルのルート
	/// <summary>
	/// Two slots filled from entries 1 and 2 of CharacterFactory.CreateCharacter; Update and Show
	/// reset the scale of each slot's parent transform to one.
	/// </summary>
	private GameObject[] _weaponModel;				///< 装備武器(2つの持ち手両方)のルート

	private UIButton _btnPlayDrama;					///< パネルドラマ選択のボタン

	/// <summary>
	/// StopVoice stops this source and destroys its game object before any new voice starts, so at
	/// most one voice tracked here is playing.
	/// </summary>
	private AudioSource _currentVoice = null;		///< 再生中のボイス

	/// <summary>
	/// Show compares its idx, ID and weaponid against the incoming card to decide whether the
	/// texture, the model or only the text must be rebuilt.
	/// </summary>
	private CardInfo _cardInfo;						///< 参照するカード情報
	private string _cardTexName;					///< 表示するキャラのカード画像名
	private string[] _questIconName;				///< 表示するキャラアイコン名
	private int _rarity;							///< キャラのレアリティ 3以上はホログラム表示可
	/// <summary>
	/// -1 means no playable quest; SelectGo looks this ID up and returns without changing map state
	/// when no digest matches.
	/// </summary>
	private int _playableQuestId;					///< プレイ可能なクエストID
	private string _spSkillVoice;					///< 必殺スキルのボイス名
	private string _meetVoice;						///< 挨拶のボイス名
	private bool _isSpMotionPlaying;				///< 必殺スキルモーション再生中か
	private bool _zoomIn;							///< カード拡大中か
	private bool _rotateCharacter;					///< キャラを回転させるか
	/// <summary>
	/// Spin speed in degrees per frame, taken from one drag move's magnitude. Update decays it by
	/// 10% each frame above 0.4 and snaps it to zero once it drops below 0.4.
	/// </summary>
	private float _rotAngle;						///< 回転角度
	private int _rotDirection;						///< 回転方向
	/// <summary>
	/// Sum of the per-frame angles while spinning faster than 0.4. Crossing 1800 after the spin
	/// slows down triggers the stun motion, and crossing 18000 also switches the idle motion to
	/// MotionWalkWarn.
	/// </summary>
	private float _stunRotAccumulate;				///< 回転量の累積
	/// <summary>
	/// Idle motion that ShowCardItems, SetCharaModel, Hide(false) and the stun timer cross-fade
	/// back to; each Show resets it to MotionWalk.
	/// </summary>
	private eCharaMotionState _normalWalkMotion;	///< 通常時の待機モーション
	private Texture2D _dummyCardTex;				///< 読み込み中に表示するカード画像
	private Texture2D _loadedTexHiRes;				///< 高解像度カード画像
	private TweenColor _tweenColorHolo;				///< ホログラムのカラーアニメーション
	private bool _isGoButtonActive;					///< クエストへ行くボタンが有効か
	/// <summary>
	/// The four fields from here are the map and compose-base values captured in Awake, which
	/// ResetStaticData writes back.
	/// </summary>
	private SeqMap.MapType _curMapType;				///< 遷移前のマップ種別
	private int _curAreaID;							///< 遷移前のエリアID
	private int _curTownID;							///< 遷移前のタウンID
	private long _curComposeBase;					///< 遷移前の合成ベースキャラ
	/// <summary>
	/// While true, Update advances _timeSkillAnimePassTime and cross-fades to _normalWalkMotion
	/// once it reaches _timeSkillAnimeAllTime; the skill-motion tap, SetCharaModel and Hide clear
	/// it.
	/// </summary>
	private bool _bSkillAnimeTimeHandle;			///< モーション時間を管理するか
	private float _timeSkillAnimeAllTime;			///< モーションの総時間
	private float _timeSkillAnimePassTime;			///< モーションの経過時間
	private const float _COL_BTN_OFF_R = 0.369f;	///< イベントボタン表示色
	private const float _COL_BTN_OFF_G = 1f;
	private const float _COL_BTN_OFF_B = 0.247f;

	private const float _COL_BTN_ON_R = 1f;			///< イベントボタン非表示色
	private const float _COL_BTN_ON_G = 0.247f;
	private const float _COL_BTN_ON_B = 0.247f;

	private readonly Color _disableColTxt = new Color(0.588f, 0.588f, 0.588f, 1f);	///< 未装備スキルテキスト用カラー
	private readonly Color _disableColIcon = new Color(0.22f, 0.24f, 0.314f, 1f);	///< 未装備スキルアイコン用カラー

	private readonly Color _lockBtnOff = new Color(_COL_BTN_OFF_R, _COL_BTN_OFF_G, _COL_BTN_OFF_B);
	private readonly Color _lockBtnOn = new Color(_COL_BTN_ON_R, _COL_BTN_ON_G, _COL_BTN_ON_B);

	/// <summary>
	/// PlayTweens uses this centre and size while the card is unzoomed, and switches to the zero
	/// centre and the full 960 x 640 size while zoomed.
	/// </summary>
	private readonly Vector3 _cardColliderCenter = new Vector3(-265, 0, 0);					///< カード用コライダー中央
	private readonly Vector3 _cardColliderSize = new Vector3(416, 640, 0);					///< カード用コライダーサイズ
	private readonly Vector3 _cardColliderSizeFull = new Vector3(960, 640, 0);				///< カード用コライダーサイズ(カード拡大時)

	/// <summary>
	/// Caption scale shrinks in proportion once a name exceeds this count. For example, a
	/// 15-character skill name gets an x scale of 36 * 10 / 15 = 24 instead of 36.
	/// </summary>
	private readonly int _maxSpSkillTxtNum = 10;				///< 必殺スキル名の最大文字数
	private readonly float _defSpSkillFontSize = 36f;			///< 必殺スキル名のフォントサイズ
	private readonly int _maxAbilityTxtNum = 5;					///< アビリティ名の最大文字数
	private readonly float _defAbilityFontSize = 28f;			///< アビリティ名のフォントサイズ
	private readonly int _maxExInfoTxtNum = 14;					///< 追加情報の最大文字数
	private readonly float _defExInfoFontSize = 30f;			///< 追加情報のフォントサイズ

	///スプライトアニメ用スプライト名
	private static readonly string[] _manaIconName = new string[]{
																"btl_gui_jem_blue_02",
																"btl_gui_jem_green_02",
																"btl_gui_jem_purple_02",
																"btl_gui_jem_red_02",
																"btl_gui_jem_yellow_02"
															};

	/// 武器のランク表示アイコン名の配列
	private static readonly string[] _weaponRankIconName = new string[]{
																	"main_gui_GradeIcon_C_01",			//!< ランク0
																	"main_gui_GradeIcon_C_01",			//!< ランク1
																	"main_gui_GradeIcon_B_01",			//!< ランク2
																	"main_gui_GradeIcon_A_01",			//!< ランク3
																	"main_gui_GradeIcon_S_01",			//!< ランク4
																};
	/// 成長レートアイコン名の配列
	private static readonly string[] _growthTypeName = new string[]{
																"main_gui_logo_growth_02",			//!< JOB_NORMAL
																"main_gui_logo_growth_03",			//!< JOB_MELEE
																"main_gui_logo_growth_01",			//!< JOB_RANGE
															};
	/// 武器のランク名
	private static readonly string[] _weaponRankName = new string[]{
																"C",					//!< ランク0
																"C",					//!< ランク1
																"B",					//!< ランク2
																"A",					//!< ランク3
																"S"						//!< ランク4
																};
	/// 武器種名
	private static readonly string[] _weaponTypeName = new string[]{
																	Text.Get("CharaInfo_963"),				//!< Sword
																	Text.Get("CharaInfo_964"),				//!< Polearm
																	Text.Get("CharaInfo_965"),				//!< Axe
																	Text.Get("CharaInfo_966"),				//!< Staff
																	Text.Get("CharaInfo_967"),				//!< Bow
																	Text.Get("CharaInfo_968"),				//!< Added
																	Text.Get("CharaInfo_v2_555"),
																	Text.Get("CharaInfo_v2_556"),
																	Text.Get("CharaInfo_v2_557"),
																	Text.Get("CharaInfo_v2_558"),
																	Text.Get("CharaInfo_v2_559") };

	/// メニューのボタン
	enum ButtonType {
		/// <summary>
		/// When Awake builds the buttons, each member's name becomes both the button object's name
		/// and the method UIButtonMessage calls on this component, so these names must match the
		/// methods PlayDrama, Compose, Back and Map below.
		/// </summary>
		PlayDrama,						//!< パネルドラマ
		Compose,						//!< キャラ合成
		Back,							//!< 戻る
		Map,							//!< マップへ
		/// <summary>
		/// Count only; sizes the button array and ends the loops over it.
		/// </summary>
		Max,
	};

	/// キャラ詳細項目
	enum DetailType {
		/// <summary>
		/// Order is the index into _nullDetail and _detailBase.
		/// </summary>
		Skill,							//!< キャラスキル
		Ability,						//!< キャラアビリティ
		NextQuest,						//!< 未クリアの場合はゴール可能なクエストを表示
		Profile,						//!< プロフィール
		ExtraInfo,						//!< 追加情報（イラスト、CV）
		/// <summary>
		/// Count only; Awake creates one detail row per member before it.
		/// </summary>
		Max,
	}

	/// 戦闘前情報ウィンドウを開いた部分を識別するID
	public enum SideMenuType {
		/// <summary>
		/// Stored by Initialize; it chooses the visible buttons there and later changes the back
		/// sound, the exit route, the go-to-quest button and whether unequipped abilities can be
		/// tapped.
		/// </summary>
		Party,							//!< パーティ編成
		Compose,						//!< キャラ合成
		Reward,							//!< キャラ合成報酬
		Scenario,						//!< Scenario報酬
		Helper,							//!< ヘルパー選択テーブル
		Ability,						//!< アビリティツリーから
		Max,
	}

	#region MonoBehaviour methods.
	/// <summary>
	/// 初期化.
	/// </summary>
	void Awake() {
		// the prefab's side menu buttons (each sends its own name), detail rows, ability icons (each in its own item) and weapon ability label
		if( _menuButtons.Length == 0 ) {
			// One child per ButtonType, in enum order.
			_menuButtons = new GameObject[(int)ButtonType.Max];
			for( int i = 0; i < _menuButtons.Length; i++ ) {
				// Each child gets a collider for hits, a UIButton for visuals, and a
				// UIButtonMessage that sends its own name to this object, so clicking Back calls
				// Back().
				GameObject b = _menuButtons[i] = NGUITools.AddChild( gameObject );
				b.name = ((ButtonType)i).ToString();
				b.AddComponent<BoxCollider>();
				b.AddComponent<UIButton>();
				UIButtonMessage m = b.AddComponent<UIButtonMessage>();
				m.target = gameObject;
				m.functionName = b.name;
			}
		}
		if( _nullDetail.Length == 0 ) {
			// The fresh int array exists only to give DetailType.Max elements; every row then gets
			// exactly one child used as its height base.
			_nullDetail = System.Array.ConvertAll( new int[(int)DetailType.Max], i => NGUITools.AddChild( gameObject ).transform );
			_detailBase = System.Array.ConvertAll( _nullDetail, t => NGUITools.AddChild( t.gameObject ).transform );
		}
		if( _abilityIcon.Length == 0 ) {
			// Three ability items, each with its own BoxCollider and a UISprite child, so
			// _abilityIcon[i].transform.parent is the item whose collider and name InitAbility
			// sets.
			_nullAbilityItem = System.Array.ConvertAll( new int[3], i => NGUITools.AddChild( gameObject ) );
			_abilityIcon = System.Array.ConvertAll( _nullAbilityItem, g => {
				g.AddComponent<BoxCollider>();
				return NGUITools.AddChild<UISprite>( g );
			} );
		}
		if( _weaponAbilityName.Length == 0 ) _weaponAbilityName = new UILabel[] { NGUITools.AddChild<UILabel>( gameObject ) };
		// InitAbility renames and toggles the collider on the weapon ability icon's parent. When
		// the icon sits directly under this object, it is moved under a fresh collider-bearing
		// child so those writes never touch this object itself.
		if( _weaponAbilityIcon.transform.parent == transform ) { GameObject g = NGUITools.AddChild( gameObject ); g.AddComponent<BoxCollider>(); _weaponAbilityIcon.transform.parent = g.transform; }
		_cam2d = null;
		_panelDramaSelect = null;

		// Tweens on the card root drive zooming. Playing them backwards here starts the card
		// unzoomed and sets the small collider.
		_cardTween = _nullCharaCard.GetComponents<UITweener>();
		// Kept for PanelDramaSelect.Initialize, which receives the drama button.
		_btnPlayDrama = _menuButtons[(int)ButtonType.PlayDrama].GetComponent<UIButton>();
		PlayTweens( false );

		_zoomIn = false;
		_isSpMotionPlaying = false;
		_rotAngle = 0.0f;
		_stunRotAccumulate = 0.0f;
		_rotDirection = 1;

		_playableQuestId = -1;
		_cardInfo = null;
		_cardTexName = string.Empty;
		_charaModel = null;
		// Two slots to match the two weapon roots SetCharaModel receives.
		_weaponModel = new GameObject[2];
		_weaponModel[0] = _weaponModel[1] = null;
		_currentVoice = null;

		// Same length as _questCharaIcon so SetQuestCharaIcon can walk both arrays with one index.
		_questIconName = new string[_questCharaIcon.Length];

		_panelInfo.SetActive( false );
		_nullChara3d.gameObject.SetActive( false );

		_dummyCardTex = null;
		_loadedTexHiRes = null;

		_tweenColorHolo = _hologram.gameObject.GetComponent<TweenColor>();
		_isGoButtonActive = false;

		// Snapshot taken before SelectGo or Compose can overwrite these statics, so
		// ResetStaticData can restore the state that existed when this panel was created.
		_curMapType = SeqMap._currentMapType;
		_curAreaID = SeqMap._currentAreaID;
		_curTownID = SeqMap._currentTownID;
		_curComposeBase = SeqCompose._baseCharaIdx;

		_bSkillAnimeTimeHandle = false;
		_timeSkillAnimeAllTime = 0.0f;
		_timeSkillAnimePassTime = 0.0f;

		_normalWalkMotion = eCharaMotionState.MotionWalk;
		_cameraPanelLoaded = false;
		_portraitTap = 0;
	}

	void Start()
	{
		_hologram.gameObject.SetActive( false );
		// On iPad the special-card info block and the weapon window are drawn at 80% scale.
		_nullSpCardInfo.localScale = (Utility.CheckForIPAD() == true) ? new Vector3(0.8f, 0.8f, 0.8f) : new Vector3(1.0f, 1.0f, 1.0f);
		_weaponInfo.transform.localScale = (Utility.CheckForIPAD() == true) ? new Vector3(0.8f, 0.8f, 0.8f) : new Vector3(1.0f, 1.0f, 1.0f);
	}

	void Update()
	{
		// Spin, motion timing and hologram all wait until a model exists.
		if( _charaModel == null )
			return;

		// The skill motion was started from a tap; once the animation no longer reports it
		// playing, the flag clears and each weapon holder's scale is set back to one.
		if( _isSpMotionPlaying )
		{
			string sMotionSkill = eCharaMotionState.MotionSkill.ToString();
			if( false == _charaModel.animation.IsPlaying(sMotionSkill) )
			{
				_isSpMotionPlaying = false;
				for( int i = 0; i < _weaponModel.Length; i++ )
				{
					if( _weaponModel[i] != null )
						_weaponModel[i].transform.parent.localScale = Vector3.one;
				}
			}
		}

		// Stun fires once a spin has slowed below 0.8 after more than 1800 degrees in total, with
		// no skill motion or stun already playing. For example, a single flick of 200 adds roughly
		// 200 / 0.1 = 2000 degrees before snapping to zero, so it stuns. A flick of 150 adds about
		// 1500 and does not stun unless another drag adds more before it stops.
		if( ( _rotAngle < 0.8f ) && ( _stunRotAccumulate > 1800.0f ) && ( false == _isSpMotionPlaying ) && ( false == _charaModel.animation.IsPlaying(eCharaMotionState.MotionStun.ToString()) ) )
		{
			//playing stun animation.
			_charaModel.animation.CrossFade( eCharaMotionState.MotionStun.ToString() );
			_bSkillAnimeTimeHandle = true;

			// Reaching 18000 degrees needs repeated drags that keep the spin alive; from then on
			// the idle motion is MotionWalkWarn until the next Show.
			if( _stunRotAccumulate > 18000.0f )
			{
				_normalWalkMotion = eCharaMotionState.MotionWalkWarn;
			}
			// Update cross-fades back to the idle motion after 3 seconds of stun, and the
			// accumulation restarts from zero.
			_timeSkillAnimeAllTime = 3.0f;
			_timeSkillAnimePassTime = 0.0f;
			_stunRotAccumulate = 0.0f;
		}

		// Fast branch: rotate, count toward stun, then decay. Show sets exactly 0.4, which skips
		// this branch and lands in the next one.
		if( _rotAngle > 0.4f )
		{
			// Dragging right gives direction -1 and dragging left gives +1 (see
			// CharaInfo_OnFingerDragMove).
			float currentRotAngle = _rotAngle * _rotDirection;
			_stunRotAccumulate += _rotAngle;

			_nullCharaModel.Rotate( Vector3.up, currentRotAngle );
			// A 10% decay per frame; the snap to zero below 0.4 makes a flick stop instead of
			// creeping forever.
			_rotAngle = _rotAngle * 0.9f;
			if( _rotAngle < 0.4f )
				_rotAngle = 0.0f;
		}
		else if( _rotAngle > 0.0f )
		{
			// Speeds in (0, 0.4] rotate steadily without decay and without adding to the stun
			// total; this is the slow idle turn that Show starts with 0.4.
			float currentRotAngle = _rotAngle * _rotDirection;
			_nullCharaModel.Rotate( Vector3.up, currentRotAngle );
		}
		else
		{
			// Only a fully stopped model clears the stun total, so a flick that has already
			// stopped does not count toward the next one.
			_stunRotAccumulate = 0.0f;
		}

		if( _bSkillAnimeTimeHandle )
		{
			_timeSkillAnimePassTime += Time.deltaTime;
			// Time.deltaTime makes the 3-second stun independent of frame rate.
			float progress = _timeSkillAnimePassTime / _timeSkillAnimeAllTime;
			if( progress >= 1.0f )
			{
				_bSkillAnimeTimeHandle = false;
				_charaModel.animation.CrossFade( _normalWalkMotion.ToString() );
			}
		}

		// The hologram is only for cards of rarity 3 or more, only while unzoomed, and only on
		// devices with a gyroscope. The first frame shows it black with its colour tween off.
		if( _rarity >= 3 && !_zoomIn ) {
			if( SystemInfo.supportsGyroscope ) {

				if( !_hologram.gameObject.activeSelf ) {
					_hologram.gameObject.SetActive( true );
					_tweenColorHolo.enabled = false;
					_hologram.color = Color.black;
				}

				// Nothing happens until Input.gyro.enabled is true. A rotation rate above 0.6
				// (Unity reports it in radians per second) starts the colour tween forward.
				// HoloTweenEnd then plays it back and disables it, which lets this check fire
				// again.
				if( Input.gyro.enabled && _hologram.gameObject.activeSelf ) {
					Vector3 w = Input.gyro.rotationRateUnbiased;

					if( !_tweenColorHolo.enabled && w.magnitude > 0.6f ) {
						_tweenColorHolo.enabled = true;
						_tweenColorHolo.Play( true );
					}
				}
			}
		}
	}

	/// <summary>
	/// 破棄.
	/// </summary>
	public void Destroy() {
		// Called explicitly by the owner rather than through a Unity message. It stops pending
		// loads and the voice, drops the texture and tween references, and destroys the model
		// immediately.
		StopCoroutines();
		StopVoice();

		_cardTex = null;
		_loadedTexHiRes = null;

		if( _cardTween != null ) {
			for( int i = 0; i < _cardTween.Length; i++ )
				_cardTween[i] = null;
			_cardTween = null;
		}

		if( _charaModel != null ) {
			_charaModel.animation.Stop();
			DestroyImmediate( _charaModel );
			_charaModel = null;
		}
	}


	/// <summary>
	/// 画面タップ イベントの登録.
	/// </summary>
	void OnEnable()
	{
		// The FingerGestures events are static, so every subscription here is paired with a
		// removal in OnDisable; a disabled panel then receives no gestures.
		FingerGestures.OnFingerTap += CharaInfo_OnFingerTap;
		FingerGestures.OnFingerDown += CharaInfo_OnFingerDown;
		FingerGestures.OnFingerDragBegin += CharaInfo_OnFingerDragBegin;
		FingerGestures.OnFingerDragMove += CharaInfo_OnFingerDragMove;
		FingerGestures.OnFingerDoubleTap += CharaInfo_OnFingerDoubleTap;
		FingerGestures.OnFingerUp += this.CharaInfo_OnFingerUp;
	}


	/// <summary>
	/// 画面タップ イベントの解除.
	/// </summary>
	void OnDisable () {
		FingerGestures.OnFingerTap -= CharaInfo_OnFingerTap;
		FingerGestures.OnFingerDown -= CharaInfo_OnFingerDown;
		FingerGestures.OnFingerDragBegin -= CharaInfo_OnFingerDragBegin;
		FingerGestures.OnFingerDragMove -= CharaInfo_OnFingerDragMove;
		FingerGestures.OnFingerDoubleTap -= CharaInfo_OnFingerDoubleTap;
		FingerGestures.OnFingerUp -= this.CharaInfo_OnFingerUp;
	}

	/// <summary>
	/// 指が離れた時.
	/// </summary>
	/// <param name="fingerIndex"></param>
	/// <param name="fingerPos"></param>
	/// <param name="timeHeldDown"></param>
	void CharaInfo_OnFingerUp(int fingerIndex, Vector2 fingerPos, float timeHeldDown)
	{
		// Resets the tap count whenever any finger lifts.
		this._portraitTap = 0;
	}

	/// <summary>
	/// 画面タップ イベント.
	/// </summary>
	/// <param name="fingerIndex"></param>
	/// <param name="fingerPos"></param>
	void CharaInfo_OnFingerDoubleTap(int fingerIndex, Vector2 fingerPos)
	{
		// Uses NGUI's last UI hit rather than a raycast of its own; disabled colliders count as no
		// hit.
		RaycastHit hitInfo = UICamera.lastHit;
		string objectName = string.Empty;
		if( ( hitInfo.collider != null ) && ( hitInfo.collider.enabled == true ) ) {
			objectName = hitInfo.collider.gameObject.name;
		}

		if( objectName == "Null_Card" )
		{
			if( this._cameraPanelLoaded == true ) {
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			}
		}
	}

	/// <summary>
	/// 画面のタッチ イベント.
	/// </summary>
	/// <param name="fingerIndex"></param>
	/// <param name="fingerPos"></param>
	void CharaInfo_OnFingerTap (int fingerIndex, Vector2 fingerPos) {
		// Taps are ignored until Initialize has supplied a camera and while the info panel is
		// hidden.
		if( _panelInfo.activeSelf == false || _cam2d == null )
			return;

		bool changeCard = false;
		// While zoomed, a tap anywhere zooms back out, whatever it hits.
		if( _zoomIn == true )
		{
			_zoomIn = false;
			changeCard = true;
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		}
		else
		{
			RaycastHit hitInfo = UICamera.lastHit;
			string objectName = string.Empty;
			if( ( hitInfo.collider != null ) && ( hitInfo.collider.enabled == true ) ) {
				objectName = hitInfo.collider.gameObject.name;
			}

			// Tapping Panel_CharaCard zooms in and starts the high-resolution download;
			// LoadHiResCharaCard returns at once if this card's texture is already loaded.
			if( objectName == "Panel_CharaCard") {
				bool isLoadHiResCard = true;

				if( isLoadHiResCard == true ) StartCoroutine( "LoadHiResCharaCard" );

				_zoomIn = true;
				changeCard = true;
				SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
			}
			else if( objectName == "CharaIcon" ) {
				// 必殺スキルモーションとボイスを再生
				if( _charaModel != null && _isSpMotionPlaying == false )
				{
					// Clears any running stun timer so Update does not cross-fade away from the
					// skill motion. The queued idle motion follows the skill motion, and
					// _isSpMotionPlaying blocks re-triggering until Update sees the skill motion
					// end.
					_bSkillAnimeTimeHandle = false;

					charaParameter param = DataManager.chara.get( _cardInfo.ID );

					_charaModel.animation.CrossFade( eCharaMotionState.MotionSkill.ToString() );

					_charaModel.animation.CrossFadeQueued( _normalWalkMotion.ToString() );

					_isSpMotionPlaying = true;
					StopVoice();
					_currentVoice = SoundManager.GetSePlayer().PlayVoice( _spSkillVoice, Vector3.zero );
					
					// Stops any spin and discards the accumulated rotation so the skill motion
					// does not lead into a stun.
					_rotAngle = 0.0f;
					_stunRotAccumulate = 0.0f;
				}
			}
		}

		if( changeCard == true ) {
			PlayTweens( _zoomIn );
		}
	}

	/// <summary>
	/// 画面タップ開始 イベント.
	/// </summary>
	/// <param name="fingerIndex"></param>
	/// <param name="fingerPos"></param>
	void CharaInfo_OnFingerDown (int fingerIndex, Vector2 fingerPos) {
		if( _panelInfo.activeSelf == false || _cam2d == null )
			return;
		// Cards other than units and evolving weapons leave the open windows alone.
		if( _cardInfo != null && _cardInfo.type != CardType.Unit && _cardInfo.type != CardType.WeaponEvolve )
			return;

		// The raycast uses the panel's 2D camera at the finger position. Presses on the weapon
		// info, an ability or a drama object return here, so those objects' own handlers can
		// toggle their windows without this closing them first.
		Ray ray = _cam2d.ScreenPointToRay(fingerPos);
		RaycastHit hit;
		if( Physics.Raycast(ray, out hit) ) {
			string objectName = hit.collider.gameObject.name;

			if( objectName == "WeaponInfo" ||
			    objectName.Contains("Ability") ||
			    objectName.Contains("Drama"))
				return;
		}

		// Hiding subwindow here.
		if( _subWindow.IsWindowOpen() ) {
			// Any other press closes the skill or ability window, the weapon window and the drama
			// picker. For an evolving-weapon card the weapon window is part of the display and
			// stays open.
			_subWindow.Toggle();
		}
		if( _cardInfo.type != CardType.WeaponEvolve ) {
			if( _weaponInfo.IsWindowOpen() ) {
				_weaponInfo.Toggle();
			}
		}
		// パネルドラマ選択ウィンドウを閉じる
		this.CloseDramaSelectWindow();
	}

	/// <summary>
	/// スワイプ開始 イベント.
	/// </summary>
	/// <param name="fingerIndex"></param>
	/// <param name="fingerPos"></param>
	/// <param name="startPos"></param>
	void CharaInfo_OnFingerDragBegin (int fingerIndex, Vector2 fingerPos, Vector2 startPos) {
		// A drag only arms rotation when it begins on the character icon collider.
		if( _cam2d == null || _charaModel == null )
			return;

		// ドラッグ開始位置でキャラをロック
		RaycastHit hitInfo = UICamera.lastHit;
		if( ( hitInfo.collider != null ) && ( hitInfo.collider == _colliderCharaIcon ) ) {
			_rotateCharacter = true;
		}
	}

	/// <summary>
	/// タップ&スワイプ移動 イベント.
	/// </summary>
	/// <param name="fingerIndex"></param>
	/// <param name="fingerPos"></param>
	/// <param name="delta"></param>
	void CharaInfo_OnFingerDragMove (int fingerIndex, Vector2 fingerPos, Vector2 delta) {
		if( _cam2d == null || _charaModel == null || !_rotateCharacter )
			return;

		#region 制御コード
		// Only the first move after a drag begins sets the spin, because the flag is cleared
		// below. For example, a delta of (30, 40) sets 50 degrees per frame with direction -1,
		// because x is positive.
		_rotAngle = delta.magnitude;
		if( delta.x > 0.0f )
			_rotDirection = -1;
		else
			_rotDirection = 1;
		#endregion 制御コード

		_rotateCharacter = false;
	}
	#endregion MonoBehaviour methods.

	#region Public methods.
	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="cam2d"></param>
	/// <param name="parent"></param>
	public void Initialize(UnityEngine.Camera cam2d, GameObject parent, SideMenuType type) {
		// The model viewport renders through the same camera that the tap raycasts use.
		_cam2d = cam2d;
		_modelView.sourceCamera = _cam2d;

		_parentObj = parent;

		// Loaded once and reused as the placeholder while each card texture streams in.
		if( _dummyCardTex == null ) {
			_dummyCardTex = Resources.Load( "2D/Texture/Card/card_reverse_v00_00") as Texture2D;
		}

		// Button sets per context: Party shows all of them; Compose shows Back and Map; Reward,
		// Helper and Ability show only Back; Scenario shows Back, Map and PlayDrama. Party,
		// Compose and Helper use the back-arrow sprite, and the rest use the OK sprite.
		switch( type ) {
		case SideMenuType.Party:			// メインからの場合全表示
			for( int i = 0; i < _menuButtons.Length; i++ )
				_menuButtons[i].SetActive( true );
			_backBtnSprite.spriteName = "main_gui_icon_logo_13";			// 戻るアイコン "<"
			_backBtnSprite.transform.localScale = new Vector3( 100, 25 );
			break;
		case SideMenuType.Compose:		// キャラ合成では戻る、マップ以外非表示
			for( int i = 0; i < _menuButtons.Length; i++ ) {
				if( i == (int)ButtonType.Back || i == (int)ButtonType.Map )
					_menuButtons[i].SetActive( true );
				else
					_menuButtons[i].SetActive( false );
			}
			_backBtnSprite.spriteName = "main_gui_icon_logo_13";			// 戻るアイコン "<"
			_backBtnSprite.transform.localScale = new Vector3( 100, 25 );
			break;
		case SideMenuType.Reward:		// キャラ合成報酬
		case SideMenuType.Helper:		// ヘルパー選択テーブル
		case SideMenuType.Ability: {	// アビリティツリー
			for( int i = 0; i < _menuButtons.Length; i++) {
				if( i == (int)ButtonType.Back )
					_menuButtons[i].SetActive( true );
				else
					_menuButtons[i].SetActive( false );
			}
			if( type == SideMenuType.Helper ) {
				_backBtnSprite.spriteName = "main_gui_icon_logo_13";		// 戻るアイコン "<"
				_backBtnSprite.transform.localScale = new Vector3( 100, 25 );
			}
			else {
				_backBtnSprite.spriteName = "main_gui_logo_ok_01";			// 編成アイコン
				_backBtnSprite.MakePixelPerfect();
			}
			break;
		}
		case SideMenuType.Scenario: {
			for( int i=0; i < _menuButtons.Length; ++i )
			{
				if(i == (int)ButtonType.Back ||
				 	i == (int)ButtonType.Map ||
				 		i == (int)ButtonType.PlayDrama )
				{
					_menuButtons[i].SetActive( true );
				}
				else
				{
					_menuButtons[i].SetActive( false );
				}
			}
			_backBtnSprite.spriteName = "main_gui_logo_ok_01";			// 編成アイコン
			_backBtnSprite.MakePixelPerfect();
			break;
		}
		}
		// InitCharaInfo reads this later to re-show Compose for Party and to decide the drama
		// button for Party and Scenario.
		_menuType = type;
	}

	/// <summary>
	/// 編成前の情報表示.
	/// </summary>
	/// <param name="card"></param>
	public void Show( CardInfo card ) {
		// Must run before any field below changes, because the pending coroutines read
		// _cardTexName and _cardInfo.
		StopCoroutines();

		_panelInfo.SetActive( true );

		_nullChara3d.gameObject.SetActive(false);

		// 0.4 produces the slow constant idle turn in Update; the model root also returns to its
		// unrotated pose.
		_rotAngle = 0.4f;
		_stunRotAccumulate = 0.0f;
		_normalWalkMotion = eCharaMotionState.MotionWalk;
		_rotDirection = 1;
		_nullCharaModel.localRotation = Quaternion.identity;
		_isSpMotionPlaying = false;
		_meetVoice = string.Empty;
		_spSkillVoice = string.Empty;

		AssetBundleManager bundleManager = AssetBundleManager.Get();
		bool isReset = true;
		// A different idx or ID counts as a new card. The texture reloads only when the ID
		// changes, and the model rebuilds only for a unit whose ID or weapon changed. For example,
		// another copy of the same character with the same weapon keeps both and only refreshes
		// the text.
		if( _cardInfo == null || card.idx != _cardInfo.idx || _cardInfo.ID != card.ID ) {
			if( _cardInfo == null || card.ID != _cardInfo.ID ) {
				//カード画像
				string path = "Bundle/Card_OrgSize";
				// The ID is zero-padded to five digits, so ID 42 requests cha_2d_card_00042.
				_cardTexName = string.Format("cha_2d_card_{0:D5}", card.ID);
				bundleManager.LoadRequest(typeof(Texture2D), path, _cardTexName);
				// The placeholder shows, and the card collider and tap object stay off until
				// LoadCharaCard swaps in the real texture.
				_cardTex.mainTexture = _dummyCardTex;
				_cardTex.MarkAsChangedLite();

				_colliderCharaCard.enabled = false;

				_nullCardPara.SetActive( false );

				StartCoroutine( "LoadCharaCard" );
				// ShowCardItems is skipped in this case: LoadCharaCard re-enables the card
				// collider, and SetCharaModel shows the model.
				isReset = false;
			}
			if( card.type == CardType.Unit ) {
				if( _charaModel == null || _cardInfo == null || card.ID != _cardInfo.ID || card.weaponid != _cardInfo.weaponid ) {
					if( _charaModel != null ) {
						_charaModel.animation.Stop();
						DestroyImmediate( _charaModel );
						_charaModel = null;
					}

					// LoadCharacter queues the bundle loads; LoadCharaModel waits for them and
					// then builds the model.
					CharacterFactory.LoadCharacter( card.ID, card.weaponid, false, eCharaType.PLAYER );
					StartCoroutine( "LoadCharaModel" );
				}
			} else {
				if( _charaModel != null ) {
					_charaModel.animation.Stop();
					DestroyImmediate( _charaModel );
					_charaModel = null;
				}
			}

			// Assigned before the Init methods read it. It is also in place before LoadCharaModel
			// reaches SetCharaModel, which happens only after at least one yield.
			_cardInfo = card;
			// Clearing this forces the next zoom to download the new card's high-resolution image.
			_loadedTexHiRes = null;
			if( card.type == CardType.Unit ) {
				InitCharaInfo();
			} else {
				InitReinforceInfo();
			}
		} else {
			// Same card: restart only the loads an earlier StopCoroutines may have cut off, judged
			// by the placeholder still showing or the model still missing.
			if( _cardTex.mainTexture == _dummyCardTex ) {
				StartCoroutine( "LoadCharaCard" );
			}
			if( card.type == CardType.Unit && _charaModel == null ) {
				StartCoroutine( "LoadCharaModel" );
			}
			if( card.type == CardType.Unit && _charaModel != null ) {
				// 基本的に3Dモデルを再読込すると武器の位置補正ができないので基本アクションでは再構築しない
				for( int i = 0; i < _weaponModel.Length; i++ ) {
					if( _weaponModel[i] != null ) {
						_weaponModel[i].transform.parent.localScale = Vector3.one;
					}
				}
			}

		}

		// Hidden on every Show; Update re-shows it for cards of rarity 3 or more.
		_hologram.gameObject.SetActive( false );

		if( card.type == CardType.Unit ) {
			// ID 42 gives VOICE_00042_1 for the greeting used by PlayVoice and VOICE_00042_2 for
			// the skill-tap voice; both are requested now so they are ready when played.
			_meetVoice = string.Format("VOICE_{0:D5}_1", card.ID);		// ボイス
			_spSkillVoice = string.Format("VOICE_{0:D5}_2", card.ID);	// ボイス
			AssetBundleManager.Get().LoadRequest( typeof(AudioClip), "Bundle/Voice", _spSkillVoice );
			AssetBundleManager.Get().LoadRequest( typeof(AudioClip), "Bundle/Voice", _meetVoice );
		} else {
			// For non-unit cards the weapon window must be open exactly when the card is an
			// evolving weapon, so Toggle runs only when the current state disagrees.
			if( ( card.type == CardType.WeaponEvolve && !_weaponInfo.IsWindowOpen() )
			  || ( card.type != CardType.WeaponEvolve && _weaponInfo.IsWindowOpen() ) ) {
				_weaponInfo.Toggle();
			}
			if( _subWindow.IsWindowOpen() ) {
				_subWindow.Toggle();
			}
		}

		// After a short delay, ShowCardItems re-enables the card collider and shows the existing
		// model.
		if( isReset == true )
		{
			_colliderCharaCard.enabled = false;
			StartCoroutine( "ShowCardItems" );
		}
	}

	/// <summary>
	/// カード画像を指定して情報表示.
	/// </summary>
	/// <param name="card"></param>
	/// <param name="cardTex"></param>
	public void Show( CardInfo card, Texture2D cardTex ) {
		// Overload for callers that already hold the card texture. No card bundle load happens,
		// and the spin speed and model rotation are left as they were, unlike the other overload.
		StopCoroutines();
		_stunRotAccumulate = 0.0f;
		_normalWalkMotion = eCharaMotionState.MotionWalk;

		_panelInfo.SetActive( true );
		_nullCardPara.SetActive( true );
		_cardTex.mainTexture = cardTex;
		_cardTex.MarkAsChangedLite();
		_isSpMotionPlaying = false;
		_meetVoice = string.Empty;
		_spSkillVoice = string.Empty;

		// The same change test as the other overload, but only the model and the text are rebuilt
		// here.
		if( _cardInfo == null || _cardInfo.idx != card.idx || _cardInfo.ID != card.ID ) {
			if( card.type == CardType.Unit ) {
				if( _charaModel == null || _cardInfo == null || card.ID != _cardInfo.ID || card.weaponid != _cardInfo.weaponid ) {
					if( _charaModel != null ) {
						_charaModel.animation.Stop();
						DestroyImmediate( _charaModel );
						_charaModel = null;
					}

					CharacterFactory.LoadCharacter( card.ID, card.weaponid, false, eCharaType.PLAYER );
					StartCoroutine( "LoadCharaModel" );
				}
			} else {
				if( _charaModel != null ) {
					_charaModel.animation.Stop();
					DestroyImmediate( _charaModel );
					_charaModel = null;
				}
			}

			_cardInfo = card;
			_loadedTexHiRes = null;
			if( card.type == CardType.Unit ) {
				InitCharaInfo();
			} else {
				InitReinforceInfo();
			}
		} else if( card.type == CardType.Unit && _charaModel == null ) {
			StartCoroutine( "LoadCharaModel" );
		}

		_hologram.gameObject.SetActive( false );

		if( card.type == CardType.Unit ) {
			_meetVoice = string.Format("VOICE_{0:D5}_1", card.ID);	// ボイス
			_spSkillVoice = string.Format("VOICE_{0:D5}_2", card.ID);	// ボイス
			AssetBundleManager.Get().LoadRequest( typeof(AudioClip), "Bundle/Voice", _spSkillVoice );
			AssetBundleManager.Get().LoadRequest( typeof(AudioClip), "Bundle/Voice", _meetVoice );
		} else {
			if( ( card.type == CardType.WeaponEvolve && !_weaponInfo.IsWindowOpen() )
			  || ( card.type != CardType.WeaponEvolve && _weaponInfo.IsWindowOpen() ) ) {
				_weaponInfo.Toggle();
			}
			if( _subWindow.IsWindowOpen() ) {
				_subWindow.Toggle();
			}
		}

		// This overload always finishes through ShowCardItems, which restores the collider after
		// 0.1 seconds.
		_colliderCharaCard.enabled = false;
		StartCoroutine( "ShowCardItems" );
	}

	/// <summary>
	/// 情報非表示.
	/// </summary>
	public void Hide() {
		// Parameterless form used where only hiding is needed.
		Hide( true );
	}

	/// <summary>
	/// 情報非表示.
	/// </summary>
	public void Hide( bool hide ) {
		// Hide(false) re-shows the panel and 3D root and resumes the idle motion; Hide(true) hides
		// both and stops the animation. Either way, pending loads, the voice and the stun timer
		// are cleared.
		StopCoroutines();

		StopVoice();
		_panelInfo.SetActive( !hide );
		_nullChara3d.gameObject.SetActive( !hide );

		if( hide ) {
			// 詳細表示も同時に閉める
			if( _weaponInfo.IsWindowOpen() ) {
				_weaponInfo.Toggle();
			}
			if( _subWindow.IsWindowOpen() ) {
				_subWindow.Toggle();
			}
		}

		// パネルドラマ選択ウィンドウ
		if( _panelDramaSelect != null ) {
			// ドラマボタンを押すと閉じてしまうための処置.
			if( _panelDramaSelect.IsDramaPlayed() && _panelDramaSelect.IsWindowOpen()) {
				// After a drama has been played, an open picker follows this hide state instead of
				// being dismissed.
				_panelDramaSelect.Hide(hide);
			} else {
				CloseDramaSelectWindow();
			}
		}

		// 編成でHideしたときは編成、メインメニューに戻るときは待機モーションにする
		if(_charaModel != null) {
			if( hide ) {
				_charaModel.animation.Stop();
			} else {
				_charaModel.animation.CrossFade( _normalWalkMotion.ToString() );
			}
			_isSpMotionPlaying = false;
		}

		_bSkillAnimeTimeHandle = false;
		_timeSkillAnimeAllTime = 0.0f;
		_timeSkillAnimePassTime = 0.0f;
	}

	/// <summary>
	/// カードのインデックスを取得.
	/// </summary>
	/// <returns></returns>
	public long GetCardIdx()
	{
		// Returns -1 when no card has been shown; otherwise it asserts that idx is non-zero.
		if( _cardInfo == null )
			return -1;

		DebugUtils.Assert( _cardInfo.idx != 0, "Invalid CardIndex was specified:" + _cardInfo.idx );
		return _cardInfo.idx;
	}
	#endregion Public methods.

	#region Private methods.
	/// <summary>
	/// ホログラムの光るタイミングを取るtweenの再生.
	/// </summary>
	void HoloTweenEnd()
	{
		// After the forward pass the tween plays back. After the backward pass it is disabled,
		// which re-arms the gyro check in Update.
		if( _tweenColorHolo.direction == AnimationOrTween.Direction.Forward ) {
			_tweenColorHolo.Play( false );
		} else {
			_tweenColorHolo.enabled = false;
		}
	}

	/// <summary>
	/// ウィンドウのアニメーション.
	/// </summary>
	/// <param name="forward">順方向か</param>
	void PlayTweens( bool forward ) {
		if( Utility.CheckForIPAD() ) {
			// On iPad the background text is visible only while zoomed.
			_bgtext.gameObject.SetActive( forward );
		}

		// Forward plays zoom the card in and backward plays zoom it out.
		for( int i = 0; i < _cardTween.Length; i++ ) {
			_cardTween[i].Play( forward );
		}

		Vector3 center = _cardColliderCenter;
		Vector3 size = _cardColliderSize;
		if( forward ) {
			center = Vector3.zero;
			size = _cardColliderSizeFull;
		}
		_colliderCharaCard.center = center;
		_colliderCharaCard.size = size;
	}

	/// <summary>
	/// 並列ルーチンを停止.
	/// </summary>
	void StopCoroutines() {
		// These names must match the names used with StartCoroutine(string), because Unity can
		// stop string-started coroutines only by name.
		StopCoroutine( "LoadCharaCard" );
		StopCoroutine( "LoadHiResCharaCard" );
		StopCoroutine( "LoadCharaModel" );
		StopCoroutine( "ShowCardItems" );
		StopCoroutine( "SetQuestCharaIcon" );
	}

	/// <summary>
	/// ロードを間引いた場合にユーザーに見せる小技.
	/// </summary>
	IEnumerator ShowCardItems() {
		// The 0.1-second delay keeps the card untappable briefly after Show. The model root is
		// shown and set to idle only if a model already exists.
		yield return new WaitForSeconds( 0.1f );
		_colliderCharaCard.enabled = true;

		if( _charaModel != null ) {
			_nullChara3d.gameObject.SetActive( true );

			_charaModel.animation.CrossFade( _normalWalkMotion.ToString() );
			yield return null;
		}

		yield return null;
	}

	/// <summary>
	/// キャラクターカードを読み込む.
	/// </summary>
	/// <returns></returns>
	IEnumerator LoadCharaCard() {
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		Texture2D tex = null;
		// Polls once per frame until the bundle manager returns the texture named by _cardTexName,
		// then enables the card tap object and collider.
		while( tex == null ) {
			tex = bundleManager.GetObject(typeof(Texture2D), _cardTexName, null) as Texture2D;
			yield return null;
		}
		_nullCardPara.SetActive( true );
		_colliderCharaCard.enabled = true;

		_cardTex.mainTexture = tex;
		_cardTex.MarkAsChangedLite();

		yield return null;
	}

	/// <summary>
	/// キャラクターカードの高解像度テクスチャを取得する.
	/// </summary>
	/// <returns></returns>
	IEnumerator LoadHiResCharaCard() {
		// The cache lasts for the current card only, because Show clears it whenever the card
		// changes.
		if( _loadedTexHiRes != null ) {	// 読み込んでいる場合は再取得しない
			yield break;
		}

		SequenceManager.ShowOSProgressIcon( true );

		// The ID is zero-padded to five digits with a .scr suffix. French reads from the Card_FR
		// folder, and every other language reads from Resource/Card.
		string path = string.Format("cha_2d_card_{0:D5}.scr", _cardInfo.ID);
		DeliverFileInfo info = null;
		info = new DeliverFileInfo("Resource/Card", path);

		if( Text.Language == Language.JAPANESE ) {
			info = new DeliverFileInfo( "Resource/Card", path );
		}
		else if( Text.Language == Language.FRENCH ) {
			info = new DeliverFileInfo( "Resource/Card_FR", path );
		}

		bool isLoaded = false;
		WebClient wc = null;
		// The callback may arrive after the panel is destroyed; Unity's overloaded == then reports
		// this as null, and the callback returns without touching fields.
		DataManager.accessor.downloadFile( ( WebClient _wc ) => {
			SequenceManager.ShowOSProgressIcon( false );
			if( this == null ) {	// 読み込み中に戻られると画面更新されずに落ちるので
				return;
			}
			isLoaded = true;
			wc = _wc;
		}, info );

		// Yields one frame at a time until the download callback has run.
		while( isLoaded == false ) {
			yield return new WaitForSeconds( 0.0f );
		}

		// On a missing client or any error, the current low-resolution texture stays in place.
		if( wc == null || wc.getLastError() != WebClient.Error.NO_ERROR ) {
			yield break;
		}

		// 復号化
		byte[] encodedData = wc.bytes;
		// The payload goes through ServerProvider.DecodeRotData before it is read as image data,
		// and the client is disposed once the bytes are taken.
		byte[] tmp = ServerProvider.DecodeRotData( encodedData );
		wc.Dispose();
		wc = null;

		// Unity's LoadImage replaces the texture's size and format with those of the decoded
		// image, so the constructor arguments only create the object.
		_loadedTexHiRes = new Texture2D(960, 640, TextureFormat.ASTC_RGB_6x6, false );
		_loadedTexHiRes.LoadImage( tmp );

		_nullCardPara.SetActive( true );
		_colliderCharaCard.enabled = true;
		_cardTex.mainTexture = _loadedTexHiRes;
		_cardTex.MarkAsChangedLite();

		yield return null;
	}

	/// <summary>
	/// キャラクター情報表示.
	/// </summary>
	/// <returns></returns>
	IEnumerator LoadCharaModel() {
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		// キャラクターコンポーネントの読み込みが終わるまで待つ
		int count = 1;
		// Starting count at 1 makes the loop yield at least once. It waits until the bundle
		// manager has no pending requests at all, which includes the voice clips Show queues in
		// the same call.
		while( count > 0 ) {
			count = bundleManager.GetLoadRequestNum();
			yield return null;
		}

		SetCharaModel();
		yield return null;
	}

	/// <summary>
	/// キャラクターをキャプチャ領域に設定.
	/// </summary>
	void SetCharaModel() {

		// The returned array holds the body at index 0 and the two weapon roots at indices 1 and
		// 2.
		GameObject[] charas = CharacterFactory.CreateCharacter( eCharaType.PLAYER, _cardInfo.ID, _cardInfo.weaponid);
		_charaModel = charas[0];
		_weaponModel[0] = charas[1];
		_weaponModel[1] = charas[2];

		Transform tr = _charaModel.transform;
		tr.parent = _nullCharaModel;
		tr.localPosition = Vector3.zero;
		tr.localScale = Vector3.one;
		// Starts the model turned 20 degrees about Y; the idle spin continues from this angle.
		_nullCharaModel.localRotation = Quaternion.AngleAxis( 20.0f, Vector3.up );

		// Every object in the model hierarchy is moved to the Player layer.
		int layer = LayerMask.NameToLayer("Player");
		SetLayerRecursively( _charaModel, layer );

		_nullChara3d.gameObject.SetActive(true);
		_charaModel.animation.CrossFade( _normalWalkMotion.ToString() );
		// A fresh model starts in its idle motion with no stun timer pending.
		_bSkillAnimeTimeHandle = false;
		_timeSkillAnimeAllTime = 0.0f;
		_timeSkillAnimePassTime = 0.0f;
	}

	/// <summary>
	/// キャラ情報初期化.
	/// </summary>
	void InitCharaInfo() {
		// A unit card uses the scrolling detail list, with every detail row on and the
		// special-card profile hidden; later steps may switch off NextQuest and ExtraInfo.
		_nullCharaData.SetActive( true );
		_dragPanel.gameObject.SetActive( true );
		for( int i = 0; i < _nullDetail.Length; i++ ) {
			_nullDetail[i].gameObject.SetActive( true );
		}
		_nullSpCardInfo.gameObject.SetActive(false);


		charaParameter chara = DataManager.chara.get( _cardInfo.ID );
		// Drives whether Update shows the hologram.
		_rarity = chara.rarity;

		_labelHP.text = _cardInfo.HP.ToString();
		_labelAtk.text = _cardInfo.ATK.ToString();

		//	レベル
		_txtLv.text = _cardInfo.LevelPerMaxText( true );

		//	ゲージは0～4の5個 上限解放回数は0～4
		int growth = chara.growth;
		// Growth selects both the icon and the text key; for example, growth 2 gives
		// main_gui_logo_growth_01 and Growth_Rate_02.
		_growthLv.spriteName = _growthTypeName[growth];
		_growthLv.MakePixelPerfect();
		_txtGrowthRate.text = Text.Get("Growth_Rate_0" + growth);

		//LM情報
		Vector3 v = _maxLimitBreak.localScale;
		// Gauge widths are the weapon window's gage size times the maximum and current limit-break
		// counts. The parent is then shifted by that size times its own x scale times (4 -
		// maximum); for example, size 20, scale 1 and maximum 2 shift it by 40.
		v.x = _weaponInfo._gageSize*chara.limit_break;
		_maxLimitBreak.localScale = v;

		v = _curLimitBreak.localScale;
		v.x = _weaponInfo._gageSize*_cardInfo.limit_break;
		_curLimitBreak.localScale = v;

		Vector3 p = _nullLimitBreak.localPosition;
		float x = _weaponInfo._gageSize*_nullLimitBreak.localScale.x*(4-chara.limit_break);
		p.x = x;
		_nullLimitBreak.localPosition = p;

		//	コスト
		_txtCost.text = chara.cost.ToString();

		//武器情報
		weaponParameter weapon = DataManager.weapon.get( _cardInfo.weaponid );
		if( weapon != null ) {
			_txtWeaponName.text = weapon.name;
			_txtWeaponNameShadow.text = weapon.name;
			_txtWeaponType.text = _weaponTypeName[(int)weapon.type];
			// Types below 6 map to icon type+1, so type 0 gives weapon_icon_01. Types from 6 up
			// map to type-1, so type 7 gives weapon_icon_06.
			if( (int)weapon.type < 6 ) {
				_weaponTypeIcon.spriteName = "weapon_icon_0" + ( (int)weapon.type + 1 );
			} else {
				// 追加種の場合種追加以前分は練習用の武器なのでリソースが無い。
				_weaponTypeIcon.spriteName = "weapon_icon_0" + ( (int)weapon.type - 1 );
			}
			_weaponRank.spriteName = _weaponRankIconName[weapon.rank];
		} else {
			_txtWeaponName.text = string.Empty;
			_txtWeaponNameShadow.text = string.Empty;
			_txtWeaponType.text = string.Empty;
			// With no weapon, the text is cleared and the rank icon falls back to entry 0; the
			// type icon keeps its previous sprite.
			_weaponRank.spriteName = _weaponRankIconName[0];
		}
		// 左からせり出る武器情報ウィンドウの初期化
		_weaponInfo.Initialize(gameObject, _cardInfo);

		Vector3 res = _weaponInfo.transform.localPosition;
		// Character cards place the weapon window at y = -53; evolving-weapon cards use 185 in
		// InitReinforceInfo.
		res.y = -53;
		_weaponInfo.transform.localPosition = res;

		// カードの必殺スキルの設定
		string spSkill = chara.skillname.Replace("\n", " ");
		_txtSpSkill.text = spSkill;

		_txtSpSkillInfo.lineWidth = 340;

		// スキルの長さでフォントサイズを切り替え
		Vector3 sclSpSkillCaption = _txtSpSkill.transform.localScale;
		if( spSkill.Length > _maxSpSkillTxtNum ) {
			sclSpSkillCaption.x = _defSpSkillFontSize * _maxSpSkillTxtNum / spSkill.Length;
		} else {
			sclSpSkillCaption.x = _defSpSkillFontSize;
		}
		_txtSpSkill.transform.localScale = sclSpSkillCaption;

		_txtSpSkillInfo.text = chara.skilltext;

		//整形されたテキストを取得。
		string processedText = _txtSpSkillInfo.processedText;
		processedText = StringExtensions.ReProcessText(processedText);	//足された文字列制御文字が改行に変化する前情報を再現

		//整形前後でテキストが変化した場合は行幅を広げて再設定する。
		if( _txtSpSkillInfo.processedText != processedText )
		{
			_txtSpSkillInfo.lineWidth += (int)(_txtSpSkillInfo.transform.localScale.x*0.7f);
			_txtSpSkillInfo.text = processedText;
		}

		//整形後のテキストの行数を算出.
		char[] split = {'\r', '\n'};
		// Height is 95 plus one y-scale step per extra non-empty line; three lines with a y scale
		// of 30 give 95 + 60 = 155.
		string[] lines = processedText.Split( split, System.StringSplitOptions.RemoveEmptyEntries );

		float textHeight = 95.0f;

		textHeight += _txtSpSkillInfo.transform.localScale.y * ( lines.Length - 1 );

		Vector3 scl = _detailBase[(int)DetailType.Skill].localScale;
		scl.y = textHeight;
		_detailBase[(int)DetailType.Skill].localScale = scl;

		// キャラの特性表示
		InitAbility( chara, weapon );

		// 必殺スキル残量のセット
		JOB_TYPE type = (JOB_TYPE)chara.jobtype;
		// The mana icon follows the element of the character's job, and the count shows as x
		// followed by the skill cost.
		ELEMENT_TYPE mana = Constants.GetJobMana(type);
		_manaIcon.spriteName = _manaIconName[(int)mana];
		_txtManaNum.text = "x" + chara.skill_cost;


		// 次ゴールクエストの表示の切り替え
		if( _menuType == SideMenuType.Helper )
			_nullDetail[(int)DetailType.NextQuest].gameObject.SetActive( false );
		else
			InitQuestInfo();


		//プロフィール
		_txtProfile.lineWidth = 340;
		_txtProfile.text = chara.profile;

		processedText = _txtProfile.processedText;

		processedText = StringExtensions.ReProcessText(processedText);	//足された文字列制御文字が改行に変化する前情報を再現

		if( _txtProfile.processedText != processedText )
		{
			_txtProfile.lineWidth += (int)(_txtProfile.transform.localScale.x*0.7f);
			_txtProfile.text = processedText;
		}

		lines = processedText.Split( split, System.StringSplitOptions.RemoveEmptyEntries );
		// The profile row uses the same line-count sizing from a base of 65.
		textHeight = 65.0f;
		textHeight += _txtProfile.transform.localScale.y * ( lines.Length - 1 );

		scl = _detailBase[(int)DetailType.Profile].localScale;
		scl.y = textHeight;
		_detailBase[(int)DetailType.Profile].localScale = scl;

		// 追加情報表示
		string illustrator = chara.illustrator;
		string cv = chara.voice_artist;
		// The row shows if either name exists. The credit labels shrink past 14 characters; for
		// example, a 17-character string gets an x scale of 30 * 14 / 17, about 24.7.
		if( illustrator.Length > 0 || cv.Length > 0 ) {
			_nullDetail[(int)DetailType.ExtraInfo].gameObject.SetActive( true );

			string strIllust = "ILLUST：" + illustrator;
			string strCv = "CV：" + cv;

			_txtIllust.text = strIllust;
			_txtCV.text = strCv;

			// 文字数が多いならTextのサイズを縮める
			scl = _txtIllust.transform.localScale;
			if( strIllust.Length > _maxExInfoTxtNum ) {
				scl.x = _defExInfoFontSize * _maxExInfoTxtNum / strIllust.Length;
			} else {
				scl.x = _defExInfoFontSize;
			}
			_txtIllust.transform.localScale = scl;

			scl = _txtCV.transform.localScale;
			if( strCv.Length > _maxExInfoTxtNum ) {
				scl.x = _defExInfoFontSize * _maxExInfoTxtNum / strCv.Length;
			} else {
				scl.x = _defExInfoFontSize;
			}
			_txtCV.transform.localScale = scl;
		} else {
			_nullDetail[(int)DetailType.ExtraInfo].gameObject.SetActive( false );
		}

		// Runs after every row height is final, so the table lays out with the finished sizes.
		ResetListPosition();

		// キャラクターごとのドラマボタンの表示切替え
		if( _menuType == SideMenuType.Party ) {
			// A first_quest above 9 other than 40 always shows the drama button. Any other value
			// shows it only when the character has episodes (see SetDramaButtonState); for
			// example, 12 shows it outright, while 5 depends on the episodes.
			bool newComerDrama =
				( chara.first_quest > 9 )
					&& ( chara.first_quest != 40 );
			SetDramaButtonState( newComerDrama );
			// Party re-shows Compose because InitReinforceInfo hides it for non-unit cards.
			_menuButtons[(int)ButtonType.Compose].SetActive( true );
		} else if( _menuType == SideMenuType.Scenario ) {
			bool newComerDrama =
				( chara.first_quest > 9 )
					&& ( chara.first_quest != 40 );
			SetDramaButtonState( newComerDrama );
		}
	}

	/// <summary>
	/// 強化情報初期化
	/// </summary>
	void InitReinforceInfo() {
		// Non-unit cards use the special-card profile block instead of the character list, with
		// HP, ATK, the drama button and the compose button cleared or hidden.
		_nullSpCardInfo.gameObject.SetActive(true);
		_nullChara3d.SetActive( false );

		_nullCharaData.SetActive( false );
		_dragPanel.gameObject.SetActive( false );
		_labelHP.text = string.Empty;
		_labelAtk.text = string.Empty;
		for( int i = 0; i < _nullDetail.Length; i++ ) {
			if( i == (int)DetailType.Profile ) {
				_nullDetail[i].gameObject.SetActive( true );
			} else {
				_nullDetail[i].gameObject.SetActive( false );
			}
		}
		_menuButtons[(int)ButtonType.PlayDrama].SetActive( false );
		_menuButtons[(int)ButtonType.Compose].SetActive( false );

		Vector3 v = _detailBase[(int)DetailType.Profile].localScale;
		string profile = string.Empty;
		// Each card type reads its profile text and rarity from its own master table. When the
		// lookup fails, the profile is empty and _rarity keeps the previous card's value. The box
		// is 575 tall, except 330 for evolving weapons.
		if( _cardInfo.type == CardType.CharaReinforce ) {
			charaReinParam param = DataManager.chara.getReinforce( _cardInfo.ID );
			if( param != null ) {
				profile = param.profile;
				_rarity = param.rarity;
			}

			// 文字数が増えたのでボックスサイズを調整
			v.y = 575.0f;
		} else if( _cardInfo.type == CardType.WeaponEvolve ) {
			weaponEvolve param = DataManager.weapon.getEvolve( _cardInfo.ID );
			if( param != null ) {
				profile = CreateWeaponEvoCardProfile( param );
				_rarity = param.rarity;
			}
			v.y = 330.0f;
			// サイズを縮めた
		} else if( _cardInfo.type == CardType.WeaponReinforce ) {
			weaponReinforce param = DataManager.weapon.getReinforce( _cardInfo.ID );
			if( param != null ) {
				profile = param.profile;
				_rarity = param.rarity;
			}
			v.y = 575.0f;
			// 文字数が増えたのでボックスサイズを調整
		} else if( _cardInfo.type == CardType.CharaLimitBreak ) {
			charaLimitBreakParam param = DataManager.chara.getLimitBreak( _cardInfo.ID );
			if( param != null ) {
				profile = param.profile;
				_rarity = param.rarity;
			}
			v.y = 575.0f;
		}
		_txtSpCardInfo.text = profile;
		_spCardInfoBase.localScale = v;

		// 武器進化の時は小さくして武器情報を出す分出っ張らせない
		if( _cardInfo.type == CardType.WeaponEvolve ) {
			// iPad places the block at x = -4 and phones at x = -42; evolving weapons sit at y =
			// 15 to make room for the weapon window, and the other types sit at 275.
			if( Utility.CheckForIPAD() ) {
				_nullSpCardInfo.localPosition = new Vector3( ( -13 + 9 ), 15, 0 );
			} else {
				_nullSpCardInfo.localPosition = new Vector3(-42, 15, 0);
			}
			// Evolving-weapon cards also fill the weapon window from this card and raise it to y =
			// 185.
			_weaponInfo.Initialize(gameObject, _cardInfo);

			Vector3 res = _weaponInfo.transform.localPosition;
			res.y = 185;
			_weaponInfo.transform.localPosition = res;
		}
		else {
			if( Utility.CheckForIPAD() ) {
				_nullSpCardInfo.localPosition = new Vector3( ( -13 + 9 ), 275, 0 );
			} else {
				_nullSpCardInfo.localPosition = new Vector3(-42, 275, 0);
			}
		}
	}

	/// <summary>
	/// カード文章を生成.
	/// </summary>
	/// <param name="evo"></param>
	/// <returns></returns>
	string CreateWeaponEvoCardProfile( weaponEvolve evo ) {
		// Builds the description from localized fragments: the destination weapon's rank letter
		// and name, then the rank limit and weapon type, then each usable character's name.
		// Characters missing from the data are skipped. NGUI's [-] marker ends the list and
		// restores the previous text colour.
		weaponParameter weapon = DataManager.weapon.get( evo.evol_dst );
		string text = Text.Get("CharaInfo_971");

		text += _weaponRankName[weapon.rank] + ' ' + weapon.name;

		text += Text.Get("CharaInfo_973");	// で
		text += Text.Get("CharaInfo_974");
		text += Text.Get("CharaInfo_975") + ' ' + _weaponRankName[evo.rank_limit] + ' ' + _weaponTypeName[(int)weapon.type] + " " + Text.Get("CharaInfo_977");

		if( evo.usable != null && evo.usable.Length > 0) {
			text += Text.Get("CharaInfo_978");
			charaParameter charaData = null;
			for( int i=0; i < evo.usable.Length; i++ ) {
				charaData = DataManager.chara.get( evo.usable[i] );
				if( charaData != null ) {
					text += Text.Get("CharaInfo_v2_564") + charaData.name;
				}
			}
			text += "[-]";
		}

		return text;
	}

	/// <summary>
	/// ドラッグパネルリスト関連
	/// </summary>
	void ResetListPosition() {
		// The table is laid out again, the scroll spring is turned off, and the panel is moved by
		// the negative of its offset, which returns the list to its origin.
		_infoTable.Reposition();

		_dragPanel.DisableSpring();
		Vector3 move = _dragPanel.transform.localPosition;
		move *= -1.0f;
		_dragPanel.MoveRelative( move );

		// The table gets a widget collider sized to its content, with its centre z set to -1.
		NGUITools.AddWidgetCollider( _infoTable.gameObject );
		BoxCollider col = _infoTable.collider as BoxCollider;
		Vector3 center = col.center;
		center.z = -1.0f;
		col.center = center;
	}

	/// <summary>
	/// アビリティアイコンの生成
	/// </summary>
	/// <param name="chara">Chara.</param>
	/// <param name="weapon">Weapon.</param>
	void InitAbility( charaParameter chara, weaponParameter weapon ) {
		if( _cardInfo == null || chara == null ) {
			return;
		}

		// 所持状況をチェック
		int[] cardList = _cardInfo.skillid;
		int[] charaList = chara.skillid;

		UILabel[] lb;
		skillParameter skill = null;
		int cnt = 0;
		bool isEquip = false;	// アイコンの有り無し
		Color txtCol = Color.white;
		string objName = string.Empty;

		// Index i is the ability's slot within the character's list, and cnt is the next free
		// icon. Empty (zero or below) or unknown IDs are skipped, and filling stops when the icons
		// run out.
		for( int i=1; i < charaList.Length; i++ ) {	// 特性0はLvで取得するスキルなのでスキップ
			if( cnt >= _abilityIcon.Length )
				break;
			if( charaList[i] <= 0 )
				continue;

			skill = DataManager.skill.get( charaList[i] );
			if( skill == null )
				continue;

			_nullAbilityItem[cnt].SetActive( true );
			lb = _nullAbilityItem[cnt].GetComponentsInChildren<UILabel>( true );

			txtCol = Color.white;
			isEquip = false;
			if( cardList != null ) {
				for( int j = 0; j < cardList.Length; j++ ) {
					if( cardList[j] == charaList[i] ) {
						isEquip = true;
						break;
					}
				}
			}

			// Builds the name SelectAbility parses; slot 2 with skill 57 equipped becomes
			// 2_Ability_0057_T.
			objName = i + "_";
			objName += string.Format( "Ability_{0:D4}_", skill.skillid );
			if( isEquip ) {
				_abilityIcon[cnt].spriteName = "main_gui_but_ability_01";	// アイコン
				objName += "T";
			} else {
				_abilityIcon[cnt].spriteName = "main_gui_but_ability_00";	// アイコン(薄)
				txtCol = _disableColTxt;
				objName += "F";
			}
			_abilityIcon[cnt].MakePixelPerfect();
			_abilityIcon[cnt].transform.parent.name = objName;	// 選択時に名前から解析する
			// In the Helper context, unequipped abilities cannot be tapped.
			if( !isEquip && _menuType == SideMenuType.Helper ) {
				_abilityIcon[cnt].transform.parent.collider.enabled = false;
			} else {
				_abilityIcon[cnt].transform.parent.collider.enabled = true;
			}

			// Converts the two-character sequence backslash-n in the data into a real line break.
			string name = skill.name.Replace("\\n", "\n");
			for( int j = 0; j < lb.Length; j++ ) {
				if( lb[j] == null ) {
					continue;
				}
				lb[j].text = name;	// アビリティ名
				// Every label gets the name, but only the one named Detail is greyed when the
				// ability is unequipped.
				if( lb[j].name == "Detail" ) {	// 名前のカラーを変化させているのでDetailの場合色を変更
					lb[j].color = txtCol;
				}
			}

			cnt++;
		}

		// 表示していないアビリティの空きを作る
		for( int i=cnt; i < _abilityIcon.Length; i++ ) {
			_abilityIcon[i].spriteName = "main_gui_but_ability_02";	// アイコン
			_abilityIcon[i].MakePixelPerfect();
			_nullAbilityItem[i].SetActive( false );
			_abilityIcon[i].transform.parent.collider.enabled = false;
		}

		// 武器の固有アビリティ
		skill = null;
		if( weapon != null ) {
			skill = DataManager.skill.get( weapon.skill );
		}
		// The weapon ability always uses slot prefix 3 and is tappable only when the skill exists
		// with an ID above zero. With no skill at all, the name 3_Ability_F fails SelectAbility's
		// ID parse.
		if( skill != null && weapon.skill > 0 ) {
			isEquip = true;
			txtCol = Color.white;
			_weaponAbilityIcon.spriteName = "main_gui_but_ability_01";	// アイコン
			_weaponAbilityIcon.color = Color.white;
			objName = string.Format( "3_Ability_{0:D4}_T", skill.skillid );
		} else {
			isEquip = false;
			txtCol = _disableColTxt;
			_weaponAbilityIcon.spriteName = "main_gui_but_ability_00";	// アイコン
			_weaponAbilityIcon.color = _disableColIcon;
			if( skill != null ) {
				objName = string.Format( "3_Ability_{0:D4}_F", skill.skillid );
			} else {
				objName = "3_Ability_F";
			}
		}
		_weaponAbilityIcon.transform.parent.name = objName;	// 選択時に名前から解析する
		_weaponAbilityIcon.transform.parent.collider.enabled = isEquip;

		// Unequipped weapons show the localized placeholder text instead of a skill name.
		string abilityName = Text.Get( "U_UI_Root_CharaInfo_177" );
		if( isEquip ) {
			abilityName = skill.name.Replace("\\n", "\n");
		}

		int len = 0;
		string[] arr = abilityName.Split( '\n' );
		for( int i=0; i < arr.Length; i++ ) {
			if( arr[i].Length > len ) {
				len = arr[i].Length;
			}
		}

		for( int i=0; i < _weaponAbilityName.Length; i++ ) {
			_weaponAbilityName[i].text = abilityName;	// アビリティ名

			if( i == 0 ) {	// 名前のカラーを変化させているのでDetailの場合色を変更
				_weaponAbilityName[i].color = txtCol;
			}
		}
	}

	/// <summary>
	/// ゴールしていないクエストがあれば次のクエストを表示
	/// </summary>
	void InitQuestInfo() {
		// 未クリアのクエストから
		bool isPlayable = false;
		// Searches the character's episodes in order, and each episode's quests in order, stopping
		// at the first uncleared quest. If that quest has no progress digest, only the inner loop
		// breaks and the search moves on to the next episode.
		_playableQuestId = -1;
		EpisodeInfo[] episodeList = DataManager.episode.getCharaEpisode( _cardInfo.ID );
		if( episodeList != null ) {
			int[] questList;
			bool isFinalQuest = false;
			foreach(EpisodeInfo ep in episodeList) {// エピソードを一つ取り出して
				questList = ep.quest;
				if(questList == null) {
					continue;
				}
				for(int i = 0; i < questList.Length; i++) {	// クエスト一覧から未クリアのものを参照
					isFinalQuest = DataManager.quest.isCleared( questList[i] );
					if( !isFinalQuest ) {
						QuestDigest digest = DataManager.quest.getDigestProgress( questList[i] );
						if( digest == null ) {
							break;
						}
						SetNextQuestInfo( digest );
						isPlayable = true;
						break;
					}
				}
				if( isPlayable ) {
					break;
				}
			}
		}

		// ゴール可能クエストがなければクエスト表示部をたたむ
		if( !isPlayable ) {
			// No uncleared quest with a digest collapses the row.
			_nullDetail[(int)DetailType.NextQuest].gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// ゴール可能クエストの情報を表示
	/// </summary>
	/// <param name="quest">Quest.</param>
	void SetNextQuestInfo( QuestDigest quest ) {
		_nullDetail[(int)DetailType.NextQuest].gameObject.SetActive( true );

		// 必ず表示する項目
		_questName.text = quest.name;
		// The row height starts at 95; it grows by one y-scale step per extra text line, and by
		// 125 more when the condition icons show.
		float height = 95;

		// クエストへ行くボタンを作る条件
		bool isMakeQuestButtonInSettings = false;
		_isGoButtonActive = false;
		// The go button exists only outside the tutorial and only for the Party, Compose and
		// Scenario contexts.
		if( SequenceManager.IsTutorial() ) {
			_goQuestBtn.gameObject.SetActive( false );
		} else if( _menuType == SideMenuType.Party || _menuType == SideMenuType.Compose || _menuType == SideMenuType.Scenario ) {
			_goQuestBtn.gameObject.SetActive( true );
			isMakeQuestButtonInSettings = true;
		} else {
			_goQuestBtn.gameObject.SetActive( false );
		}

		// クエストへ行くための情報
		daAreaInfo areaInfo = DataManager.map.getAreaInfo( quest.area_id );
		daPlaceInfo placeInfo = areaInfo.getPlace( quest.place_id );

		// area,placeが開放されているか
		bool isSubplaceEnable = ( !areaInfo.isCapped && placeInfo.enable );

		// プレイへ遷移できるクエストか確認する
		bool isPlayableQuest = false;
		if( isSubplaceEnable ) {
			isPlayableQuest = DataManager.quest.isPlayable( quest.quest_id );
		}

		// クエストを遊ぶ為のオプションがあればそれを表示する。
		if( isPlayableQuest ) {
			_questInfo.lineWidth = 260;
			_nullCharaIcon.SetActive( false );

			_questInfo.text = Text.Get("CharaInfo_979") + placeInfo.name;	// 遊べる

			_playableQuestId = quest.quest_id;

			if( isMakeQuestButtonInSettings ) {
				_goQuestBtn.gameObject.collider.enabled = true;
				_goQuestBtn.UpdateColor( true, true );
				_isGoButtonActive = true;
			}

			// Line count is estimated from printed width times 30 over a line width of 260. For
			// example, a printed width of 12 gives 360 / 260, rounded up to 2 lines, adding one
			// y-scale step.
			Vector2 res = _questInfo.font.CalculatePrintedSize( _questInfo.text, true, UIFont.SymbolStyle.None );
			float textWidth = 30 * res.x;
			int lines = Mathf.CeilToInt( textWidth / _questInfo.lineWidth );

			Vector3 scl = _questInfo.transform.localScale;
			float mol = scl.y * ( lines - 1 );
			height += mol;
		} else {
			// The not-playable branch lists every unmet condition on a wider 360 line. The
			// separator is empty before the first entry and a newline after it.
			_questInfo.lineWidth = 360;

			QuestDigestFlag flag = quest.flag;

			string text = Text.Get("CharaInfo_980");

			// ゴール可能クエストについて
			string space = string.Empty;
			if( !isSubplaceEnable ) {
				text += space + Text.Get("CharaInfo_981") + placeInfo.name + Text.Get("CharaInfo_982");
				space = "\n";
			}
			if( flag.quest != null ) {
				QDFlagQuest[] qs = flag.quest;
				for( int i=0; i < qs.Length; i++ ) {
					if( qs[i].type == (int)eQuestFlagPriority.EVENT_UNLOCK ) {
						EpisodeDesc episodeDesc = DataManager.episode.getEpisodeDesc( qs[i].qid );
						if( episodeDesc != null ) {
							text += space + Text.Get("CharaInfo_983");
							text += " 　" + episodeDesc.name + Text.Get("CharaInfo_985") + ( episodeDesc.step + 1 );
						}
					} else if( qs[i].type == (int)eQuestFlagPriority.EVENT_FINISH ) {
						EpisodeDesc episodeDesc = DataManager.episode.getEpisodeDesc( qs[i].qid );
						if( episodeDesc != null ) {
							text += space + Text.Get("CharaInfo_987");
							text += " 　" + episodeDesc.name + Text.Get("CharaInfo_985") + ( episodeDesc.step + 1 );
						}
					} else if( qs[i].type == (int)eQuestFlagPriority.EVENT_BEFORE ) {
						EpisodeDesc episodeDesc = DataManager.episode.getEpisodeDesc( qs[i].qid );
						QuestDigest qDigest = DataManager.quest.findDigest( qs[i].qid );
						if( episodeDesc != null ) {
							// When the required episode belongs to this same character, the
							// character's name is left out.
							if( episodeDesc.id == _cardInfo.ID ) {
								text += space + Text.Get("CharaInfo_988") + episodeDesc.name + "\n";	// oooの前に
							} else {
								charaParameter charaData = DataManager.chara.get( episodeDesc.id );
								text += space + Text.Get("CharaInfo_988") + episodeDesc.name + " / " + charaData.name + "\n";		// oooの前に
							}
						}
						if( qDigest != null ) {
							text += Text.Get("CharaInfo_989") + qDigest.name;
						}
					} else if( qs[i].type == (int)eQuestFlagPriority.EVENT_AFTER ) {
						EpisodeDesc episodeDesc = DataManager.episode.getEpisodeDesc( qs[i].qid );
						QuestDigest qDigest = DataManager.quest.findDigest( qs[i].qid );
						text += space + Text.Get("CharaInfo_991");					// oooの後に
						if( episodeDesc != null ) {
							text += " 　" + episodeDesc.name + "\n";
						}
						if( qDigest != null ) {
							text += Text.Get("CharaInfo_989") + qDigest.name;
						}
					} else {
						QuestDigest qDigest = DataManager.quest.findDigest( qs[i].qid );
						text += space + Text.Get("CharaInfo_992");					// 次にプレイできるクエスト
						if( qDigest != null ) {
							text += Text.Get("CharaInfo_989") + qDigest.name;
						}
					}
					space = "\n";
				}
			}

			// パーティキャラの状態
			int cnt = 0;
			int[] charaIds = new int[2];
			if( flag.chara != null ) {
				QDFlagChara[] charaList = flag.chara;
				for( int i=0; i < charaList.Length; i++ ) {
					if( charaList[i].cid == _cardInfo.ID ) {
						// 対象キャラ自身はレベル条件のみ表示
						if( charaList[i].lv > 1 ) {
							text += space + Text.Get("CharaInfo_993") + charaList[i].lv;
						}
					} else {
						if( cnt < 2 ) {
							charaIds[cnt] = charaList[i].cid;
							cnt++;
						}
					}
				}
			}

			// テキスト設定
			_questInfo.text = text;
			// Height here follows the wrapped text's newline count rather than a width estimate.
			int lines = _questInfo.processedText.Split( '\n' ).Length;
			float mol = _questInfo.transform.localScale.y * ( lines - 1 );
			height += mol;

			// キャラアイコン取得
			if( cnt == 0 ) {
				_nullCharaIcon.SetActive( false );
			} else {
				_nullCharaIcon.SetActive( true );
				
				AssetBundleManager bundleManager = AssetBundleManager.Get();
				string path = "Bundle/Card_Icon";
				for( int i=0; i < _questCharaIcon.Length; i++ ) {
					_questCharaIcon[i].enabled = false;
					if( i < cnt ) {
						_questIconName[i] = string.Format("cha_2d_icon_{0:D5}", charaIds[i]);
						// An icon already holding the right texture is shown at once, and its name
						// is blanked so SetQuestCharaIcon skips it; otherwise a load is requested.
						// Unowned characters are tinted gray.
						if( _questCharaIcon[i].mainTexture != null && _questCharaIcon[i].mainTexture.name == _questIconName[i] ) {
							// 取得済
							_questCharaIcon[i].enabled = true;
							_questIconName[i] = string.Empty;
						} else {
							// 読み込みスタート
							bundleManager.LoadRequest( typeof(UnityEngine.Texture2D), path, _questIconName[i] );
						}

						// 持っていない場合グレーアウト
						if( DataManager.user.player.IsOwnedCard( charaIds[i] ) ) {
							_questCharaIcon[i].color = UnityEngine.Color.white;
						} else {
							_questCharaIcon[i].color = UnityEngine.Color.gray;
						}
					} else {
						_questIconName[i] = string.Empty;
					}
				}
				StartCoroutine( "SetQuestCharaIcon" );

				Vector3 loc = _nullCharaIcon.transform.localPosition;
				// The icon row sits 15 below the text block and adds 125 to the row height.
				loc.y = -height - 15;
				_nullCharaIcon.transform.localPosition = loc;
				height += 125;
			}

			// When the context would offer the button, it stays visible but disabled and greyed.
			if( isMakeQuestButtonInSettings ) {
				_goQuestBtn.isEnabled = false;
				_goQuestBtn.UpdateColor( false, true );
			}
		}

		// 高さの調整
		Vector3 v = _detailBase[(int)DetailType.NextQuest].localScale;
		v.y = height;
		_detailBase[(int)DetailType.NextQuest].localScale = v;
	}

	/// <summary>
	/// クエスト情報に表示するキャラアイコンを設定
	/// </summary>
	/// <returns>The quest chara icon.</returns>
	IEnumerator SetQuestCharaIcon() {
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		Texture2D icon = null;
		// SetNextQuestInfo assigns every entry before starting this, so no name is null; empty
		// names mean the icon is already shown or unused. Each remaining icon is polled per frame
		// until it loads.
		for( int i=0; i < _questIconName.Length; i++ ) {
			if( _questIconName[i].Length == 0 ) {
				continue;
			}
			icon = null;
			while( icon == null ) {
				icon = bundleManager.GetObject( typeof( UnityEngine.Texture2D ), _questIconName[i], null ) as Texture2D;
				yield return null;
			}
			_questCharaIcon[i].mainTexture = icon;
			_questCharaIcon[i].enabled = true;
			yield return null;
		}
		
		yield return null;
	}

	/// <summary>
	/// 詳細情報ウィンドウ
	/// </summary>
	void SelectWeaponInfo() {
		// Evolving-weapon cards keep the weapon window fixed, and input is ignored while the other
		// window is animating.
		if( _cardInfo != null && _cardInfo.type == CardType.WeaponEvolve ) {
			return;
		}

		if( _subWindow._tweener.enabled ) {	// 他のウィンドウのアニメーション中は無視
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		_weaponInfo.Toggle();

		if( _subWindow.IsWindowOpen() ) {
			// スキル・アビリティその他トグルウィンドウを閉じる
			_subWindow.Toggle();
		}

		// パネルドラマ選択ウィンドウを閉じる
		this.CloseDramaSelectWindow();
	}

	/// <summary>
	/// アビリティ詳細情報ウィンドウ
	/// </summary>
	/// <param name="obj">Object.</param>
	void SelectAbility( GameObject obj ) {
		if( _weaponInfo._tweener.enabled ) {	// 他のウィンドウのアニメーション中は無視
			return;
		}

		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");

		//名前からの解析
		string buttonName = obj.name;

		// 名前が正しいかチェック
		int last = buttonName.LastIndexOf('_');
		// Parses names of the form slot_Ability_id_key from the right. For example,
		// 2_Ability_0057_T yields key T, ID 57 and slot 2, and a failed parse of either number
		// only closes the sub window.
		string key = buttonName.Substring( last + 1 );
		buttonName = buttonName.Substring( 0, last );

		last = buttonName.LastIndexOf('_');
		string skIdTxt = buttonName.Substring( last + 1 );
		int inSkillID = 0;		// 使用アビリティID
		bool isInt = int.TryParse( skIdTxt, out inSkillID );

		// アビリティIDが取れなかったら無視
		if( !isInt ) {
			// Hiding subwindow here.
			if( _subWindow.IsWindowOpen() ) {
				_subWindow.Toggle();
			}
			return;
		}

		string intxt = buttonName.Substring( 0, buttonName.IndexOf('_') );
		int slot = 1;
		isInt = int.TryParse( intxt, out slot );

		// アビリティスロットが取れなかったら無視
		if( !isInt ) {
			// Hiding subwindow here.
			if( _subWindow.IsWindowOpen() ) {
				_subWindow.Toggle();
			}
			return;
		}


		// 装備判定
		bool isEquip = false;
		QuestDigest questDigest = null;
		// Unequipped abilities outside Helper look up the quest that grants this character's
		// ability in the same slot, and the detail window shows it.
		if( key == "T" ) {
			isEquip = true;
		} else {
			// ヘルパー以外では習得クエストを参照
			if( _menuType != SideMenuType.Helper ) {
				QuestDigest[] quests = DataManager.quest.findAppendSkill( _cardInfo.ID );
				if( quests != null ) {
					for( int i=0; i < quests.Length; i++ ) {
						if( quests[i].append_skill.idx == slot ) {
							questDigest = quests[i];
							break;
						}
					}
				}
			}
		}

		// ウィンドウの表示制御
		int preSkillId = _subWindow.GetCurrentSkillID();
		// The window is refilled first. Tapping the skill it already shows closes it, tapping a
		// different skill keeps it open with the new content, and tapping while closed opens it.
		_subWindow.InitAbilityDetail( DataManager.skill.get( inSkillID ), questDigest, isEquip );
		if( _subWindow.IsWindowOpen() ) {
			if( preSkillId == inSkillID ) {
				// Hiding subwindow here.
				_subWindow.Toggle();
			}
		} else {
			_subWindow.Toggle();
		}

		// 武器情報を開いていたら閉じる
		if( _cardInfo.type != CardType.WeaponEvolve ) {
			if( _weaponInfo.IsWindowOpen() ) {
				_weaponInfo.Toggle();
			}
		}

		// パネルドラマ選択ウィンドウを閉じる
		this.CloseDramaSelectWindow();
	}

	/// <summary>
	/// すべてのレイヤーを変更.
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="layer"></param>
	void SetLayerRecursively(GameObject obj, int layer) {
		obj.layer = layer;

		Transform trans =  obj.transform;
		Transform child = null;
		// Recurses only into children that have their own children; leaf children are set directly
		// in the loop.
		for( int i = 0, max = trans.childCount; i < max; ++i )
		{
			child = trans.GetChild(i);
			child.gameObject.layer = layer;
			if( child.childCount > 0 )
			{
				SetLayerRecursively( child.gameObject, layer);
			}
		}
	}

	/// <summary>
	/// キャラクターに無いドラマは隠す.
	/// </summary>
	/// <param name="newComerDrama"></param>
	void SetDramaButtonState( bool newComerDrama ) {
		if( newComerDrama )
		{
			// 初登場ドラマなら表示
			_menuButtons[(int)ButtonType.PlayDrama].SetActive( true );
		}
		else
		{
			// 初登場ドラマで無い場合登場ドラマが配置されているなら表示
			EpisodeInfo[] info = DataManager.episode.getCharaEpisode( _cardInfo.ID );
			// A null or empty episode list hides the drama button.
			if( info == null || info.Length == 0 )
			{
				_menuButtons[(int)ButtonType.PlayDrama].SetActive( false );
			}
			else
			{
				_menuButtons[(int)ButtonType.PlayDrama].SetActive( true );
			}
		}
	}
	/// <summary>
	/// ボイスを止める.
	/// </summary>
	public void StopVoice() {
		if( _currentVoice != null ) {
			_currentVoice.Stop();
			// Destroying the source's object ends the voice; Show, Hide, Back, Map, Compose and
			// PlayDrama all go through here.
			GameObject.Destroy( _currentVoice.gameObject );
			_currentVoice = null;
		}
	}

	/// <summary>
	/// クエストへ行くボタン操作.
	/// </summary>
	void SelectGo() {
		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		// ダブルクリック対策
		_goQuestBtn.isEnabled = false;
		// SendMessage runs the parent's handler synchronously, before the map statics below are
		// written.
		_parentObj.SendMessage( "OnClickGo", SendMessageOptions.DontRequireReceiver );

		QuestDigest digest = DataManager.quest.findDigest( _playableQuestId );
		if( digest == null ) {
			return;
		}

		// クエストのエリア ID を保存する
		SeqMap._currentMapType = SeqMap.MapType.Town;
		daAreaInfo areaInfo = DataManager.map.getAreaInfo( digest.area_id );
		if(areaInfo != null) {
			SeqMap._currentWorldID = areaInfo.worldId;	//	WorldID：ワールドマップステージ番号
			PlayerPrefs.SetInt("WorldId", SeqMap._currentWorldID);	//	1・2章・・
		}
		SeqMap._currentAreaID = digest.area_id;	//	AreaID は階層番号
		SeqMap._currentTownID = digest.place_id;

		// プレイ出来るクエストがあるエリアに行けるように初期位置をセットしておく
		PlayerPrefs.SetInt("LastFrom" + digest.area_id.ToString(), digest.place_id);
		PlayerPrefs.SetInt("LastTo" + digest.area_id.ToString(), -1);
	}

	/// <summary>
	/// 遷移によって変更された静的データを更新.
	/// </summary>
	public void ResetStaticData() {
		// Writes back the values snapshotted in Awake, falling back to world 1 when the saved area
		// is unknown. The go button is re-enabled only if the shown quest was playable.
		SeqMap._currentMapType = _curMapType;
		daAreaInfo areaInfo = DataManager.map.getAreaInfo(_curAreaID);
		if(areaInfo != null) {
			SeqMap._currentWorldID = areaInfo.worldId;
			PlayerPrefs.SetInt("WorldId", areaInfo.worldId);
		}
		else {
			SeqMap._currentWorldID = 1;
			PlayerPrefs.SetInt("WorldId", 1);
		}
		SeqMap._currentAreaID = _curAreaID;
		SeqMap._currentTownID = _curTownID;
		PlayerPrefs.SetInt("LastFrom" + _curAreaID.ToString(), _curTownID);
		PlayerPrefs.SetInt("LastTo" + _curAreaID.ToString(), -1);
		SeqCompose._baseCharaIdx = _curComposeBase;

		_goQuestBtn.isEnabled = _isGoButtonActive;
	}

	/// <summary>
	/// ボイスを再生.
	/// </summary>
	void PlayVoice() {
		StopVoice();
		// Plays the greeting clip named in Show; the name is empty for non-unit cards.
		_currentVoice = SoundManager.GetSePlayer().PlayVoice( _meetVoice , Vector3.zero);
	}

	/// <summary>
	/// 戻るボタン.
	/// </summary>
	void Back() {
		StopVoice();
		SequenceManager.ShowOSProgressIcon( false );

		// 編成画面へ戻るだけならキャンセルSEで、それ以外は移行SEにする
		if( _menuType == SideMenuType.Compose || _menuType == SideMenuType.Party ) {
			SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
		} else {
			SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		}

		// Reward and Ability exit immediately. Other contexts fade out first, and the fade
		// callback closes the drama picker and hides the panel before notifying the parent.
		if( _menuType == SideMenuType.Reward || _menuType == SideMenuType.Ability ) {
			_parentObj.SendMessage( "OnClickExit", SendMessageOptions.DontRequireReceiver );
		} else {
			// 遷移直前に情報ウィンドウが開いていないか確認して閉じる
			SequenceManager.StartTransition( TransitionType.Fade, () => {
				this.CloseDramaSelectWindow();
				Hide( true );
				_parentObj.SendMessage( "OnClickExit", SendMessageOptions.DontRequireReceiver );
			} );
		}
	}

	/// <summary>
	/// マップアイコンボタン.
	/// </summary>
	void Map() {
		StopVoice();
		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		_parentObj.SendMessage( "OnClickMap", SendMessageOptions.DontRequireReceiver );
	}

	/// <summary>
	/// パネルドラマボタン.
	/// </summary>
	void PlayDrama() {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		this.StopVoice();

		// 武器情報を開いていたら閉じる
		if( _weaponInfo.IsWindowOpen() ) {
			_weaponInfo.Toggle();
		}
		if( _subWindow.IsWindowOpen() ) {
			_subWindow.Toggle();
		}

		// The drama picker is instantiated from its prefab on first use and reused afterwards, but
		// it is re-initialized with the current card on every open.
		if( _panelDramaSelect == null ) {
			GameObject prefab =  Resources.Load("2D/Prefab/Party/Panel_PlayDrama" ) as GameObject;
			GameObject instance = NGUITools.AddChild( _nullDramaSelect, prefab );
			_panelDramaSelect = instance.GetComponent<PanelDramaSelect>();
		}

		_panelDramaSelect.Initialize( _parentObj, _cardInfo.ID, _btnPlayDrama );
		_panelDramaSelect.BringIn();
	}

	/// <summary>
	/// パネルドラマ選択ウィンドウを閉じる
	/// </summary>
	void CloseDramaSelectWindow() {
		if( _panelDramaSelect != null && _panelDramaSelect.IsWindowOpen() ) {
			_panelDramaSelect.Dismiss();
		}
	}

	/// <summary>
	/// 合成ボタン.
	/// </summary>
	void Compose() {
		StopVoice();
		SoundManager.GetSePlayer().PlaySE("SE_FIX");

		// Stores this card as the compose base before notifying the parent; -1 is stored when no
		// card is shown. ResetStaticData restores the earlier base.
		SeqCompose._baseCharaIdx = GetCardIdx();
		_parentObj.SendMessage( "OnClickCompose", SendMessageOptions.DontRequireReceiver );
	}


	public void CameraSnap() {

	}

	public void CameraBack() {
		// Leaving the camera view slides the panel out only if it was loaded, then zooms the card
		// back out.
		if( _cameraPanelLoaded == true ) {
			cameraPanel.SendMessage("SlidePanel", false, SendMessageOptions.DontRequireReceiver);
		}

		PlayTweens( false );

		_cameraPanelLoaded = false;
		_zoomIn = false;
	}

	#endregion Private methods.
}
