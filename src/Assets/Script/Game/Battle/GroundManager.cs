/*
 * Holds the battle field's grid layout and background. Static members give the grid size, which
 * Start sets from the battle field type, and convert between grid cells and world positions using
 * 1.5-unit boxes. The instance is reachable through Get. RequestAssetBundle queues the background
 * and barricade textures and Initialize applies them, so it must run first. Update runs a colour
 * state machine that eases background and character colours toward targets, pulses a warning with
 * an alarm while an enemy stands in the last column, and times skill tints.
 */
using UnityEngine;
using System.Collections.Generic;

public class GroundManager : MonoBehaviour {

    #region Enum & Const
    
    /// <summary>
    /// These values are compared with DataManager.battle.bg and choose the barricade in
    /// RequestAssetBundle, so the numbers must stay as they are.
    /// </summary>
    public enum backgroundID {

        GRASSLAND   = 1,       //草原
        FOREST      = 2,       //森
        SNOW        = 3,       //雪原
        DESERT      = 4,       //砂漠
        BATTLEFIELD = 5,       //戦場
        CAVE        = 6,       //洞窟
        RUIN        = 7,       //廃墟
        TEMPLE      = 8,       //神殿
        SUNRISE     = 15,      //日の出
        TOWNNIGHT   = 78,      // 夜の繁華街
        BEACH       = 100,     // ビーチ
        SHIP        = 101,
        UNDERWATER  = 102,
        SHIPNIGHT   = 103,
        BEACHNIGHT  = 104,
        SHIPSTORM   = 105,
        FLOWERFIELD = 106,
    };

    /// <summary>
    /// Normal eases back and watches for the warning. EndWarning pulses. SkillDisp holds a tint
    /// until it is changed. SkillExec holds a tint for a set time.
    /// </summary>
    public enum eBgColorMode {
        Normal = 0,
        EndWarning,
        SkillDisp,
        SkillExec,
    }
    #endregion

    #region 定数
    public const float boxWidth  = 1.5f;    //単位ボックス幅
    public const float boxDepth  = 1.5f;    //単位ボックス奥行き
    /// <summary>
    /// marginDepth also serves as the per-frame easing factor in CheckTargetColor and trims the
    /// depth of the inbound rect.
    /// </summary>
    public const float marginDepth  = 0.1f;    //奥行き方向マージン
    public const float depthOffset  = 0.0f;    //奥行き方向オフセット
    #endregion

    /// <summary>
    /// 背景
    /// </summary>
    public GameObject _bgBack = null;
    /// <summary>
    /// 雲
    /// </summary>
    public GameObject _bgCloud = null;
    /// <summary>
    /// グリッド
    /// </summary>
    public GameObject _bgGrid = null;
    /// <summary>
    /// ラインマーカー
    /// </summary>
    public GameObject _bgEndLine = null;
    /// <summary>
    /// 背景色
    /// </summary>
    public Color _bgBaseColor;
    /// <summary>
    /// 危険状態の背景色
    /// </summary>
    public Color _bgWarnColor;
    /// <summary>
    /// バリケードの画像
    /// </summary>
    public UITexture _barricadeTexture = null;

    protected string _bgName = null;
    protected string _barricadeName = null;

    /// <summary>
    /// Material of the back renderer, taken in Start. Every background colour change is written to
    /// it.
    /// </summary>
    protected Material _bgBackMaterial = null;
    protected Color    _bgColor = Color.white;
    protected Color    _charaColor = Color.white;
    protected Color    _bgColorTarget = Color.white;
    protected Color    _charaColorTarget = Color.white;

    protected eBgColorMode _bgColorMode = eBgColorMode.Normal;
    /// <summary>
    /// Seconds left in SkillExec, or the pulse phase in EndWarning.
    /// </summary>
    protected float _bgColorCount = 0.0f;
    /// <summary>
    /// Character kept white while all the others are tinted.
    /// </summary>
    protected CharaBehavior _skillChara = null;

    protected BattleManager _battleManager = null;

    /// <summary>
    /// Awake registers only the first manager, Set lets subclasses replace it, and OnDestroy clears
    /// it so Get returns null afterwards.
    /// </summary>
    private static GroundManager _mgr = null;

    protected static void Set(GroundManager mgr)
    {
        _mgr = mgr;
    }

    //初期化
    protected virtual void Awake()
    {
        if (null == _mgr)
        {
            _mgr = this;
        }
    }

    //参照を得る
    public static  GroundManager Get()
    {
        return _mgr;
    }

