/*
 * Plays a two-part reveal animation and reports when it has finished. Start shows the tap
 * animation. When that animation stops, Update switches to the effect object and waits for the
 * GachaAuthor01 clip to reach 3.9 seconds, then waits for it to stop and silences all sound
 * effects. A tap during the effect jumps the clip to 3.9 seconds. The tap handler is subscribed
 * only while the component is enabled. Other code polls IsEffectEnd, which is true once the state
 * reaches Max.
 */
using UnityEngine;

//ガチャ演出
public class PanelGachaEffect : MonoBehaviour
{
    enum EffectState
    {
        TouchEffect = 0,                        //タップ演出
        GachaEffect,                            //アニメ演出
        Fade,                                   //フェード
        Max,
    };

    //演出制御
    EffectState _effectState;

    public GameObject _nullGachaTouch = null;
    public GameObject _nullGachaEffect = null;

    public Animation _animEffect = null;              //カード演出アニメ

    Animation _animTouch = null;              //タップエフェクトアニメ
    AnimationState _animState = null;

    void Start()
    {
        _animTouch = _nullGachaTouch.animation;
        _animState = _animEffect["GachaAuthor01"];

        _nullGachaTouch.SetActive(true);
        _nullGachaEffect.SetActive(false);

        _animTouch.Play();

        //カード演出効果音再生
        SoundManager.GetSePlayer().PlaySE("SE_GACHA_01");

        _effectState = EffectState.TouchEffect;
    }

    void Update()
    {
        switch (_effectState)
        {
            case EffectState.TouchEffect:
                if (!_animTouch.isPlaying)
                {
                    _animTouch.Stop();
                    _nullGachaTouch.SetActive(false);
                    _nullGachaEffect.SetActive(true);
                    _effectState = EffectState.GachaEffect;
                }
                break;

            case EffectState.GachaEffect:
                // 3.9 seconds marks the point where the fade begins. The tap handler jumps to that
                // same time.
                if (_animState.time >= 3.9f) _effectState = EffectState.Fade;
                break;

            case EffectState.Fade:
                //キャラ登場アニメ終了待ち
                if (!_animEffect.isPlaying)
                {
                    //効果音停止
                    SoundManager.GetSePlayer().StopAll();

                    _effectState = EffectState.Max;
                }

                break;
        }
    }

    void OnEnable()
    {
        FingerGestures.OnFingerTap += GachaEffect_OnFingerTap;
    }

    void OnDisable()
    {
        _animEffect.Stop();

        // Unsubscribing here keeps taps from reaching a disabled panel.
        FingerGestures.OnFingerTap -= GachaEffect_OnFingerTap;
    }

    public bool IsEffectEnd()
    {
        return _effectState == EffectState.Max;
    }

    // タップイベントハンドラ
    void GachaEffect_OnFingerTap(int fingerIndex, Vector2 fingerPos)
    {
        switch (_effectState)
        {
            case EffectState.GachaEffect:
                //次シーン直前まで飛ばす
                _animState.time = 3.9f;

                _effectState = EffectState.Fade;
                break;
        }
    }
}
