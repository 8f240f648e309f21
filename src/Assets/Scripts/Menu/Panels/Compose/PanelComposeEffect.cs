/*
 * Drives the card-compose animation and the experience-gauge result that follows it. StartEffect
 * shows the base card and one face-down card per consumed resource and starts the mix animation;
 * callers poll IsEffectDone, then call StartResult with the level info from before and after.
 * Update then runs a small state machine: it waits for the gauge's intro animation, fills the
 * gauge at a fixed speed, empties and refills it once per level gained, and stops at the final
 * rate. StopEffect and StopResult jump each phase straight to its final look, and IsResultDone
 * reports when the gauge has stopped.
 */
using UnityEngine;



public class PanelComposeEffect : MonoBehaviour
{
    public GameObject _nullCardEffect;
    public UITexture _baseCardTex;
    public UITexture[] _resourceCardTex;
    public GameObject _nullParticle;
    public GameObject[] _nullSuccessEffect;
    public GameObject _nullLvUpEffect;
    public GameObject _nullExpGage;
    public UIFilledSprite _expGage;
    public UILabel _expRate;

    private CharaLvInfo _resultInfo;
    private CharaLvInfo _preInfo;

    private float   _expAddSpeed;
    private float   _finalRate;
    /// <summary>
    /// Full gauge fills still to play, one per level gained.
    /// </summary>
    private int     _gageLoopCnt;
    /// <summary>
    /// Rate shown in the percentage label, summed across all fills rather than read from the gauge.
    /// </summary>
    private float   _curRate;
    private float   _totalChangedRate;
    private EffectState _state;
    private string _successAnimName;


    /// <summary>
    /// Update acts only on SetExpGage, UpdateGage and ResetGage; CardMix is waited out by the
    /// caller through IsEffectDone, and Max means idle.
    /// </summary>
    enum EffectState
    {
        CardMix,
        SetExpGage,
        UpdateGage,
        ResetGage,

        Max,
    }


    void Awake()
    {
        // the prefab's success logo per language and its resource card slots
        if (_nullSuccessEffect.Length == 0)
        {
            // One logo object per Language value, so StartResult and StopResult can index the
            // array with (int)Text.Language.
            _nullSuccessEffect = System.Array.ConvertAll(new int[System.Enum.GetValues(typeof(Language)).Length], i =>
            {
                GameObject g = NGUITools.AddChild(gameObject);
                g.AddComponent<Animation>();
                return g;
            });
        }
        if (_resourceCardTex.Length == 0) _resourceCardTex = System.Array.ConvertAll(new int[SeqCompose._maxComposeResourceNum], i => NGUITools.AddChild<UITexture>(gameObject));
        _nullCardEffect.SetActive(false);
        _nullParticle.SetActive(false);
        for (int i = 0; i < _nullSuccessEffect.Length; i++)
        {
            _nullSuccessEffect[i].SetActive(false);
        }
        _nullExpGage.SetActive(false);

        _state = EffectState.Max;

        _resultInfo = null;
        _preInfo = null;
    }


    void Update()
    {
        if (_state == EffectState.Max)
        {
            return;
        }

        switch (_state)
        {
            case EffectState.SetExpGage:
                if (_nullExpGage.animation.isPlaying == false)
                {
                    _state = EffectState.UpdateGage;
                    SoundManager.GetSePlayer().PlaySE("SE_EXP_UP", 1.0f, true);
                }
                break;

            case EffectState.UpdateGage:
                // The speed is in gauge fills per second, so the advance is scaled by the frame
                // time.
                float fillAmount = _expGage.fillAmount + (_expAddSpeed * Time.deltaTime);

                if (_gageLoopCnt > 0)
                {
                    if (fillAmount >= 1.0f)
                    {
                        fillAmount = 1.0f;
                        --_gageLoopCnt;

                        // On the last full fill, reaching the maximum level ends the result with
                        // the Lv MAX logo instead of refilling from zero.
                        if ((_gageLoopCnt == 0) && (_resultInfo.lv == _resultInfo.maxlv))
                        {
                            SetLvUpEffect(true);
                            _state = EffectState.Max;
                            SoundManager.GetSePlayer().Stop("SE_EXP_UP");
                        }
                        else
                        {
                            SetLvUpEffect(false);
                            _state = EffectState.ResetGage;
                        }
                    }
                }
                else
                {
                    // With no full fills left, the gauge stops at the after-compose rate.
                    if (fillAmount > _finalRate)
                    {
                        fillAmount = _finalRate;
                        _state = EffectState.Max;
                        SoundManager.GetSePlayer().Stop("SE_EXP_UP");
                    }
                }

                float preRate = _expGage.fillAmount;
                _expGage.fillAmount = fillAmount;

                if (_state == EffectState.Max)
                {
                    // At the end the label shows the exact precomputed total rather than the
                    // per-frame sum.
                    _curRate = _totalChangedRate;
                }
                else
                {
                    // 経験値獲得が重なってLv差がある場合にスロットがおかしくなるので
                    _curRate += (fillAmount - preRate);
                }

                // E.g. a total of 1.654 fills is floored to 165 and shows as 165 %.
                int exp = Mathf.FloorToInt(_curRate * 100);
                _expRate.text = exp.ToString() + " %";
                break;


            case EffectState.ResetGage:
                // Emptying takes its own frame, then filling resumes from zero on the next.
                _expGage.fillAmount = 0.0f;
                _state = EffectState.UpdateGage;
                break;
        }
    }