    /// <summary>
    /// These sizes are static and reset in every Start, so the last manager to start decides them
    /// for all the static helpers.
    /// </summary>
    private static int _groundWidth = 6;	//戦場の幅

    public static int groundWidth //戦場の幅
    { 
        get{
            return _groundWidth;
        }
    }
    private static int _groundDepth = 3;	//戦場の奥行
    public static int groundDepth { 	//戦場の奥行
        get{
            return _groundDepth;
        }
    }
    private static int _playerAreaWidth = 3;//プレイヤー領域の幅
    public static int playerAreaWidth { //プレイヤー領域の幅
        get {
            return _playerAreaWidth;
        }
    }
    /// <summary>
    /// Start does not touch this value, so it keeps 4.
    /// </summary>
    private static int _playerAreaDepth = 4;//プレイヤー領域の奥行
    public static int playerAreaDepth { //プレイヤー領域の奥行
        get {
            return _playerAreaDepth;
        }
    }
    /// <summary>
    /// Public field, so code outside Start can also change the front line.
    /// </summary>
    public static int _frontLine=3;	//前衛ライン
    public static int frontLine{
        get{
            return _frontLine;
        }
    }


	protected virtual void Start () {

        _bgBackMaterial = _bgBack.renderer.material;
        _bgColor = _bgColorTarget = _bgBaseColor;
        _charaColor = _charaColorTarget = Color.white;
        _bgColorMode = eBgColorMode.Normal;
        _bgColorCount = 0.0f;
        _skillChara = null;

        this._battleManager = BattleManager.Get();

        BattleManager.eBattleFieldType battleFieldType = this._battleManager._kBattleFieldType;

        _groundWidth = 6;
        _groundDepth = 3;
        _playerAreaWidth = 3;
        _frontLine = 3;

        switch (battleFieldType)
        {
            case BattleManager.eBattleFieldType.kNormal:
            default:
                {
                    Transform trans = _bgGrid.transform;
                    trans.position = new Vector3(0.0f, -0.01f, 0.0f);
                    trans.localScale = new Vector3(boxWidth, 1.0f, boxDepth);
                }
                break;
            case BattleManager.eBattleFieldType.kBattle2:
                _groundWidth = 8;
                _groundDepth = 4;
                _frontLine=_groundWidth - _playerAreaWidth;
                break;
            case BattleManager.eBattleFieldType.kBattle3:
                _groundWidth = 11;
                _groundDepth = 6;
                _playerAreaWidth = 6;
                _frontLine=_groundWidth - _playerAreaWidth;
                break;
        }
        // Moves the background one step later in render order.
        _bgBackMaterial.renderQueue++;
	}
	
	public void OnDestroy() {
        _mgr = null;
	}


    public void power( float x, float z, float value ){
    }

    public virtual void RequestAssetBundle()
    {
        // D3 pads the stage id: bg 4 gives bg_battle_back_004. Initialize later reads _bgName and
        // _barricadeName, so this must run first.
        _bgName = string.Format("bg_battle_back_{0:D3}", DataManager.battle.bg);
        AssetBundleManager.Get().LoadRequest(
                  typeof(Texture2D),
                  "Bundle/Battle_BG",
                  _bgName);

        //バリケード
        int barricadeID = 5;
        // Stages without a case keep barricade 5, and several stages share one barricade; for
        // example, desert uses grassland's 1.
        backgroundID bgType = (backgroundID)DataManager.battle.bg;
        switch (bgType)
        {
            case GroundManager.backgroundID.GRASSLAND:
            case GroundManager.backgroundID.DESERT:
                barricadeID = 1;
                break;
            case GroundManager.backgroundID.FOREST:
                barricadeID = 2;
                break;
            case GroundManager.backgroundID.SNOW:
                barricadeID = 3;
                break;
            case GroundManager.backgroundID.BATTLEFIELD:
                barricadeID = 5;
                break;
            case GroundManager.backgroundID.CAVE:
                barricadeID = 6;
                break;
            case GroundManager.backgroundID.RUIN:
                barricadeID = 7;
                break;
            case GroundManager.backgroundID.TEMPLE:
                barricadeID = 8;
                break;
            case GroundManager.backgroundID.FLOWERFIELD:
                barricadeID = 9;
                break;
            case GroundManager.backgroundID.UNDERWATER:
                barricadeID = 10;
                break;
            case GroundManager.backgroundID.BEACH:
                barricadeID = 5;
                break;
            case GroundManager.backgroundID.BEACHNIGHT:
                barricadeID = 9;
                break;
            case GroundManager.backgroundID.SHIP:
                barricadeID = 5;
                break;
            case GroundManager.backgroundID.SHIPNIGHT:
                barricadeID = 9;
                break;
            case GroundManager.backgroundID.SHIPSTORM:
                barricadeID = 5;
                break;
            case GroundManager.backgroundID.TOWNNIGHT:
                barricadeID = 7;
                break;
            case GroundManager.backgroundID.SUNRISE:
                barricadeID = 7;
                break;
        }

        _barricadeName = string.Format("Barricade_{0:D3}", barricadeID);
        AssetBundleManager.Get().LoadRequest(
                  typeof(Texture2D),
                  "Bundle/Battle_BG",
                  _barricadeName);
    }

