/*
 * Fills six arena party slots, four main and two sub, each with a character icon, level label, job
 * plate and job icon. One Init reads the player's own attack party, where each entry is an index
 * into the player's card list, and sets the attack-select flag on each card it places. The other
 * Init reads a daParty whose cards carry their ids and levels directly. Both build the slot
 * widgets first when the serialized arrays are empty, then fill or blank each slot in turn.
 */
using UnityEngine;
using System.Collections;

public class ArenaTeamList : MonoBehaviour
{
	/// <summary>
	/// Set by both Init overloads; Init(daParty, ...) hands its icon list to it only when it is not
	/// null.
	/// </summary>
	private MapTextureManager m_texManager;
	
	/// <summary>
	/// Parallel arrays indexed by slot: 0 to 3 are the main party, 4 and 5 the sub party. Every
	/// Init writes up to index 5, so each array needs at least six entries.
	/// </summary>
	[SerializeField] private UITexture[] m_charTex;
    [SerializeField] private UILabel[] m_lvl;
    [SerializeField] private UISprite[] m_plate;
    [SerializeField] private UISprite[] m_jobIcon;

	//タウンならマネージャからキャラアイコンをとってくる
	private IEnumerator GetIconTextureFromManager(UITexture UITex, string name)
	{
		Texture2D tex = null;
		
		// Asks the manager once per frame until it returns a texture, then assigns it; there is no
		// timeout, so polling lasts as long as the coroutine runs.
		while(tex == null)
		{
			tex = m_texManager.GetIconTexture(name);
			//ローディング終わるのを待つ
			yield return new WaitForEndOfFrame();
		}
		
		//テクスチャを入れる
		UITex.mainTexture = tex;
		
		yield break;
	}

	// The prefab's six slots: four main and two sub characters
	void MakeSlots()
	{
		// Each array is replaced with six new entries, one widget of each kind per slot, and slot
		// s gets its four widgets under a child named "_slot" + s.
		m_charTex = new UITexture[6]; m_lvl = new UILabel[6]; m_plate = new UISprite[6]; m_jobIcon = new UISprite[6];
		for (int s = 0; s < 6; s++)
		{
			GameObject slot = NGUITools.AddChild(gameObject);
			slot.name = "_slot" + s;
			m_charTex[s] = NGUITools.AddChild<UITexture>(slot); m_lvl[s] = NGUITools.AddChild<UILabel>(slot); m_plate[s] = NGUITools.AddChild<UISprite>(slot); m_jobIcon[s] = NGUITools.AddChild<UISprite>(slot);
			m_charTex[s].name = "m_charTex"; m_lvl[s].name = "m_lvl"; m_plate[s].name = "m_plate"; m_jobIcon[s].name = "m_jobIcon";
		}
	}

    public void Init(MapTextureManager texManager)
    {
		// Slots are built only when the label array is empty, so widgets assigned in the prefab
		// are kept and later Init calls do not add slots again.
		if (m_lvl.Length == 0) MakeSlots();
        m_texManager = texManager;
		daPartyForm form = null;
        // With no stored attack party, a newly constructed daPartyForm is read instead.
        if(DataManager.arenaInfo.attack_party != null)
        {
            form = DataManager.arenaInfo.attack_party;
        }
        else
        {
            form = new daPartyForm();
        }
        int i;

        const int MAIN_PARTY_CHARACTER_NUM = 4;
        for (i = 0; i < MAIN_PARTY_CHARACTER_NUM; i++)
        {
			// A slot is filled only when main has an entry at i and that entry is 0 or more; -1
			// marks an empty position. The entry is resolved through the player's card list, not
			// used as a card id.
			if (form.main.Length > i && form.main[i] > -1)
			{
				m_lvl[i].enabled = true;
				m_jobIcon[i].enabled = true;
				CardInfo selectCard = DataManager.user.player.GetCardInfoByIndex(form.main[i]);
				charaParameter charaParam = DataManager.chara.get(selectCard.ID);
				
				// The same job type indexes both sprite tables, so the plate and the icon always
				// show the same job.
				m_plate[i].spriteName = Constants.JOB_PLATE_TABLE[(int)charaParam.jobtype];
				m_jobIcon[i].spriteName = Constants.JOB_ICON_TABLE[(int)charaParam.jobtype];
				
				m_lvl[i].text = selectCard.lv.ToString();
				// D5 pads the id to at least five digits: id 42 gives cha_2d_icon_00042, and id
				// 123456 stays cha_2d_icon_123456.
				string TextureName = string.Format("cha_2d_icon_{0:D5}", selectCard.ID);
				// The bundle load is requested before Utility.DownloadTexture is started for this
				// slot's UITexture.
				AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", TextureName);	
				StartCoroutine(
					Utility.DownloadTexture(TextureName, m_charTex[i])
				);
				// Sets the AtkSelect flag in the arena party manager for every card this loop
				// displays.
				DataManager.arenaInfo.GetPartyManager().ChangeArenaTypeSelectFlag(selectCard, PartyManager.ArenaType.AtkSelect, true);
			}
			else
			{
				// For an empty slot, the level and job icon are hidden and the empty icon is
				// shown, while the plate keeps whatever sprite it already had.
				m_lvl[i].enabled = false;
				m_jobIcon[i].enabled = false;
				m_charTex[i].mainTexture = Resources.Load("2D/Texture/Card/cha_2d_icon_empty") as Texture2D;
			}
		}

        const int MAIN_PARTY_CHARACTER_LIMIT = MAIN_PARTY_CHARACTER_NUM + 2;
        for(i = MAIN_PARTY_CHARACTER_NUM; i < MAIN_PARTY_CHARACTER_LIMIT; i++)
        {
            int subPartyIndex = i - MAIN_PARTY_CHARACTER_NUM;
            // i < sub.Length + 4 is the same as subPartyIndex < sub.Length, and it is checked
            // before the index is read. With one sub entry, slot 4 reads sub[0], and slot 5 fails
            // the check and is blanked.
            if (form.sub != null && i < form.sub.Length + MAIN_PARTY_CHARACTER_NUM && form.sub[subPartyIndex] > -1)
            {
                m_lvl[i].enabled = true;
                m_jobIcon[i].enabled = true;
				
				if(form.sub != null)
				{
                	CardInfo selectCard = DataManager.user.player.GetCardInfoByIndex(form.sub[subPartyIndex]);
					
	                charaParameter charaParam = DataManager.chara.get(selectCard.ID);
	
	                m_plate[i].spriteName = Constants.JOB_PLATE_TABLE[(int)charaParam.jobtype];
	                m_jobIcon[i].spriteName = Constants.JOB_ICON_TABLE[(int)charaParam.jobtype];
					
	                m_lvl[i].text = selectCard.lv.ToString();
	                string TextureName = string.Format("cha_2d_icon_{0:D5}", selectCard.ID);
	                AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", TextureName);
	                StartCoroutine(
	                    Utility.DownloadTexture(TextureName, m_charTex[i])
	                );
	                DataManager.arenaInfo.GetPartyManager().ChangeArenaTypeSelectFlag(selectCard, PartyManager.ArenaType.AtkSelect, true);
				}
			}
            else
            {
                m_lvl[i].enabled = false;
                m_jobIcon[i].enabled = false;
                m_charTex[i].mainTexture = Resources.Load("2D/Texture/Card/cha_2d_icon_empty") as Texture2D;
            }
        }
    }

