/*
 * Scrolls the texture offset named targetName on the renderer material chosen by targetId, moving
 * it steadily over time.
 */
using UnityEngine;

public class UVAnimation : MonoBehaviour
{
    public string targetName = "_MainTex";
    public int targetId = 0;

    public float scrollSpeedU = -0.2f;
    public float scrollSpeedV = 0.03f;

    private Material[] animatedMaterial = null;
    private Vector2 offset = new Vector2();

    void Start() {
        animatedMaterial = renderer.materials;
    }

    void FixedUpdate()
    {
        // The % 1 wraps the offset, so time 6 at speed 0.03 gives 0.18.
        offset.x = (Time.time * scrollSpeedU) % 1;
        offset.y = (Time.time * scrollSpeedV) % 1;
        animatedMaterial[targetId].SetTextureOffset(targetName, offset);
    }
}
