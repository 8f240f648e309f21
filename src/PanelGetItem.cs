/*
 * Plays a one-off item pickup effect driven by a small state machine. InitEffect fills in the
 * label and icon, can build a description window beside them, hides the object and sets StandBy.
 * SetEffect shows everything and starts Playing. When the animation ends, Update moves to TapWait,
 * or first to FirstMsg for a one-time help message, and a Tap during TapWait sets Done. The caller
 * polls IsEffectEnd, then calls DestroyEffect to remove this object and the window.
 */
using UnityEngine;

public class PanelGetItem : MonoBehaviour {
    public UISprite _itemTex;
    public UILabel[] _txtItemName;
    public BoxCollider _collider;
    public GameObject[] _animationObj;
    
    [SerializeField] UITexture _itemTexture;
    GameObject _itemInfo;
    string _msg;

    float _counter;
    EffectState _state;

    bool _showFirstMsg;

    /// <summary>
    /// Max is only the idle value set in Awake. Update and Tap react to neither Max nor StandBy,
    /// and StandBy waits for SetEffect.
    /// </summary>
    enum EffectState {
        StandBy,            //1フレーム待ってから開始
        Playing,            //演出中
        FirstMsg,           //最初に拾ったの時だけ出るやつ
        TapWait,            //演出タップ待ち
        Done,               //DestroyEffwctが呼ばれるまで待つ状態
        Max
    }

    void Awake() {
        // the prefab's English and French animations, each with its item label
        if (_animationObj.Length == 0) _animationObj = new GameObject[] { NGUITools.AddChild(gameObject), NGUITools.AddChild(gameObject) };
        // Empty arrays are filled with two generated entries, so the index 0 and index 1 accesses
        // below and in Start have targets.
        if (_txtItemName.Length == 0) _txtItemName = new UILabel[] { NGUITools.AddChild<UILabel>(_animationObj[0]), NGUITools.AddChild<UILabel>(_animationObj[1]) };
        _itemInfo = null;
        _msg = string.Empty;
        _counter = 0.0f;
        _showFirstMsg = false;
        _itemTex.enabled = false;
        _txtItemName[0].text = string.Empty;
        _txtItemName[1].text = string.Empty;
        _state = EffectState.Max;
    }

    // Use this for initialization
    void Start () {
        // French uses the second object and its clip, and English uses the first. For any other
        // language neither branch runs, and the objects and the clip stay unchanged.
        if (Text.Language == Language.FRENCH) {
            _animationObj[1].SetActive(true);
            _animationObj[0].SetActive(false);
            animation.clip = animation.GetClip("fr_GetItem_01");
        }
        else if(Text.Language == Language.ENGLISH){
            _animationObj[0].SetActive(true);
            _animationObj[1].SetActive(false);
            animation.clip = animation.GetClip("GetItem_01");
        }
    }

    void Update() {
        EffectState tmpState = _state;
        switch(tmpState) {
        case EffectState.Playing:
            // Time elapsed since SetEffect; Tap uses it to ignore taps in the first 0.2 seconds.
            _counter += Time.deltaTime;
            if (!gameObject.animation.isPlaying) {
                if (_showFirstMsg) {
                    _state = EffectState.FirstMsg;
                    // The flag is cleared here and in Tap, so the help message is shown at most
                    // once per effect.
                    _showFirstMsg = false;
                    SetFistMsg();
                } else {
                    _state = EffectState.TapWait;
                }
            }
            break;
        }
    }

    //////////////////////////////////////////////////////////////////////

