 /*
  * Shows a chain-count popup that rises and fades. SetInfo places it and picks the number sprite,
  * then each unpaused Update lifts it by a growing step, fades the logo and number together, and
  * destroys the object when the display time runs out.
  */
 using UnityEngine;

public class ChainInfo : MonoBehaviour {

    /// <summary>
    /// Indexed directly by chain count. Entries 0 and 1 stay empty because SetInfo rejects counts
    /// below 2.
    /// </summary>
    private readonly string[] _numTex = new string[]{
        string.Empty,
        string.Empty,
        "btl_gui_num1_2",
        "btl_gui_num1_3",
        "btl_gui_num1_4",
        "btl_gui_num1_5",
        "btl_gui_num1_6",
        "btl_gui_num1_7",
        "btl_gui_num1_8"
    };

    public UISprite     _numSprite  = null;
    public UISprite     _logoSprite = null;

    public float _dispTime = 3.0f;

    private Transform _myTrans = null;

    private float _posY     = 0.0f;
    private float _counter  = 0.0f;

	void Awake () {
        _posY       = 0.0f;
        _counter    = 0.0f;

	}
	
	void Update ()
    {
        // ポーズ中は表示更新を行わない
        if (BattleManager.Get().IsPause()) return;

        // _counter stays 0 until SetInfo runs, so Update leaves the still-unset _myTrans alone.
        if (_counter > 0.0f)
        {
            _posY += Time.deltaTime * 5.0f; 
            _myTrans.localPosition += new Vector3(0.0f, _posY, 0.0f);

            Color col = _logoSprite.color;
            // With _dispTime 3, alpha starts near 1.07 and falls to about 0.07 on the last frame
            // before the destroy.
            col.a = (_counter + 0.2f) / _dispTime;
            _logoSprite.color = col;
            _numSprite.color = col;


            _counter -= Time.deltaTime;
            if (_counter <= 0.0f)
            {
                Destroy(this.gameObject);
                return;
            }
        }
	}

    public void SetInfo( Vector3 pos, int chainNum )
    {
        if (chainNum < 2 || chainNum > 8)
        {
            DebugUtils.Assert(false, "ChainInfo.SetInfo => chainNum = "+chainNum);
            return;
        }

        _myTrans = this.transform;
        _myTrans.localPosition   = pos;
        _numSprite.spriteName    = _numTex[chainNum];
        
        _posY           = 0.0f;
        _counter        = _dispTime;
    }
}
