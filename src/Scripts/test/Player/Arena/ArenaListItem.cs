/*
 * Base for arena list rows. It shows a player's rank and name, plus the first main card of their
 * party as an icon, level, job plate and job icon. The icon comes from the texture manager when
 * one is passed, otherwise from the card icon asset bundle. Either way a coroutine polls once per
 * frame until the texture exists.
 */
using UnityEngine;
using System.Collections;

public class ArenaListItem : MonoBehaviour
{
	[SerializeField]
	protected UILabel _Name;
	[SerializeField]
	protected UILabel _Rank;
	[SerializeField]
	protected UILabel _Points;
	[SerializeField]
	protected UITexture _IconTexture;
	[SerializeField]
	protected UILabel _charRank;
	[SerializeField]
	protected UISprite _plate;
	[SerializeField]
	protected UISprite _jobIcon;
	/// <summary>
	/// A null value makes Init take the asset bundle path.
	/// </summary>
	protected MapTextureManager m_texManager;

	//IconTextureからテクスチャを取得するメソッド
	protected IEnumerator GetIconTextureFromManager(UITexture UITex, string name)
	{
		Texture2D tex = null;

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
	
	protected IEnumerator DownloadTexture(string textureName)
	{
		Texture2D tex = null;
		// Polls the asset bundle manager each frame after Init has requested the load; with no
		// timeout, it runs until the object appears or the coroutine stops.
		while (null == tex)
		{
			tex = AssetBundleManager.Get().GetObject(typeof(Texture2D), textureName) as Texture2D;
			yield return new WaitForEndOfFrame();
		}
		
		_IconTexture.mainTexture = tex;
		yield break;
	}
	
	public virtual void Init(daPlayerInfo player, MapTextureManager texManager)
	{
		if(_Rank != null)
		{
			_Rank.text = player.rank.ToString();
		}
		
		if(_Name != null)
		{
			_Name.text = player.name.ToString();
		}
		
		m_texManager = texManager;
		
		// Only main[0] is shown, so the party must have at least one main card.
		daArenaCard arenaCardData = player.party.main[0];
		
		if(_charRank != null)
		{
			_charRank.text = arenaCardData.lv.ToString();
		}
		
		charaParameter charaParam = DataManager.chara.get(arenaCardData.card_id);
		
		_plate.spriteName = Constants.JOB_PLATE_TABLE[(int)charaParam.jobtype];
		_jobIcon.spriteName = Constants.JOB_ICON_TABLE[(int)charaParam.jobtype];
		
		
		string TextureName = string.Format("cha_2d_icon_{0:D5}", arenaCardData.card_id);
		
		if(m_texManager != null)
		{
			//一個前の画面でアイコンは全部ダウンロードしてある
			StartCoroutine(GetIconTextureFromManager(_IconTexture, TextureName));
		}
		else
		{
			//アセットバンドルでダウンロードしてくる.
			AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", TextureName);	
			StartCoroutine(DownloadTexture(TextureName));
		}
		
	}
}