    public virtual void Initialize()
    {
        // Fetches by the names set in RequestAssetBundle and expects those textures to be
        // available by now.
        Texture2D bgTex = AssetBundleManager.Get().GetObject(
                typeof(Texture2D),
                _bgName,
                null) as Texture2D;
        _bgBackMaterial.mainTexture = bgTex;
        _bgBackMaterial.color = _bgColor;

        //Wrap Mode 設定
        _bgBackMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;

        Texture2D barricadeTex = AssetBundleManager.Get().GetObject(
               typeof(Texture2D),
               _barricadeName,
               null) as Texture2D;
        _barricadeTexture.mainTexture = barricadeTex;
    }

    public void ShowBarricade(bool show)
    {
        _barricadeTexture.gameObject.SetActive(show);
    }

	protected virtual void Update() {
        bool enemyExist = false;
        // The warning looks only at enemies during the Battle sequence, and only at one standing
        // in the last column, groundWidth - 1.
        if (_battleManager.GetBattleSequence() == BattleManager.eBattleSeq.Battle)
        {
            List<CharaBehavior> enemyList = _battleManager.GetMemberList(eCharaType.ENEMY, true, false, true, false);
            foreach (CharaBehavior chara in enemyList)
            {
                if (chara.GroundX() == GroundManager.groundWidth - 1)
                {
                    enemyExist = true;
                    break;
                }
            }
        }

        switch (_bgColorMode)
        {
            case eBgColorMode.Normal:
                // The warning starts only after the colours have settled on their targets, so a
                // skill tint finishes fading first.
                if (CheckTargetColor() && enemyExist)
                {
                    //敵が最前線まで来てたら危険アラート
                    _bgColorCount = 1.0f;
                    // Starting the count at 1 means the next frame passes 1, plays the alarm at
                    // once and wraps the phase to near 0.
                    _bgColorMode = eBgColorMode.EndWarning;
                }
                break;

            case eBgColorMode.SkillDisp:
                CheckTargetColor();
                break;

            case eBgColorMode.SkillExec:
                // Counts down the time given to SetColorMode, then points the targets back at the
                // base colours. Normal mode then eases toward them.
                _bgColorCount -= Time.deltaTime;
                if (_bgColorCount <= 0.0f)
                {
                    _bgColorTarget = _bgBaseColor;
                    _charaColorTarget = Color.white;
                    _bgColorMode = eBgColorMode.Normal;
                }
                break;

            case eBgColorMode.EndWarning:
                if (enemyExist)
                {
                    // Dividing by timeScale keeps the pulse at real-time pace under slowed or
                    // sped-up game time. At a scale of 0.01 or less the phase stops.
                    if (Time.timeScale > 0.01f)
                    {
                        _bgColorCount += Time.deltaTime / Time.timeScale;
                    }

                    if (_bgColorCount > 1.0f)
                    {
                        _bgColorCount -= 1.0f;
                        SoundManager.GetSePlayer().PlaySE("SE_BATTLE_ALERT");
                    }

                    // rate is 0 at phase 0 (base colour), 1 at phase 0.5 (full warning colour) and
                    // 0 again at phase 1. That gives one pulse and one alarm per second.
                    float rate = 1.0f - Mathf.Abs(Mathf.Cos(Mathf.PI * _bgColorCount));
                    ChangeBGColor((1.0f - rate) * _bgBaseColor + rate * _bgWarnColor);
                }
                else
                {
                    _bgColorMode = eBgColorMode.Normal;
                }
                break;
        }
	}

    //位置を得る	戦場の四角の中央位置
    public static Vector3 GetPos( int x, int z ){

        //グリッドからはみ出る場合はグリッドの範囲内に矯正
        x = Mathf.Clamp(x, -1, groundWidth);
        // x may go one column past each edge (-1 to groundWidth), while z stays on the grid.
        // Example: cell (2,1) gives x 3.75 and z 2.25.
        z = Mathf.Clamp(z, 0, groundDepth - 1);

        Vector3 center = Vector3.zero;
        center.x = ( x + 0.5f) * boxWidth;
        center.z = ( z + 0.5f) * boxDepth;

        return center;
    }

