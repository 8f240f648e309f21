/*
 * Ground manager for PVP battles: it registers itself as a singleton and runs background color
 * changes through its own Update state machine. It also loads a fixed battle background, which
 * RequestAssetBundle must request before Initialize reads it.
 */
using UnityEngine;

public class PVPGroundManager : GroundManager
{
    public const float boxWidth = 1.5f;
    public const float boxDepth = 1.5f;
    public const int groundWidth = 6;
    public const int groundDepth = 3;
    public const float marginDepth = 0.1f;
    public const float depthOffset = 0.0f;

    private static PVPGroundManager _mgr = null;

    /// <summary>
    /// The first instance becomes the singleton, and Set also registers it with the base class.
    /// </summary>
    protected virtual void Awake()
    {
        if( _mgr == null )
        {
            _mgr = this;
            Set(this);
        }
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Replaces the base Update entirely; SkillExec counts down _bgColorCount, then restores the
    /// base background color and white characters.
    /// </summary>
    protected override void Update()
    {
        switch(_bgColorMode)
        {
        case eBgColorMode.Normal:
            if(CheckTargetColor())
            {
                // Once the target color is reached, Normal hands over to EndWarning with a
                // one-second count.
                _bgColorCount = 1.0f;
                _bgColorMode = eBgColorMode.EndWarning;
            }
            break;

        case eBgColorMode.SkillDisp:
            CheckTargetColor();
            break;

        case eBgColorMode.SkillExec:
            _bgColorCount -= Time.deltaTime;
            if(_bgColorCount <= 0.0f)
            {
                _bgColorTarget = _bgBaseColor;
                _charaColorTarget = Color.white;
                _bgColorMode = eBgColorMode.Normal;
            }
            break;
        default:
            break;
        }
    }

    public virtual void RequestAssetBundle()
    {
        // GetBattleBGTextureName
        _bgName = string.Format("bg_battle_back_{0:D3}",1);

        // Format "D3" of 1 gives "bg_battle_back_001".
        AssetBundleManager.Get().LoadRequest( typeof(Texture2D), "Bundle/Battle_BG", _bgName );

    }

    public static PVPGroundManager Get()
    {
        return _mgr;
    }

    public override void Initialize()
    {
        _bgColor = new Color(0.3f, 0.3f, 0.3f, 1.0f);
        // Reads the texture by _bgName, so the bundle load must be finished first.
        _bgBackMaterial.mainTexture = AssetBundleManager.Get().GetObject( typeof(Texture2D), _bgName ) as Texture2D;
        _bgBackMaterial.color = _bgColor;
        _bgBackMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
    }
}
