/*
 * Caches the textures the map menu shows: named icon textures plus single area map, town
 * background and raid banner textures. Loading happens in two steps: request methods ask
 * AssetBundleManager for a bundle asset and increment _loadWaitCount, then Get methods or the
 * LoadIconTexList coroutine poll GetObject and decrement once the object has arrived. Icon names
 * come from GetIconTexName: positive ids map to character icons from a bundle, while the fixed
 * negative ids and 0 map to names read from Resources in the coroutine. UnloadResources releases
 * all bundles only when no request is pending and the counter has fallen back to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MapTextureManager.
/// </summary>
public class MapTextureManager : MonoBehaviour
{
	/// <summary>
	/// Loaded icons, matched by Texture2D.name against the wanted names in _iconNameList.
	/// </summary>
	private List<Texture2D> _iconTexList;
	private List<string> _iconNameList;
	private string _areaMapTexName;
	private string _townBGTexName;
	private string _raidBannerTexName;
	private Texture2D _areaMapTex;
	private Texture2D _townBGTex;
	private Texture2D _raidBannerTex;
	private Texture2D _questIconTex;	// クエストボード地域選択用.
	private Texture2D _dummyIcon;
	/// <summary>
	/// Outstanding bundle requests; incremented per request and decremented when the object arrives
	/// or the request is dropped.
	/// </summary>
	private int _loadWaitCount;

	public static readonly int _iconIdMain = 0;   // メイン.
	/// <summary>
	/// GetIconTexName maps -1 and any unlisted id of 0 or below to the free icon.
	/// </summary>
	public static readonly int _iconIdFree = -1;   // フリー.
	public static readonly int _iconIdChain = -2;   // チェーン.
	public static readonly int _iconIdEvent = -3;   // イベント.
	public static readonly int _iconIdSpQuest = -4;   // SPクエスト.
	public static readonly int _iconIdChallenge = -5;   // 挑戦クエスト.
	public static readonly int _iconIdSide = -6;   // 外伝.
	public static readonly string _charaIconPath = "Bundle/Card_Icon";
	public static readonly string _spIconPath = "Bundle/Town";

	private void Awake()
	{
		this._iconTexList = new List<Texture2D>();
		this._iconNameList = new List<string>();
		this._areaMapTexName = string.Empty;
		this._townBGTexName = string.Empty;
		this._areaMapTex = null;
		this._townBGTex = null;
		this._raidBannerTex = null;
		this._questIconTex = null;
		this._dummyIcon = null;
		this._loadWaitCount = 0;
	}

	private void OnDestroy()
	{
		// Stops LoadIconTexList first so it does not resume against emptied or nulled lists.
		this.StopAllCoroutines();
		this.DestroyResouces();
		this._iconTexList = null;
		this._iconNameList = null;
	}

	/// <summary>
	/// アイコン用テクスチャ作成.
	/// </summary>
	public void CreateIconTextures(List<int> idList, List<string> spIconList = null)
	{
		// Tries to release bundles before issuing new requests.
		this.UnloadResources();

		// Returns early only when both lists are null or empty, after the release attempt.
		if (idList == null || idList.Count == 0) {
			if (spIconList == null || spIconList.Count == 0) {
				return;
			}
		}

		bool _isUpdated = false;
		string _texName = string.Empty;
		List<string> _texNameList = new List<string>();

		// テクスチャのロードリクエスト.
		if (idList != null) {
			foreach (int _id in idList) {
				_texName = this.GetIconTexName(_id);

				// _texNameList removes duplicates within this call, and only names not already
				// wanted request a load; ids {5, 0, 5} request "cha_2d_icon_00005" once, and the
				// main icon is not requested because the coroutine reads it from Resources.
				if (!_texNameList.Contains(_texName)) {
					if (!this._iconNameList.Contains(_texName)) {
						_isUpdated = true;
						if (_id > 0) {
							this.LoadIconTexture(_charaIconPath, _texName);
						}
					}
					_texNameList.Add(_texName);
				}
			}
		}
		if (spIconList != null) {
			for (int i = 0; i < spIconList.Count; i++) {
				if (!_texNameList.Contains(spIconList[i])) {
					if (!this._iconNameList.Contains(spIconList[i])) {
						_isUpdated = true;
						// Special icon names are always requested from the town bundle path.
						this.LoadIconTexture(_spIconPath, spIconList[i]);
					}
					_texNameList.Add(spIconList[i]);
				}
			}
		}
		

		// 新規のものがあればそれを読み込む.
		if (_isUpdated && _texNameList.Count > 0) {
			// Stopping by name works because the coroutine is always started by name; it must stop
			// before the list it iterates is replaced.
			this.StopCoroutine( "LoadIconTexList");
			foreach (string name in this._iconNameList) {
				// A bundle icon that is dropped before it arrived would never be decremented by
				// the restarted coroutine, so its count is removed here.
				if (!_texNameList.Contains(name) && !this.IsIconTextureExists(name) && this.IsBundleIconName(name)) {
					this._loadWaitCount--;
				}
			}
			this._iconNameList.Clear();
			// The per-call list becomes the wanted list itself.
			this._iconNameList = _texNameList;

			// Walks backwards so RemoveAt does not skip entries while dropping textures no longer
			// wanted.
			for(int i=this._iconTexList.Count - 1; i>=0; i--) {
				if( !this._iconNameList.Contains(_iconTexList[i].name)) {
					this._iconTexList.RemoveAt(i);
				}
			}

			// The restarted coroutine skips icons already loaded and waits only for new ones.
			this.StartCoroutine( "LoadIconTexList");
		}
	}

	/// <summary>
	/// アイコンテクスチャ名リストに追加.
	/// </summary>
	public void AppendIconList(List<int> idlist)
	{
		string _texName = string.Empty;

		foreach (int _id in idlist) {
			_texName = this.GetIconTexName(_id);
			// Only new names are added and requested; the coroutine is started each time
			// regardless.
			if (!this._iconNameList.Contains(_texName)) {	// リストに含まれていなければ追加.
				this._iconNameList.Add(_texName);
				// 読み込みリクエスト.
				if (_id > 0) {
					this.LoadIconTexture(_charaIconPath, _texName);
				}
			}
		}
		this.StartCoroutine( "LoadIconTexList");
	}

	/// <summary>
	/// アイコン用テクスチャ取得.
	/// </summary>
	public Texture2D GetIconTexture(string name)
	{
		// Linear search by name; null until the coroutine has added that texture.
		foreach (Texture2D tex in this._iconTexList) {
			if (tex.name == name) {
				return tex;
			}
		}

		return null;
	}

	/// <summary>
	/// アイコンテクスチャ名を取得.
	/// </summary>
	public string GetIconTexName(int id)
	{
		if (id == _iconIdMain) {
			return "main_gui_icon_main_01";
		} else if (id == _iconIdChain) {
			return "main_gui_icon_chain_01";
		} else if (id == _iconIdEvent) {
			return "main_gui_icon_event_01";
		} else if (id == _iconIdSpQuest) {
			return "main_gui_icon_sp_quest";
		} else if (id == _iconIdChallenge) {
			return "main_gui_icon_challenge_01";
		} else if (id == _iconIdSide) {
			return "main_gui_icon_Gaiden_01";
		} else if (id > 0) {
			// Id 123 gives "cha_2d_icon_00123".
			return string.Format("cha_2d_icon_{0:D5}", id);
		} else {
			return "main_gui_icon_free_01";
		}
	}

	/// <summary>
	/// 指定テクスチャが存在するかチェック.
	/// </summary>
	public bool IsIconTextureExists(string name)
	{
		foreach (Texture2D tex in this._iconTexList) {
			if (tex.name == name) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// AreaMap用テクスチャをロード.
	/// </summary>
	public void LoadAreaMapTex(string texName)
	{
		// Asking again for the already loaded texture does nothing and leaves the counter
		// untouched.
		if (this._areaMapTex != null && this._areaMapTex.name == texName) {
			return;
		}

		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Map", texName);
		this._loadWaitCount++;
		// Clearing the cached texture makes GetAreaMapTex poll the bundle manager again.
		this._areaMapTex = null;
		this._areaMapTexName = texName;
	}

	/// <summary>
	/// AreaMap用テクスチャを取得.
	/// </summary>
	public Texture2D GetAreaMapTex()
	{
		if (this._areaMapTex == null) {
			// Callers poll until non-null; the counter drops only on the call that first finds the
			// object, and later calls return the cached texture.
			this._areaMapTex = AssetBundleManager.Get().GetObject(typeof(Texture2D), this._areaMapTexName) as Texture2D;
			if (this._areaMapTex != null) {
				this._loadWaitCount--;
			}
		}
		return this._areaMapTex;
	}

	/// <summary>
	/// TownBG用テクスチャをロード.
	/// </summary>
	public void LoadTownBGTex(string texName)
	{
		if (this._townBGTex != null && this._townBGTex.name == texName) {
			return;
		}

		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/Town", texName);
		this._loadWaitCount++;
		// Same request-then-poll pattern as the area map, using the town bundle path.
		this._townBGTex = null;
		this._townBGTexName = texName;
	}

	/// <summary>
	/// TownBG用テクスチャを取得.
	/// </summary>
	public Texture2D GetTownBGTex()
	{
		if (this._townBGTex == null) {
			this._townBGTex = AssetBundleManager.Get().GetObject(typeof(Texture2D), this._townBGTexName) as Texture2D;
			if (this._townBGTex != null) {
				this._loadWaitCount--;
			}
		}
		return this._townBGTex;
	}

	/// <summary>
	/// バナー用テクスチャをロード.
	/// </summary>
	public void LoadRaidBannerTex(string texName)
	{
		if (this._raidBannerTex != null && this._raidBannerTex.name == texName) {
			return;
		}

		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), "Bundle/RaidBanner", texName);
		this._loadWaitCount++;
		// Same pattern again for the raid banner bundle path.
		this._raidBannerTex = null;
		this._raidBannerTexName = texName;
	}

	/// <summary>
	/// バナー用テクスチャを取得.
	/// </summary>
	public Texture2D GetRaidBannerTex()
	{
		if (this._raidBannerTex == null) {
			this._raidBannerTex = AssetBundleManager.Get().GetObject(typeof(Texture2D), this._raidBannerTexName) as Texture2D;
			if (this._raidBannerTex != null) {
				this._loadWaitCount--;
			}
		}
		return this._raidBannerTex;
	}

	/// <summary>
	/// クエストボード用選択ボタンのテクスチャを設定.
	/// </summary>
	public void SetSelectedQuestIcon(Texture2D iconTex)
	{
		// Only stores the reference; this class never loads or releases it.
		this._questIconTex = iconTex;
	}

	/// <summary>
	/// クエストボード用選択ボタンのテクスチャを取得.
	/// </summary>
	public Texture2D GetSelectedQuestIcon()
	{
		return this._questIconTex;
	}

	/// <summary>
	/// 未使用スロットにセットするダミー画像のテクスチャを取得.
	/// </summary>
	public Texture2D GetDummyIconTex()
	{
		if (this._dummyIcon == null) {
			// Loaded from Resources on first use and cached afterwards.
			this._dummyIcon = Resources.Load("2D/Texture/Common/cha_2d_icon_Blank") as Texture2D;
		}
		return this._dummyIcon;
	}

	/// <summary>
	/// リソース削除.
	/// </summary>
	public void DestroyResouces()
	{
		// Clears the icon lists, the area map, town background and dummy textures and the stored
		// names; the counter and the bundle manager are not touched.
		if (this._iconNameList != null) {
			this._iconNameList.Clear();
		}

		if (this._iconTexList != null) {
			this._iconTexList.Clear();
		}

		this._areaMapTex = null;
		this._townBGTex = null;
		this._dummyIcon = null;

		this._areaMapTexName = string.Empty;
		this._townBGTexName = string.Empty;
	}

	/// <summary>
	/// AssetBundleから読み込むアイコンかどうか.
	/// </summary>
	private bool IsBundleIconName(string name)
	{
		// Checks ids -6 to 0, covering every fixed icon name including free (-1), so only
		// character and special bundle names return true.
		for (int id = _iconIdSide; id <= _iconIdMain; id++) {
			if (this.GetIconTexName(id) == name) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// アイコン読み込みリクエスト.
	/// </summary>
	private void LoadIconTexture(string path, string name)
	{
		AssetBundleManager.Get().LoadRequest(typeof(Texture2D), path, name);
		// Every request is counted so UnloadResources can tell whether loads are still
		// outstanding.
		this._loadWaitCount++;
	}

	/// <summary>
	/// アイコンをすべて取得.
	/// </summary>
	private IEnumerator LoadIconTexList()
	{
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		Texture2D _tex = null;

		// 実際のデータを待つ.
		foreach (string name in this._iconNameList) {
			// Icons already loaded are skipped, which lets the coroutine be restarted after list
			// changes.
			if (this.IsIconTextureExists(name)) {
				continue;
			}
			_tex = null;

			// 無課金ガチャ「フリー」.
			if (name == "main_gui_icon_free_01") {
				// Built-in icons come straight from Resources and never touch the counter.
				_tex = Resources.Load("2D/Texture/Map/main_gui_icon_free_01") as Texture2D;
				yield return null;
				// メインクエスト「メイン」.
			} else if (name == "main_gui_icon_main_01") {
				_tex = Resources.Load("2D/Texture/Map/main_gui_icon_main_01") as Texture2D;
				yield return null;
				// チェーンクエスト「チェーン」.
			} else if (name == "main_gui_icon_chain_01") {
				_tex = Resources.Load("2D/Texture/Map/main_gui_icon_chain_01") as Texture2D;
				yield return null;
				// イベント「イベント」.
			} else if (name == "main_gui_icon_event_01") {
				_tex = Resources.Load("2D/Texture/Map/main_gui_icon_event_01") as Texture2D;
				yield return null;
			} else if (name == "main_gui_icon_sp_quest") {
				// SPクエスト.
				_tex = Resources.Load("2D/Texture/Map/main_gui_icon_sp_quest") as Texture2D;
			} else if (name == "main_gui_icon_challenge_01") {
				// 挑戦クエスト.
				_tex = Resources.Load("2D/Texture/Map/main_gui_icon_challenge_01") as Texture2D;
			} else if (name == "main_gui_icon_Gaiden_01") {
				// 外伝クエスト.
				_tex = Resources.Load("2D/Texture/Map/main_gui_icon_Gaiden_01") as Texture2D;
			} else {
				// リソースが読み込まれるまで待ってから次のリソースへ進む.
				while (_tex == null) {
					// Polls once per frame until the bundle object appears, then counts that
					// request as done.
					_tex = bundleManager.GetObject(typeof(Texture2D), name) as Texture2D;
					yield return null;
				}

				this._loadWaitCount--;
			}

			// One texture is added per wanted name, followed by a frame's pause.
			this._iconTexList.Add(_tex);

			yield return null;
		}

		yield return null;
	}

	/// <summary>
	/// 使っていないリソースを消して解放する.
	/// </summary>
	private void UnloadResources()
	{
		// Any pending request in the bundle manager blocks the release entirely.
		if (AssetBundleManager.Get().GetLoadRequestNum() > 0) {
			return;
		}
		if (this._loadWaitCount <= 0) {
			// Releases only when no icon or texture request is outstanding, and resets a negative
			// counter to zero.
			AssetBundleManager.Get().ReleaseAll(false);
			this._loadWaitCount = 0;
		}
	}
}