    /// <summary>カード画像を設定</summary>
    public void SetCardTexture(Texture2D baseCardTex)
    {
        // The base card stays hidden until StartEffect, which shows it only if a texture was set
        // here.
        _baseCardTex.enabled = false;
        _baseCardTex.mainTexture = baseCardTex;
    }


    /// <summary>カード強化演出を開始～カード表示開始まで</summary>
    public void StartEffect()
    {
        // 親カードの表示設定
        if (_baseCardTex.mainTexture != null)
        {
            _baseCardTex.enabled = true;
        }
        else
        {
            _baseCardTex.enabled = false;
        }

        // 消費カードの表示設定
        Texture2D[] texArray = new Texture2D[3];
        for (int j = 0; j < 3; j++)
        {
            texArray[j] = null;     // OCE対応
        }

        int rarity = 0;
        for (int i = 0; i < _resourceCardTex.Length; ++i)
        {
            _resourceCardTex[i].enabled = false;
            // Slots beyond the number of consumed cards stay hidden.
            if (i >= SeqComposeResult._resourceCharaNum)
            {
                continue;
            }

            rarity = CardInfo.GetRarityIndex(SeqComposeResult._resourceCharaRarity[i]);

            // Face-down textures are loaded once per rarity index and reused for later slots of
            // the same rarity; e.g. rarity index 1 loads card_reverse_v00_01.
            if (texArray[rarity] == null)
            {
                string path = string.Format("2D/Texture/Card/card_reverse_v00_{0:D2}", rarity);
                texArray[rarity] = Resources.Load(path) as Texture2D;
            }

            _resourceCardTex[i].mainTexture = texArray[rarity];
            _resourceCardTex[i].enabled = true;
        }

        // 演出開始
        SoundManager.GetSePlayer().PlaySE("SE_GOUSEI_01");
        _nullCardEffect.SetActive(true);
        _nullParticle.SetActive(true);
        _state = EffectState.CardMix;
    }


    /// <summary>カード強化演出をスキップします。</summary>
    public void StopEffect()
    {
        _nullCardEffect.animation.Stop();
        // Sampling the clip at its length leaves the card objects in their final pose after
        // stopping.
        _nullCardEffect.SampleAnimation(
            _nullCardEffect.animation.clip,
            _nullCardEffect.animation.clip.length
        );
        SoundManager.GetSePlayer().Stop("SE_GOUSEI_01");
    }


    /// <summary>カード強化演出が終了しているか</summary>
    public bool IsEffectDone()
    {
        return (!_nullCardEffect.animation.isPlaying);
    }


