/*
 * Runs the camera image through a mosaic shader material. changeMosaicParam builds a new material
 * on each call, so OnRenderImage has nothing to blit with until it has been called at least once.
 */
using UnityEngine;

public class MosaicCameraSetting : MonoBehaviour
{
    private Material _MosaicMaterial;

    public void Awake()
    {
    }

    public void changeMosaicParam(float width, float height, float color)
    {
        _MosaicMaterial = new Material(Shader.Find("Chronicle/HalfDotMosaic"));

        _MosaicMaterial.SetFloat("_DotX", width);
        _MosaicMaterial.SetFloat("_DotY", height);
        _MosaicMaterial.SetFloat("_ColorValue", color);

	    System.Collections.Generic.List<string> keywordList;
		keywordList = new System.Collections.Generic.List<string>();
	    keywordList.Add("MOSAIC_ON");
		// Replaces all keywords with MOSAIC_ON alone.
		_MosaicMaterial.shaderKeywords = keywordList.ToArray();
    }

    public void OnRenderImage(RenderTexture src, RenderTexture dest)
    {

        Graphics.Blit(src, dest, _MosaicMaterial);
    }
}
