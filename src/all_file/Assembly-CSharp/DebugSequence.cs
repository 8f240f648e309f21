/*
 * A scene-testing component. Awake hides the GUI and the fake boss and stores two front and two
 * back background textures: slot 0 comes from the current materials and slot 1 is loaded from
 * Resources. SwitchBG flips between the slots, SwitchGUI and FakeBoss toggle their objects, and
 * ReturnToMap changes sequence. OnDestroy drops the texture references before unloading unused
 * assets.
 */
using UnityEngine;
using System;

public class DebugSequence : MonoBehaviour
{
	public GameObject _objGUI;
	public GameObject _bgFront;
	public GameObject _bgBack;
	public GameObject _bgCloud;
	public GameObject _fakeBoss;

	private Texture[] _bgTexBack;
	private Texture[] _bgTexFront;
	private int _bg;

	readonly Color[] _cloudCol = new Color[]
	{
		new Color(0.984f, 0.69f, 0.69f, 1.0f),
		new Color(0.678f, 0.592f, 0.925f, 1.0f)
	};

	// Use this for initialization
	void Awake()
	{
		// GUI不要
		_objGUI.SetActive( false );
		_fakeBoss.SetActive( false );

		_bg = 0;
		_bgTexFront = new Texture[2];
		_bgTexBack = new Texture[2];

		_bgTexFront[0] = _bgFront.renderer.material.mainTexture;
		_bgTexBack[0] = _bgBack.renderer.material.mainTexture;
		// The format {0:D2} pads the number to two digits, so these paths end in test02_front and
		// test02_mid.
		string pathFront = string.Format( "Environment/Texture/bg_battle_test{0:D2}_front", 2 );
		string pathBack = string.Format( "Environment/Texture/bg_battle_test{0:D2}_mid", 2 );
		_bgTexFront[1] = Resources.Load( pathFront, typeof( Texture ) ) as Texture;
		_bgTexBack[1] = Resources.Load( pathBack, typeof( Texture ) ) as Texture;
	}

	// Update is called once per frame
	void Update()
	{
	
	}

	void OnDestroy()
	{
		for ( int i = 0;i < 2;i++ )
		{
			_bgTexBack[i] = null;
			_bgTexFront[i] = null;
		}
		_bgTexBack = null;
		_bgTexFront = null;

		// The arrays are cleared first so that this object no longer references the loaded
		// textures when unused assets are unloaded.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
}

	// マップに戻る
	private void ReturnToMap()
	{
		SequenceManager.ChangeSequence( "Map" );
	}

	private void SwitchBG()
	{
		_bg++;
		_bg %= 2;
		// _bg alternates 0, 1, 0. If a slot failed to load, Resources.Load returned null and the
		// current texture is kept, but the cloud colour still changes.
		if ( _bgTexFront[_bg] != null )
			_bgFront.renderer.material.mainTexture = _bgTexFront[_bg];
		if ( _bgTexBack[_bg] != null )
			_bgBack.renderer.material.mainTexture = _bgTexBack[_bg];

		_bgCloud.renderer.material.color = _cloudCol[_bg];
	}

	private void SwitchGUI()
	{
		bool isActive = _objGUI.activeInHierarchy;
		_objGUI.SetActive( !isActive );
	}

	private void FakeBoss()
	{
		bool isActive = _fakeBoss.activeInHierarchy;
		_fakeBoss.SetActive( !isActive );

	}
}
