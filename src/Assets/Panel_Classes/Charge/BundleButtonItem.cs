/*
 * Fills one bundle row with a name label, a quantity shown as "x" plus the value, and a sprite.
 */
using UnityEngine;

public class BundleButtonItem : MonoBehaviour
{
    public UILabel Name;
    public UILabel Quantity;
    public UISprite ItemImg;

    public void Init( string name, string quantity, string thumbnail ) {
        Name.text     = name;
        Quantity.text = "x" + quantity;

        ItemImg.spriteName = thumbnail;
        ItemImg.MarkAsChanged();
    }
}