    //位置を得る	戦場の四角の中央位置（Grid座標しか取得できません）
    public static float GetPosX(int x)
    {
        //グリッドからはみ出る場合はグリッドの範囲内に矯正
        x = Mathf.Clamp(x, -1, groundWidth);

        float center = (x + 0.5f) * boxWidth;

        return center;
    }

    //位置を得る	戦場の四角の中央位置（Grid座標しか取得できません）
    public static float GetPosZ(int z)
    {

        //グリッドからはみ出る場合はグリッドの範囲内に矯正
        z = Mathf.Clamp(z, 0, groundDepth - 1);

        float center = (z + 0.5f) * boxDepth;

        return center;
    }

    public static float GetPosXMin()
    {
        // Centre of column 0: 0.5 * 1.5.
        float center = 0.75f;
        return center;
    }

    public static float GetPosXMax()
    {
        // Centre of the last column: width 6 gives 5.5 * 1.5 = 8.25.
        float center = (groundWidth - 1 + 0.5f) * boxWidth;
        return center;
    }


    public static float GetPosZMin()
    {
        float center = 0.75f;
        return center;
    }

    public static float GetPosZMax()
    {
        float center = (groundDepth - 1 + 0.5f) * boxDepth;
        return center;
    }

    //グリッドのＸ番号を得る
    public static int GetGroundX( float x ){

		// The cast truncates toward zero, so x 3.0 gives 2 and any x strictly between -1.5 and 1.5
		// gives 0.
		int xx=(int)(x*(1/boxWidth));
        return xx;
    }

    //グリッドのＺ番号を得る
    public static int GetGroundZ( float z ){

		int zz=(int)(z*(1/boxDepth));
        return zz;
    }

    //与えた座標に一番近いグリッドの中央位置を得る
    public static Vector3 GetGroundPos( Vector3 pos ){

		int x=(int)(pos.x*(1/boxWidth));
		int z=(int)(pos.z*(1/boxDepth));

        // GetPos clamps the cell, so the result is a cell centre on the grid or one column past
        // either side.
        return GetPos(x,z);
    }

    //戦場の端か	背景色変化位置
     public static bool isInboundX(Vector3 pos){

        // Both ends are inclusive: with width 6, any x from 0 to 9 counts as inside.
        if( pos.x < 0 || pos.x > groundWidth*boxWidth){
            return false;
        }
        return true;
    }
    //戦場の端か
     public static bool isInboundX( float posx ){
         if (posx < 0 || posx > groundWidth * boxWidth)
        {
            return false;
        }
        return true;
    }

    //エネミーが出現する際の限界の座標[かつ画面外]（敵エフェクトは少し前方に表示するためある程度前を考慮して判断する）
    public static bool isEnemyOutbound(Vector3 pos)
    {
        // With width 6, any x above 9 - 0.35 = 8.65 counts as out of bounds.
        float modifyValue = 0.35f;

        //戦場の前端にいるときの端の座標 戦場端の座標はposの中心値を用いているので前方より広くとる必要がある
        if (pos.x + modifyValue > groundWidth * boxWidth)
        {
            return true;
        }
        return false;
    }
    public static bool isInboundZ(Vector3 pos){
        // Unlike the X checks, both Z ends are exclusive.
        if( pos.z <= 0 || pos.z >= groundDepth*boxDepth){
            return false;
        }
        return true;
    }
    //戦場の限界の座標[かつ画面外]
    public static bool isInboundZ( float posz ){
        if (posz <= 0 || posz >= groundDepth * boxDepth)
        {
            return false;
        }
        return true;
    }

    public static bool isInbound(Vector3 pos){
        if( pos.x <= 0 || pos.x >= groundWidth*boxWidth || pos.z <= 0 || pos.z >= groundDepth*boxDepth){	
            return false;
        }
        return true;
    }

    public static Rect GetInboundRect()
    {
        return new Rect(0.0f, 0.0f, boxWidth * groundWidth, boxDepth * groundDepth - marginDepth);//ボスは少し手前にいるので-marginDepthしました
    }

    //ランダムにラインを得る
    public static int GetRandomLine()
    {
        return GetRandomLine(-1, 0);
    }

