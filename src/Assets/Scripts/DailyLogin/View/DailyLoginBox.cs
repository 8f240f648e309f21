/*
 * One tappable treasure box in the daily login panel. Initialize adds a treasure box prefab as a
 * child, places it and fills it, and picks the closed-box sprite from the item's treasure grade. A
 * click is forwarded to the owner as ChangeBoxToReward with the box's name. When the animation
 * started by Open ends, Update sends ShowOtherBoxes once and switches to a looping animation.
 * Update reads treasureBox, which is assigned only in Initialize, so Initialize must run before
 * the first Update.
 */
using UnityEngine;

public class DailyLoginBox : MonoBehaviour 
{
    public UISprite defaultSprite;
    public UIButton button;
    public GameObject ownerObject;
    ItemTreasureBox treasureBox;
    public string _textureName;
    bool isAnimating;

    void Awake()
    {
        // the box is its own button, as in the prefab
        if (button.gameObject != gameObject)
        {
            // A button on another object is destroyed and replaced by a UIButton on this object.
            // The panel then toggles button.isEnabled on this object.
            Destroy(button.gameObject);
            button = gameObject.AddComponent<UIButton>();
        }
    }

    void Start()
    {
        
    }

    void Update()
    {
        // isAnimating turns true only in Open, so the owner is notified once per opening. After
        // that the loop animation is restarted from time 0 each time it ends.
        if(treasureBox.IsAnimationEnd())
        {
            if(isAnimating)
            {
                isAnimating = false;
                ownerObject.SendMessage("ShowOtherBoxes", this.name);

                treasureBox.StartLoopAnimation();

            }
            if(treasureBox.IsLooping)
            {
                treasureBox.StartAnimation(0f);
            }

        }    

    }

    /// <summary>
    /// Hides the item sprite and shows the texture image; ChangeBoxContents fills that image once
    /// the icon arrives.
    /// </summary>
    public void SetFaceUp(bool faceUp)
    {
        treasureBox._itemSprite.gameObject.SetActive(false);
        treasureBox._itemImage.gameObject.SetActive(true);
    }

    public void ChangeBoxContents(Texture2D texture)
    {
        treasureBox._itemImage.mainTexture = texture;
        treasureBox._itemImage.MakePixelPerfect();
    }

    public void SkipToOpen()
    {
        defaultSprite.enabled = false;
        treasureBox.HideDetails();
        treasureBox.StartAnimation(0f);
        treasureBox.SkipAnimation();
    }


    public void Initialize(ItemDetail item, GameObject owner)
    {
        GameObject treasureBoxObject = NGUITools.AddChild(this.gameObject, Resources.Load("2D/Prefab/Common/Panel_TreasureBox") as GameObject);            
        treasureBox = treasureBoxObject.GetComponent<ItemTreasureBox>();
        treasureBox.HideDetails();
        treasureBoxObject.transform.localPosition = new Vector3(-10f, 35f, -1f);
        treasureBoxObject.transform.localScale = new Vector3(0.48f, 0.5f, 0.4f);
        treasureBox.Initialize(item);
        int treasureRarity = (int)item.treasure;
        // The sprite name is built from the enum's numeric value: a value of 1 gives
        // "btl_gui_tresure_info_01".
        defaultSprite.spriteName = "btl_gui_tresure_info_0" + treasureRarity;
        treasureBox._skipToOpening = true;
        ownerObject = owner;
        isAnimating = false;
        // Stays empty unless the panel assigns an icon name. The panel's icon loop matches boxes
        // to textures by this name.
        _textureName = string.Empty;
    }

    void OnClick()
    {
        // Sends the name rather than an index; the panel parses the index from the text after the
        // last underscore.
        ownerObject.SendMessage("ChangeBoxToReward", this.name);
    }

    public void Open()
    {
        treasureBox.StartAnimation(0f);
        isAnimating = true;
        treasureBox.SetGlowAnimation();
        defaultSprite.enabled = false;
    }

    public void Open(ItemDetail detail)
    {
        defaultSprite.enabled = false;
        treasureBox.Initialize(detail, false, true);
        treasureBox._skipToOpening = true;
        treasureBox.StartAnimation(0f);
        isAnimating = true;

    }
}