    public void InitEffect(ItemDetail item, string msg) {
        string iconName = string.Empty;
        string itemName = string.Empty;
        ItemTreasureBox.GetIconName(item, out iconName, out itemName);

        for(int i = 0; i < _txtItemName.Length; i++) {
            // Every label gets the same text: for example, a value of 3 gives "3 x " followed by
            // the item name.
            _txtItemName[i].text = item.val.ToString() + " x " + itemName;
        }

        if(item.isFragment) {
        	//カケラの場合はテクスチャ
            _itemTex.gameObject.SetActive(false);
            _itemTexture.gameObject.SetActive(true);
            Texture2D tex = AssetBundleManager.Get().GetObject(typeof(Texture2D), iconName, null) as Texture2D;
            if (tex != null) {
                // The texture is disabled while its image is swapped and resized, then enabled
                // again. If the texture is not found, the object stays active with its previous
                // image.
                _itemTexture.enabled = false;
                _itemTexture.mainTexture = tex;
                _itemTexture.MakePixelPerfect();
                _itemTexture.enabled = true;
                _itemTexture.shader = Shader.Find("Unlit/Transparent Invert");
            }
        } else {
			//その他のアイテム
            _itemTex.enabled = false;
            // With an empty icon name the sprite stays disabled and only the label shows.
            if(iconName.Length > 0) {
                _itemTex.spriteName = iconName;
                _itemTex.enabled    = true;
                _itemTex.MakePixelPerfect();
            }
		}
        
        _msg = string.Empty;
        if (msg != null && msg.Length > 0) {
            //お宝箱の場合は説明文を作る
            Transform parent = transform.parent;
            // The window is parented to this object's parent rather than to this object, so
            // DestroyEffect has to remove it separately. It stays hidden until SetEffect.
            _itemInfo = NGUITools.AddChild(parent.gameObject, Resources.Load("2D/Prefab/Map/Panel_GetItem_Info") as GameObject);
            Vector3 pos = _itemInfo.transform.localPosition;
            pos.y = -50;
            pos.z = -1;
            _itemInfo.transform.localPosition = pos;
            _msg = msg;
            _itemInfo.SetActive(false);
        }
        gameObject.SetActive(false);

        // The help is flagged only for this item type and id, and only while the player's client
        // flag for it is not yet set.
        if (item.type == TreasureKind.item && item.id == 3 && !DataManager.user.player.CheckClientFlag(USER_FLAGS.READ_REVIVAL_ITEM)) {
            //復活アイテムは最初に拾ったときだけヘルプを出す
            _showFirstMsg = true;
        } else {
            _showFirstMsg = false;
        }
        _state = EffectState.StandBy;
        _counter = 0.0f;
    }

    public void SetEffect() {
        gameObject.SetActive(true);
        if (_itemInfo != null) {
            _itemInfo.SetActive(true);
            UILabel label = _itemInfo.GetComponentInChildren<UILabel>();
            if (label != null) {
                label.text = _msg;
            }
        }
        _counter = 0.0f;
        _state = EffectState.Playing;
        _collider.enabled = true;

        // チュートリアル時は、アイテムボックスのアニメをスキップできないように
        // 先に当たり判定を無効化しておく
        if (SequenceManager.IsTutorial()) {
            Vector3 tutorialCenter = _collider.center;
            tutorialCenter.z = -20.0f;
            _collider.center = tutorialCenter;

        }
        SoundManager.GetSePlayer().PlaySE("SE_ITEM_GET");
    }

    public bool IsEffectEnd() {
        return (_state == EffectState.Done);
    }

    /// <summary>
    /// エフェクト終了時に呼出す
    /// </summary>
    public void DestroyEffect() {
        gameObject.SetActive(false);
        if (_itemInfo != null) {
            NGUITools.Destroy(_itemInfo);
            _itemInfo = null;
        }
        NGUITools.Destroy(gameObject);
    }

    //////////////////////////////////////////////////////////////////////

    void Tap() {
        switch (_state) {
        case EffectState.Playing:
            // After the first 0.2 seconds, a tap stops the animation and samples it at its last
            // frame, so the skipped effect still ends in its final pose. The description window is
            // jumped to its end in the same way.
            if (_counter > 0.2f) {
                //演出をスキップ
                gameObject.animation.Stop();
                AnimationClip ac = gameObject.animation.clip;
                gameObject.SampleAnimation(ac, ac.length);
                if (_itemInfo != null) {
                    // お宝箱の場合はウィンドウ表示
                    _itemInfo.animation.Stop();
                    ac = _itemInfo.animation.clip;
                    _itemInfo.SampleAnimation(ac, ac.length);
                }
                _counter = 1.0f;

                //演出中にタップされたらタップ待ちに移行する
                if (_showFirstMsg) {
                    _state = EffectState.FirstMsg;
                    _showFirstMsg = false;
                    SetFistMsg();
                } else {
                    _state = EffectState.TapWait;
                }
            }
            break;

        // Taps in any other state, FirstMsg included, do nothing; FirstMsg is left only through
        // the help callback.
        case EffectState.TapWait:
            _state = EffectState.Done;
            break;
        }
    }

    void SetFistMsg() {
        FirstDesc.ShowFirstDesc(
            () => {
                // The callback may run after this object is destroyed, and Unity's overloaded null
                // comparison then reports it as null, so the state is left untouched.
                DebugUtils.Assert(this != null, "Lambda execution , Object is NULL");
                if (this == null) {
                    return;
                }
                _state = EffectState.TapWait;
            },
            eFirstDescID.REVIVAL_ITEM,
            transform.parent.gameObject,
            false);
    }
}