    public void Init(daParty party, MapTextureManager texManager)
    {
		// Slots are built under the same rule as in the other Init.
		if (m_lvl.Length == 0) MakeSlots();
        int i;
		//配列がnull、引数がnullはありえないはずだが何かの間違いで来た場合の処理
		if( party == null ||
			party.main == null ||
			party.sub  == null )
		{
			// Returns after any slot building, so every slot keeps its previous content.
			return;
		}

		//キャッシュをまわす
		System.Collections.Generic.List<int> Texturelist = new System.Collections.Generic.List<int>();
        const int MAIN_PARTY_CHARACTER_NUM = 4;
        const int MAIN_PARTY_CHARACTER_LIMIT = MAIN_PARTY_CHARACTER_NUM + 2;
		m_texManager = texManager;

        for (i = 0; i < MAIN_PARTY_CHARACTER_NUM; i++)
        {
			// A short or null-padded main array blanks the remaining main slots; unlike the sub
			// loop, card_idx is not checked here.
			daArenaCard card = party.main.Length > i ? party.main[i] : null;
            if (card != null && party.main.Length > i)
            {
                m_lvl[i].enabled = true;
                m_jobIcon[i].enabled = true;
                // The card id and level come straight from daArenaCard, and no selection flag is
                // set.
                charaParameter charaParam = DataManager.chara.get(card.card_id);

                m_plate[i].spriteName = Constants.JOB_PLATE_TABLE[(int)charaParam.jobtype];
                m_jobIcon[i].spriteName = Constants.JOB_ICON_TABLE[(int)charaParam.jobtype];

                m_lvl[i].text = party.main[i].lv.ToString();
                string TextureName = string.Format("cha_2d_icon_{0:D5}", card.card_id);
                AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", TextureName);
                StartCoroutine(
                    Utility.DownloadTexture(TextureName, m_charTex[i])
                );
            }
            else
            {
                m_lvl[i].enabled = false;
                m_jobIcon[i].enabled = false;
                m_charTex[i].mainTexture = Resources.Load("2D/Texture/Card/cha_2d_icon_empty") as Texture2D;
            }
        }
        //救護パーティ
        for (i = MAIN_PARTY_CHARACTER_NUM; i < MAIN_PARTY_CHARACTER_LIMIT; i++)
        {

            int subPartyIndex = i - MAIN_PARTY_CHARACTER_NUM;
            // Stops at the end of sub instead of blanking: with a one-entry sub array, slot 5
            // keeps what it showed before.
            if (subPartyIndex >= party.sub.Length)
            {
                break;
            }
			daArenaCard card = party.sub[subPartyIndex];
            // A sub card counts only when it is not null and its card_idx is 0 or more; otherwise
            // the slot is blanked.
            if (card != null &&
                i < party.sub.Length + MAIN_PARTY_CHARACTER_NUM &&
                card.card_idx > -1)
            {
                m_lvl[i].enabled = true;
                m_jobIcon[i].enabled = true;
                charaParameter charaParam = DataManager.chara.get(card.card_id);

                m_plate[i].spriteName = Constants.JOB_PLATE_TABLE[(int)charaParam.jobtype];
                m_jobIcon[i].spriteName = Constants.JOB_ICON_TABLE[(int)charaParam.jobtype];

                m_lvl[i].text = card.lv.ToString();
                string TextureName = string.Format("cha_2d_icon_{0:D5}", card.card_id);
                AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", TextureName);
                StartCoroutine(
                    Utility.DownloadTexture(TextureName, m_charTex[i])
                );
            }
            else
            {
                m_lvl[i].enabled = false;
                m_jobIcon[i].enabled = false;
                m_charTex[i].mainTexture = Resources.Load("2D/Texture/Card/cha_2d_icon_empty") as Texture2D;
            }
        }
		//キャッシュを撒く
		if(m_texManager != null)
		{
			m_texManager.AppendIconList(Texturelist);
		}
    }
}
