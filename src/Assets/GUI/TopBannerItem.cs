/*
 * Shows a banner that starts with a dummy texture at loading size and swaps in the real image,
 * from either an asset bundle or a downloaded file. Each load coroutine sets the texture, adds a
 * collider and asks the parent to ResetBannerPosition. Only then does it mark the banner enabled,
 * so taps before that are ignored by SelectEvent.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

/// <summary>
/// トップメニューで表示するバナー画像.
/// </summary>
public class TopBannerItem : MonoBehaviour
{
	public		UITexture	_bannerTex;				// バナー表示テクスチャ
	private		GameObject	_parentObj;				// 親オブジェクト
	private		BannerInfo	_info;
	private		string		_texName;
	private		int			_questID;
	private		bool		_bannerEnable;			// バナーが有効かどうか
	private		readonly	Vector3		_dummyBannerSize = new Vector3(360, 128, 1);	// NowLoadingの大きさ

	/// <summary>
	/// 破棄時にバナーロード中断
	/// </summary>
	void OnDestroy()
	{
		// 過去に読み込みを中断した場合にフラグが残りっぱなしになるためここでメニューを表示する
		SequenceManager.ShowOSProgressIcon(false);

		// Coroutines are stopped by name, which works only because Initialize starts them with the
		// string overload.
		StopCoroutine("LoadBanner");
		StopCoroutine("LoadBannerWithFile");
	}

	/// <summary>
	/// バナーにイメージデータをセットする
	/// </summary>
	/// <param name="dummyTex">Dummy tex.</param>
	/// <param name="info">Info.</param>
	public void Initialize(GameObject parentObj, Texture2D dummyTex, BannerInfo info)
	{
		_parentObj		= parentObj;
		_texName		= info.name;
		_info			= info;
		_bannerEnable	= false;
		_questID		= info.quest_id;
		// ダミーテクスチャ登録
		_bannerTex.enabled		= false;
		_bannerTex.mainTexture	= dummyTex;
		_bannerTex.enabled		= true;
		_bannerTex.transform.localScale = _dummyBannerSize;

		//旧情報取得
		if (info.name != null && (info.name.Contains(".jpg") || info.name.Contains(".png"))) {
			StartCoroutine("LoadBannerWithFile", _texName);
		} else {
			// Unity cannot start a coroutine on an inactive object, so the bundle request is made
			// only while active. Otherwise the dummy texture stays.
			if( gameObject.activeInHierarchy ){
				string		pobBundleFolder		= "Bundle/Banner";
				AssetBundleManager.Get().LoadRequest(typeof(Texture2D), pobBundleFolder, _texName, AssetBundleManager.ePriority.High, false, true);
				StartCoroutine("LoadBanner");
			}
		}
	}
	
	/// <summary>
	/// クエストIDを再設定する
	/// </summary>
	/// <param name="id"></param>
	public void SetQuestId(int id)
	{
		_questID	= id;
	}

	/// <summary>
	/// バナーが選択された
	/// </summary>
	private void SelectEvent()
	{
		if( _bannerEnable ){
			_parentObj.SendMessage("SelectBanner", _info);
		}
	}

	/// <summary>
	/// バナー画像をロードし、セットする
	/// </summary>
	/// <returns>The banner.</returns>
	private IEnumerator	LoadBanner()
	{
		Texture2D tex		= null;
		// Polls the bundle manager once per frame until the requested texture is returned.
		while(tex == null){
			tex				= AssetBundleManager.Get().GetObject(typeof(Texture2D), _texName, null) as Texture2D;
			yield return null;
		}

		_bannerTex.enabled		= false;
		_bannerTex.mainTexture	= tex;
		_bannerTex.enabled		= true;
		_bannerTex.MakePixelPerfect();
		_bannerTex.color		= Color.white;
		gameObject.collider.enabled = true;
		NGUITools.AddWidgetCollider(gameObject);
		yield return null;
		
		BoxCollider col		= gameObject.collider as BoxCollider;
		Vector3 center		= col.center;
		// One frame after the widget collider is added, its centre is read and moved to z -1.
		center.z			= -1;
		col.center			= center;
		yield return null;
		
		_parentObj.SendMessage("ResetBannerPosition");
		_bannerEnable		= true;
		yield return null;
	}

	private IEnumerator LoadBannerWithFile(string filePath)
	{
		DeliverFileInfo info	= new DeliverFileInfo("Resource/Banner", filePath);

		bool isLoaded		= false;
		WebClient wc		= null;

		DataManager.accessor.downloadFile((result)=>{
			// Comparing this with null catches a component destroyed during the download, so the
			// callback changes nothing after that.
			if (this == null) {
				return;
			}
			SequenceManager.ShowOSProgressIcon(false);
			isLoaded		= true;
			wc				= result;
		}, info);
		
		while(!isLoaded){
			yield return null;
		}
		
		// On failure the coroutine ends with the dummy texture kept and _bannerEnable still false,
		// so taps stay ignored.
		if (wc == null || wc.getLastError() != WebClient.ERROR.SUCCESS) {
			yield break;
		}

		Texture2D tex = new Texture2D(1,1,TextureFormat.ASTC_RGBA_6x6,false);

		tex.LoadImage(wc.bytes);
		_bannerTex.mainTexture = tex;
		_bannerTex.enabled	= false;
		_bannerTex.color	= Color.white;
		yield return null;
		
		_bannerTex.enabled	= true;
		_bannerTex.MakePixelPerfect();
		yield return null;
		
		gameObject.collider.enabled = true;
		NGUITools.AddWidgetCollider(gameObject);
		_parentObj.SendMessage("ResetBannerPosition");
		_bannerEnable		= true;
		yield return null;
	}
}
