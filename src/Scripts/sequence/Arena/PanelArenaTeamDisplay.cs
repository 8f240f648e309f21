/*
 * Shows a party of up to six characters, four main and two sub, each with an icon, level, job
 * plate and job icon, and closes on Android back. Init fills each slot or shows the empty icon.
 * Icons come from a MapTextureManager, polled every frame, or from an asset bundle download when
 * no manager is passed. Card ids of manager-loaded icons are collected and handed to the manager
 * in a single AppendIconList call at the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelArenaTeamDisplay : MonoBehaviour {

    [SerializeField]
    UILabel m_title;

    [SerializeField]
    UITexture[] m_charTex;

    [SerializeField]
    UILabel[] m_lvl;

    [SerializeField]
    UISprite[] m_plate;

    [SerializeField]
    UISprite[] m_jobIcon;

    MapTextureManager m_texManager;

	// Update is called once per frame
	void Update () {
        if (SequenceManager.IsAndroidBack())
        {
            Close();
        }
	}

    /// <summary>
    /// Polls the manager once per frame until it returns a texture, then assigns it. If no texture
    /// arrives, the coroutine keeps waiting until this object is destroyed.
    /// </summary>
    IEnumerator GetIconTextureFromManager(UITexture UITex ,string name)
    {
        Texture2D tex = null;
        while (tex == null)
        {
            tex = m_texManager.GetIconTexture(name);
            yield return new WaitForEndOfFrame();
        }
        UITex.mainTexture = tex;
    }

    // The prefab's six slots: four main and two sub characters
    void MakeSlots()
    {
    	// Builds six slot objects, each with fresh child widgets named after the fields, for the
    	// case where no arrays were serialized.
    	m_charTex = new UITexture[6]; m_lvl = new UILabel[6]; m_plate = new UISprite[6]; m_jobIcon = new UISprite[6];
    	for (int s = 0; s < 6; s++)
    	{
    		GameObject slot = NGUITools.AddChild(gameObject);
    		slot.name = "_slot" + s;
    		m_charTex[s] = NGUITools.AddChild<UITexture>(slot);
    		m_lvl[s] = NGUITools.AddChild<UILabel>(slot);
    		m_plate[s] = NGUITools.AddChild<UISprite>(slot);
    		m_jobIcon[s] = NGUITools.AddChild<UISprite>(slot);
    		m_charTex[s].name = "m_charTex"; m_lvl[s].name = "m_lvl"; m_plate[s].name = "m_plate"; m_jobIcon[s].name = "m_jobIcon";
    	}
    }

    public void Init(daParty party, MapTextureManager texManager, bool defense = true) {
        // Arrays assigned on the prefab are kept; MakeSlots runs only when they are empty.
        if (m_lvl.Length == 0) MakeSlots();

        if (party == null || party.main == null || party.sub == null)
        {
            return;
        }
        if (m_title != null)
        {
            m_title.text = defense ? Text.Get("Arena_Label21") : Text.Get("Arena_Label20");
        }

        List<int> ids = new List<int>();

        m_texManager = texManager;


        for (int i = 0; i < 4; i++)
        {
            // A slot shows a character only when the array reaches index i and holds a member.
            // Otherwise the level and job icon are hidden and the empty icon is loaded.
            if (party.main.Length > i && party.main[i] != null)
            {
                m_lvl[i].enabled = true;
                m_jobIcon[i].enabled = true;

                charaParameter cParam = DataManager.chara.get(party.main[i].card_id);

                m_plate[i].spriteName = Constants.JOB_PLATE_TABLE[cParam.jobtype];
                m_jobIcon[i].spriteName = Constants.JOB_ICON_TABLE[cParam.jobtype];

                m_lvl[i].text = party.main[i].lv.ToString();
                // Icon names zero-pad the card id to five digits, e.g. id 42 gives
                // "cha_2d_icon_00042".
                string name = string.Format("cha_2d_icon_{0:D5}", party.main[i].card_id);
                
                if (m_texManager != null)
                {
                    ids.Add(party.main[i].card_id);
                    StartCoroutine(GetIconTextureFromManager(m_charTex[i], name));
                }
                else
                {
                    AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", name);
                    StartCoroutine(Utility.DownloadTexture(name, m_charTex[i]));
                }
                
            }
            else
            {
                m_lvl[i].enabled = false;
                m_jobIcon[i].enabled = false;
                m_charTex[i].mainTexture = Resources.Load("2D/Texture/Card/cha_2d_icon_empty") as Texture2D;
            }
        }

        int mainLength = 4;

        // Widget indices 4 and 5 show sub members 0 and 1.
        for (int i = 4; i < mainLength + 2; i++)
        {
            int subPartyIndex = i - 4;
            // The last test repeats the length check in widget indices. With a sub length of 1,
            // i=5 fails and slot 5 is shown empty.
            if (party.sub.Length > subPartyIndex && party.sub[subPartyIndex] != null && i < party.sub.Length + 4)
            {
                m_lvl[i].enabled = true;
                m_jobIcon[i].enabled = true;

                charaParameter cParam = DataManager.chara.get(party.sub[subPartyIndex].card_id);

                m_plate[i].spriteName = Constants.JOB_PLATE_TABLE[cParam.jobtype];
                m_jobIcon[i].spriteName = Constants.JOB_ICON_TABLE[cParam.jobtype];

                m_lvl[i].text = party.sub[subPartyIndex].lv.ToString();
                string name = string.Format("cha_2d_icon_{0:D5}", party.sub[subPartyIndex].card_id);
                
                if (m_texManager != null)
                {
                    ids.Add(party.sub[subPartyIndex].card_id);
                    StartCoroutine(GetIconTextureFromManager(m_charTex[i], name));
                }
                else
                {
                    AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", name);
                    StartCoroutine(Utility.DownloadTexture(name, m_charTex[i]));
                }

            }
            else
            {
                m_lvl[i].enabled = false;
                m_jobIcon[i].enabled = false;
                m_charTex[i].mainTexture = Resources.Load("2D/Texture/Card/cha_2d_icon_empty") as Texture2D;
            }
        }
        if (m_texManager != null)
        {
            // Registers the collected card ids with the manager in one call.
            m_texManager.AppendIconList(ids);
        }
    }

    void Close()
    {
        Object.Destroy(this.gameObject);
    }
}
