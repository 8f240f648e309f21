/*
 * Plays a crafting effect. Initialize puts the weapon icon on every fragment card and requests the
 * full-size card texture from an asset bundle. A coroutine polls until that texture arrives and
 * then starts the effect in the CardMix state. When the card animation stops, Update moves to
 * WaitForTap and shows a tap prompt. Taps, received while the component is enabled, either jump
 * the animation to its end or end the effect. IsEffectDone is true only once the effect has
 * started and returned to the Max state.
 */
using UnityEngine;
using System.Collections;

public class PanelCraftingEffect : MonoBehaviour 
{
    public GameObject _nullCardEffect;
    public UITexture _baseCardTex;
    public UITexture[] _resourceCardTex;
    public GameObject _nullParticle;
	
	CharaLvInfo _resultInfo = null;
	CharaLvInfo _preInfo = null;
	float _expAddSpeed;
	float _finalRate;
	int _gageLoopCnt;
	float _curRate;
	float _totalChangedRate;

    private enum EffectState 
    {
        Load,
        CardMix,
        WaitForTap,
        Max
    }

    EffectState _state;
    
    string _successAnimName;
	bool _isStarted;
		
	void Awake () 
	{
        _nullCardEffect.SetActive(false);
        _nullParticle.SetActive(false);
        // Max means both idle and finished; _isStarted tells the two apart in IsEffectDone.
        _state = EffectState.Max;

		_resultInfo = null;
		_preInfo = null;
		_isStarted = false;
	}
	// Update is called once per frame
	void Update () 
	{
		if(_state == EffectState.Max)
			return;
		
        switch(_state)
        {
            case EffectState.CardMix:
                if(!_nullCardEffect.animation.isPlaying)
                {
                    _state = EffectState.WaitForTap;
                    SequenceManager.ShowTouchPlease(true);
                }

            break;
            case EffectState.WaitForTap:
            break;
        }
	}

    public void Initialize(int weaponId, MapTextureManager texManager)
    {
        string iconName = texManager.GetIconTexName(weaponId);
        Texture2D iconTex = texManager.GetIconTexture(iconName);
        SetFragmentTexture(iconTex);
        LoadCardTexture(weaponId);
    }

    private void SetFragmentTexture(Texture2D fragmentTex)
    {
        // Each fragment stays hidden until StartEffect. It is sized pixel-perfect to the texture
        // and then scaled by 1.5, so a 100 by 100 texture ends up 150 by 150.
        for(int i = 0; i < _resourceCardTex.Length; ++ i)
        {
            _resourceCardTex[i].enabled = false;
            _resourceCardTex[i].mainTexture = fragmentTex;
            _resourceCardTex[i].MakePixelPerfect();
            if(_resourceCardTex[i].transform != null)
            {
                var scale = _resourceCardTex[i].transform.localScale;
                scale.x *= 1.5f;
                scale.y *= 1.5f;
                _resourceCardTex[i].transform.localScale = scale;
                
            }
        }
    }

    private void SetCardTexture(Texture2D baseCardTex)
    {
        _baseCardTex.enabled = false;
        _baseCardTex.mainTexture = baseCardTex;  
    }

	public void StartEffect()
	{
		_isStarted = true;
        // With no card texture loaded, the base card stays hidden.
        if(_baseCardTex.mainTexture != null)
        {
            _baseCardTex.enabled = true;
        }
        else
        {
            _baseCardTex.enabled = false;
        }

        for (int i=0; i < _resourceCardTex.Length; i++)
        {
            _resourceCardTex[i].enabled = true;
        }

        SoundManager.GetSePlayer().PlaySE("SE_GOUSEI_01");
        _nullCardEffect.SetActive(true);
        _nullParticle.SetActive(true);
        _state = EffectState.CardMix;
	}

    public void StopEffect()
    {
        _nullCardEffect.animation.Stop();
        // Samples the clip at its full length to show the final frame. Update then sees the
        // animation not playing and moves to WaitForTap.
        _nullCardEffect.SampleAnimation(_nullCardEffect.animation.clip, _nullCardEffect.animation.clip.length);
        SoundManager.GetSePlayer().Stop("SE_GOUSEI_01");
    }
	
	public bool IsEffectDone()
	{
		return (_isStarted) && (_state == EffectState.Max);
	}
    
    void LoadCardTexture(int id)
    {
        AssetBundleManager assetManager = AssetBundleManager.Get();
        string fileName = "Bundle/Card_OrgSize";
        // D5 zero-pads the id: 42 gives "cha_2d_card_00042".
        string texName = string.Format("cha_2d_card_{0:D5}", id);
        assetManager.LoadRequest(typeof(Texture2D), fileName, texName);
        StartCoroutine("LoadTexture", texName);
    }

    IEnumerator LoadTexture(string texName)
    {
        AssetBundleManager bundleManager = AssetBundleManager.Get();
        Texture2D tex = null;
        // Checks once per frame; the loop only ends when the texture is found.
        while (tex == null)
        {
            tex = bundleManager.GetObject(typeof(Texture2D), texName) as Texture2D;
            yield return 0;
        }
        
        // Names built by LoadCardTexture always contain "card", so this path sets the card and
        // starts the effect.
        if(texName.Contains("card"))
        {
            SetCardTexture(tex);
            StartEffect();
        }
        yield return 0;
    }
    void OnEffectTap(int fingerIndex, Vector2 fingerPos)
    {
        // A tap during the mix ends the animation early; a tap while waiting ends the effect.
        if(_state == EffectState.CardMix)
        {
            StopEffect();
        }
        else if(_state == EffectState.WaitForTap)
        {
            _state = EffectState.Max;
            SequenceManager.ShowTouchPlease(false);
        }
    }

    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable limits taps to while the component is
        // enabled.
        FingerGestures.OnFingerTap += OnEffectTap;
    }

    void OnDisable()
    {
        FingerGestures.OnFingerTap -= OnEffectTap;
    }

}
