/*
 * Shows one clear-jewel icon as filled, empty or waiting to be filled by an animation. Initialize
 * sets visibility and draw depth, SetFillEffect plays the fill animation only for Target icons,
 * and isEffectDone reports completion.
 */
using UnityEngine;

public class ClearJemIcon : MonoBehaviour {

    public enum IconState
    {
        Filled, // 獲得済み
        Empty,  // 未獲得
		Target, // 演出指定
        Max,
    }

    public enum JemPosType
    {
        Left,
        Center,
        Right,
        Max,
        /// <summary>
        /// The aliases share values, so UpMiddle receives Center's depth.
        /// </summary>
        UpMiddle = Center, DownLeft = Left, DownRight = Right,
    }

    public UISprite _fillIcon;
    public UISprite _iconBase;

    public GameObject _nullEffect;

    private Animation _effectAnim = null;

    private IconState _state;

	// Use this for initialization
	public void Initialize (IconState state, JemPosType posType) {

	    if (string.IsNullOrEmpty(_fillIcon.spriteName)) _fillIcon.spriteName = "main_gui_clear_jem_01";	// the jewel, as the prefab held it
	    _effectAnim = this.gameObject.GetComponent<Animation>();
        _effectAnim.enabled = false;

        _nullEffect.SetActive(false);

        if (state != IconState.Filled) {
            _fillIcon.enabled = false;
        }
	
        // The center icon gets depths 7 and 8, above the side icons' 5 and 6, so where icons
        // overlap the center one is drawn on top.
        if (posType == JemPosType.Center) {
            _iconBase.depth = 7;
            _fillIcon.depth = 8;
        } else {
            _iconBase.depth = 5;
            _fillIcon.depth = 6;
        }

        _state = state;
	}


    public void SetFillEffect() {
        if (_state != IconState.Target) {
            return;
        }

        _fillIcon.enabled = true;

        _effectAnim.enabled = true;
        _effectAnim.Play();
        _nullEffect.SetActive(true);
    }

    /// <summary>
    /// Returns true if the animation was never enabled, which covers every icon not in the Target
    /// state.
    /// </summary>
    public bool isEffectDone() {
        if (_effectAnim.enabled == false) {
            return true;
        }

        return !_effectAnim.isPlaying;
    }

	private void PlaySE(){
        SoundManager.GetSePlayer().PlaySE("SE_CHARA_QUEST_CLEAR");	// クエストクリア演出		
	}

}