    /// <summary>リザルト演出を開始します。</summary>
    public void StartResult(CharaLvInfo before, CharaLvInfo after)
    {
        _preInfo = before;
        _resultInfo = after;

        _expGage.fillAmount = before.expRate;
        _finalRate = after.expRate;
        _curRate = 0.0f;

        // Example: before lv 3 at 0.6, after lv 5 at 0.25 gives addableCnt 2, totalAdd 2.25,
        // _totalChangedRate 1.65, a speed of 0.66 fills per second and two full loops, so the
        // gauge runs 0.6 to 1, 0 to 1, then 0 to 0.25 and the label ends at 165 %.
        int addableCnt = after.lv - before.lv;
        float totalAdd = addableCnt + _finalRate;
        _totalChangedRate = totalAdd - before.expRate;

        _expAddSpeed = _totalChangedRate / 2.5f;
        // The speed is capped at two fills per second, so large gains take longer than 2.5
        // seconds.
        if (_expAddSpeed > 2.0f)
        {
            _expAddSpeed = 2.0f;
        }
        _gageLoopCnt = (int)totalAdd;

        // With no gain the result ends at once, and no success logo or gauge animation plays.
        if (_expAddSpeed > 0.0f)
        {
            // The success-mode flag picks the stronger success animation for the current language.
            if (DataManager.user.player.composeInfo.successMode > 0)
            {
                if (Text.Language == Language.JAPANESE)
                {
                    _successAnimName = "CardMix_Success02";
                }
                else if (Text.Language == Language.FRENCH)
                {
                    _successAnimName = "fr_CardMix_GreatSuccess";
                }
            }
            else
            {
                if (Text.Language == Language.JAPANESE)
                {
                    _successAnimName = "CardMix_Success01";
                }
                else if (Text.Language == Language.FRENCH)
                {
                    _successAnimName = "fr_CardMix_Success";
                }
            }

            _nullSuccessEffect[(int)Text.Language].SetActive(true);
            _nullSuccessEffect[(int)Text.Language].animation.Play(_successAnimName);
            _nullExpGage.SetActive(true);
            _nullExpGage.animation.Play();
            _state = EffectState.SetExpGage;
        }
        else
        {
            _state = EffectState.Max;
        }
    }


    /// <summary>リザルト演出をスキップします。</summary>
    public void StopResult()
    {
        SoundManager.GetSePlayer().StopAll();

        // The logo and the gauge are sampled at the end of their clips so they show their final
        // frame.
        _nullSuccessEffect[(int)Text.Language].animation.Stop();
        AnimationClip clip = _nullSuccessEffect[(int)Text.Language].animation.GetClip(_successAnimName);
        _nullSuccessEffect[(int)Text.Language].SampleAnimation(
            clip,
            clip.length
        );
        _nullExpGage.animation.Stop();
        clip = _nullExpGage.animation.clip;
        _nullExpGage.SampleAnimation(
            clip,
            clip.length
        );

        int exp = Mathf.FloorToInt(_totalChangedRate * 100);
        _expRate.text = exp.ToString() + " %";

        // Skipping adds the Lv MAX or Lv UP logo only while full fills remain unplayed; at the
        // maximum level Update shows Lv MAX only once the count reaches zero, so it is not shown
        // twice.
        if (_resultInfo.lv == _resultInfo.maxlv)
        {
            if (_gageLoopCnt > 0)
            {
                SetLvUpEffect(true);
            }
            _expGage.fillAmount = 1.0f;
        }
        else
        {
            if ((_gageLoopCnt > 0) && (_resultInfo.lv > _preInfo.lv))
            {
                SetLvUpEffect(false);
            }
            _expGage.fillAmount = _finalRate;
        }

        _state = EffectState.Max;
    }


    /// <summary>リザルト演出が終了しているか</summary>
    public bool IsResultDone()
    {
        return (_state == EffectState.Max);
    }


    private void SetLvUpEffect(bool isLvMax)
    {
        // Each call instantiates a fresh logo under _nullLvUpEffect and destroys it once its
        // animation clip has run, so repeated level-ups can overlap.
        GameObject obj = NGUITools.AddChild(
            _nullLvUpEffect,
            Resources.Load("2D/Prefab/Compose/Null_Logo_LvUP") as GameObject
        );

        UISprite[] sprite = obj.GetComponentsInChildren<UISprite>();
        string texName;
        if (isLvMax)
        {
            texName = "CardMix_gui_LvMAX";
        }
        else
        {
            texName = "CardMix_gui_LvUP";
        }

        // Only the first sprite found in the logo is renamed and resized.
        sprite[0].spriteName = texName;
        sprite[0].MakePixelPerfect();

        Destroy(obj, obj.animation.clip.length);
    }
}
