/*
 * Fills one resource-card slot of the compose menu from a party member entry. SetResourceInfo
 * writes the level, HP and attack labels, or dashes for non-character cards, and requests the
 * card's icon, showing a placeholder texture meanwhile. SetCharaIcon later swaps in the real icon,
 * polling the texture manager once per frame in a coroutine until it delivers. Initialize must run
 * before a member is set, because SetResourceInfo, Select and Remove use the texture manager and
 * SeqCompose target it stores. The getters read the stored member and assume it is not null.
 */
using UnityEngine;
using System.Collections;

public class ItemComposeResource : MonoBehaviour
{
    public UITexture _charaTex;
    public UILabel _txtLv;
    public UILabel _txtHP;
    public UILabel _txtAtk;

    private CardResourceManager _texManager;
    private SeqCompose _seqCompose;
    private PartyManager.MemberData _memberData;
    private string _iconName;


    private void Awake()
    {
        _iconName = string.Empty;
        _seqCompose = null;
        _memberData = null;
    }


    private void OnDisable()
    {
        // Stopping by name only reaches coroutines that were started by name, which is why
        // SetCharaIcon starts SetCharaIconTex with a string; a disabled slot stops polling.
        StopCoroutine("SetCharaIconTex");
    }


    public void Initialize(CardResourceManager texManager, SeqCompose target, PartyManager.MemberData memData)
    {
        _texManager = texManager;
        _seqCompose = target;
        SetResourceInfo(memData);
    }


    //OnEnable時にアニメーションされてしまうため
    public void SetCharaIcon()
    {
        // The icon is already on the widget when the current texture's name equals the requested
        // icon name, so no reload is started.
        if ((_charaTex.mainTexture != null) && (_iconName == _charaTex.mainTexture.name))
        {
            _charaTex.enabled = true;
        }
        else
        {
            StartCoroutine("SetCharaIconTex");
        }
    }


    public void SetResourceInfo(PartyManager.MemberData memData)
    {
        _memberData = memData;

        // A null member hides the slot and forgets the icon name, so the next non-null member
        // always triggers a fresh icon load.
        if (memData == null)
        {
            gameObject.SetActive(false);
            _iconName = string.Empty;
            _charaTex.mainTexture = null;
        }
        else
        {
            CardInfo info = memData._cardInfo;
            gameObject.SetActive(true);
            if (info.type == CardType.Character)
            {
                _txtLv.text = Text.Get("Common_Lvl") + ' ' + info.lv;
                _txtHP.text = info.HP.ToString();
                _txtAtk.text = info.ATK.ToString();
            }
            else
            {
                _txtLv.text = Text.Get("Common_Lvl") + " -";
                _txtHP.text = "-";
                _txtAtk.text = "-";
            }
            // The card ID is zero-padded to five digits, e.g. ID 42 gives cha_2d_icon_00042.
            string iconName = string.Format("cha_2d_icon_{0:D5}", info.ID);
            // Only a changed icon is requested; the dummy texture stays until SetCharaIcon finds
            // the loaded one.
            if (iconName != _iconName)
            {
                _texManager.LoadIconTexture(iconName);
                _iconName = iconName;
                _charaTex.enabled = false;
                _charaTex.mainTexture = _texManager.GetDummyIconTex();
                _charaTex.enabled = true;
            }
        }
    }


    public CardInfo GetCardInfo()
    {
        return _memberData._cardInfo;
    }


    public string GetCharaIconName()
    {
        return _iconName;
    }


    public int GetRarity()
    {
        return _memberData.GetRarity();
    }


    /// <summary>
    /// Both the Party and Sub member types count as party members.
    /// </summary>
    public bool IsPartyMember()
    {
        if ((_memberData._type == PartyManager.CharacterType.Party) ||
            (_memberData._type == PartyManager.CharacterType.Sub))
        {
            return true;
        }

        return false;
    }


    public CardType GetCardType()
    {
        return _memberData._cardInfo.type;
    }


    public int GetCardID()
    {
        return _memberData._cardInfo.ID;
    }


    public void DisableItem()
    {
        gameObject.SetActive(false);
    }


    private void Select()
    {
        if (_memberData == null)
        {
            return;
        }

        _seqCompose.SelectResourceCard(_memberData._cardInfo.idx);
    }


    private void Remove()
    {
        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");

        long idx = _memberData._cardInfo.idx;

        _seqCompose.RemoveResourceCard(idx);
    }


    private IEnumerator SetCharaIconTex()
    {
        Texture2D tex = null;

        // Polls once per frame with no timeout, using whatever _iconName holds at that moment.
        while (tex == null)
        {
            tex = _texManager.GetTexture(_iconName);
            yield return null;
        }

        _charaTex.enabled = false;
        _charaTex.mainTexture = tex;
        _charaTex.enabled = true;

        yield return null;
    } 


}
