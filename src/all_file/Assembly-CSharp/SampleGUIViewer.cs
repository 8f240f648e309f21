/*
 * Shows sample screen images on a UITexture. Start applies the image at the shared static index,
 * and Next steps through _sampleTex and resizes the transform to that image's pixel size. Rotate
 * toggles a 90-degree turn about Z, and Back changes sequence to Map.
 */
using UnityEngine;

public class SampleGUIViewer : MonoBehaviour
{
	public Texture2D[] _sampleTex;

	private Transform _myTrans;
	private UITexture _uiTex;
	private int _rotAngle;

	/// <summary>
	/// Because this index is static, the chosen image carries over to later instances of the
	/// component.
	/// </summary>
	static int _texIndex = 0;

	// Use this for initialization
	void Start()
	{
		_myTrans = gameObject.transform;
		_uiTex = gameObject.GetComponent<UITexture>();
		// When no textures are assigned, two blank textures (640x960 and 960x640) are made so that
		// the indexing below always has an entry.
		if (_sampleTex.Length == 0) _sampleTex = new Texture2D[] { new Texture2D(640, 960) { name = "sample_gui_01" }, new Texture2D(960, 640) { name = "sample_gui_02" } };	// the scene's sample screens

		_uiTex.material.mainTexture = _sampleTex[_texIndex];
		_rotAngle = 0;
	}

	// Update is called once per frame
	void Update()
	{

	}

	private void Next()
	{
		_texIndex++;
		_texIndex %= _sampleTex.Length;
		Texture2D tex = _sampleTex[_texIndex];

		_uiTex.material.mainTexture = tex;

		int width = tex.width;
		int height = tex.height;
		Vector3 scale = _myTrans.localScale;
		// The scale follows the texture size: a 960x640 image gives x 960 and y 640, and z is
		// kept.
		scale.x = width;
		scale.y = height;
		_myTrans.localScale = scale;

	}

	private void Rotate()
	{
		if ( _rotAngle == 0 )
		{
			_myTrans.localRotation = Quaternion.AngleAxis( 90.0f, Vector3.forward );
			_rotAngle = 90;
		}
		else
		{
			_myTrans.localRotation = Quaternion.AngleAxis( 0.0f, Vector3.forward );
			_rotAngle = 0;
		}
	}

	private void Back()
	{
		SequenceManager.ChangeSequence( "Map" );
	}
}