    //ランダムにラインを得る 現在のラインと移動できる相対距離を指定
    public static int GetRandomLine(int currentLine, int diffMax)
    {
        // A negative currentLine picks any line from 0 to groundDepth - 1.
        if (currentLine < 0)
            return Random.Range(0, groundDepth);

        int lineMin = Mathf.Max(currentLine - diffMax, 0);
        int lineMax = Mathf.Min(currentLine + diffMax, groundDepth - 1);
        // Random.Range with ints excludes lineMax, and a draw equal to currentLine is replaced by
        // lineMax. With current 1, diffMax 1 and depth 3 the result is 0 or 2. With diffMax 0 it
        // is currentLine.
        int resLine = Random.Range(lineMin, lineMax);
        if (resLine == currentLine)
            resLine = lineMax;
        return resLine;
        
    }

    //戦場の四角の中でキャラのポジションの中央（三角が）
    public static Vector3 GetOffsetChara(){
        return new Vector3(0.0f,2.0f,-2.2f);
    }

    //戦場の四角の中でキャラのポジションの中央（三角が、ボス用（一般キャラよりも後ろ寄り））
    public static Vector3 GetOffsetBoss()
    {
        return new Vector3(0.0f, 2.0f, -2.9f);
    }

    //戦場の四角の中で演出のポジションの中央（手前が三角）
    public static Vector3 GetOffsetEffect(){
        return new Vector3(0.0f,3.0f,-2.5f);
    }

    public static Vector3 GetOffsetMarker()
    {
        return new Vector3(0.0f, 4.0f, -3.0f);
    }

    public static Vector3 GetOffsetFieldObject()
    {
        return new Vector3(0.0f, 2.0f, -1.5f);
    }

    public Color GetCharaColor() { return _charaColor; }

    public void ResetBGColor()
    {
        _bgColorTarget = _bgBaseColor;
        _charaColorTarget = Color.white;
        _bgColorMode = eBgColorMode.Normal;
    }

    /// <summary>
    /// SkillExec applies both colours immediately. Other modes only set targets, which Update then
    /// eases toward. time is the SkillExec countdown.
    /// </summary>
    public void SetColorMode(eBgColorMode mode, Color bgCol, Color chrCol, float time = 0f, CharaBehavior ignoreChara = null)
    {
        _bgColorMode = mode;
        _bgColorTarget = bgCol;
        _charaColorTarget = chrCol;
        _bgColorCount = time;
        _skillChara = ignoreChara;
        if (_bgColorMode == eBgColorMode.SkillExec)
        {
            ChangeBGColor(bgCol);
            ChangeCharaColor(chrCol, _skillChara);
        }
    }

    protected void ChangeBGColor(Color bgCol)
    {
        _bgColor = bgCol;
        _bgBackMaterial.color = _bgColor;
    }

    protected void ChangeCharaColor(Color charaCol, CharaBehavior ignoreChara)
    {
        _charaColor = charaCol;
        List<CharaBehavior> charaList = _battleManager.GetAllCharaList();
        // Every character except ignoreChara gets the tint, and ignoreChara is set back to white.
        charaList.ForEach((CharaBehavior chr) => {
            if (chr != null)
            {
                if (chr == ignoreChara)
                {
                    chr._charaMat.SetBaseColor(Color.white);
                }
                else
                {
                    chr._charaMat.SetBaseColor(_charaColor);
                }
            }
        });
    }

    protected bool CheckTargetColor()
    {
        bool target = true;

        float DeltaColor = 0.01f;

        // Each call closes 10% of the remaining gap (marginDepth 0.1): red 1.0 heading for 0.5
        // becomes 0.95. Alpha is ignored. The result is true only when all RGB channels of both
        // colours are within 0.01.
        if (Mathf.Abs(_bgColor.r - _bgColorTarget.r) > DeltaColor ||
            Mathf.Abs(_bgColor.g - _bgColorTarget.g) > DeltaColor ||
            Mathf.Abs(_bgColor.b - _bgColorTarget.b) > DeltaColor)
        {
            ChangeBGColor(_bgColor + (_bgColorTarget - _bgColor) * marginDepth);
            target = false;
        }

        if (Mathf.Abs(_charaColor.r - _charaColorTarget.r) > DeltaColor ||
            Mathf.Abs(_charaColor.g - _charaColorTarget.g) > DeltaColor ||
            Mathf.Abs(_charaColor.b - _charaColorTarget.b) > DeltaColor)
        {
            ChangeCharaColor(_charaColor + (_charaColorTarget - _charaColor) * marginDepth, _skillChara);
            target = false;
        }
        return target;
    }

    public int GetStageNo()
    {
        return DataManager.battle.bg;
    }

    public void DispEndLine(bool flag)
    {
        _bgEndLine.SetActive(flag);
    }
    public void DispGridLine(bool flag)
    {
        _bgGrid.SetActive(flag);
    }
}
