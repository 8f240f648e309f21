using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Keeps one AtlasReplacer across scene loads. A later copy re-runs Init on the surviving instance
/// and then destroys itself, so each new instance re-triggers the atlas switch.
/// </summary>
public class AtlasReplacer : MonoBehaviour {
	const string PATHNAME = "Bundle/Atlas";
	const bool PRE_DOWNLOAD_HD = true;
	GameObject _parent;
	string _sequence;

	// The names of the atlas we need to update for this game object
	[SerializeField]
	string[] ReferenceAtlasName;

	public System.Collections.Generic.Dictionary<string, ReplacementAtlasNames> referenceAtlas;

	public class ReplacementAtlasNames {
		string _DLCAtlasName;
		string _SDAtlasName;
		string _SDAtlasPath;

		public ReplacementAtlasNames(string dlcAtlasName, string sdAtlasName, string sdAtlasPath) {
			_DLCAtlasName = dlcAtlasName;
			_SDAtlasName = sdAtlasName;
			_SDAtlasPath = sdAtlasPath;
		}

		public string DLCAtlasName {
			get { return _DLCAtlasName; }
		}

		public string SDAtlasName {
			get { return _SDAtlasName; }
		}

		public string SDAtlasPath {
			get { return _SDAtlasPath; }
		}
	}

	[SerializeField]
	string[] DLCAtlasName;		// This refers to the actual String name in the AssetBundle

	[SerializeField]
	string[] SDAtlasName;		// This refers to the *scripted* prefab i.e Asset_Atlas_Title_Back_ATLASZERO_STANDARD_
	
	[SerializeField]
	string[] SDAtlasPath;		// This refers to the path to the atlas i.e Resources/32BitUI/

	private List<GameObject> cachedAtlas = new List<GameObject>();

	[SerializeField]
	string[] atlasNamesForCaching;

	private void Awake() {
		AtlasReplacer[] replacers = GameObject.FindObjectsOfType<AtlasReplacer>();
		if(replacers.Length > 1) {
			// We need to do something gross, because we need to call Start() on the already-created instance.
			transform.parent = null;
			foreach(AtlasReplacer atlasRss in replacers) {
				if(atlasRss != this) {
					// We need to manually call Start().
					atlasRss.Init();
					// Only the first other instance found is re-initialised.
					break;
				}
			}
			DestroyObject(gameObject);
		} else {
			DontDestroyOnLoad(gameObject);

			// The four serialized arrays are parallel by index. DLCAtlasName, SDAtlasName and
			// SDAtlasPath must be at least as long as ReferenceAtlasName. A duplicate reference
			// name makes Dictionary.Add throw. The map is built once, by the surviving instance.
			if(referenceAtlas == null) {
				// PrefabName, (AtlasName)
				referenceAtlas = new Dictionary<string, ReplacementAtlasNames>(ReferenceAtlasName.Length);
				ReplacementAtlasNames names;
				for(int i=0; i < ReferenceAtlasName.Length; i++) {
					names = new ReplacementAtlasNames(DLCAtlasName[i], SDAtlasName[i], SDAtlasPath[i]);
					referenceAtlas.Add(ReferenceAtlasName[i], names);
				}
			}
		}
	}

	public void Start() {
		Init();
	}

	/// <summary>
	/// The reset runs first so every mapped atlas points at its SD version and the bundles are
	/// released before the local or DLC path is chosen again.
	/// </summary>
	public void Init () {
		resetAtlasToLocalAndReleaseBundle();

		if (isLocalAtlas()) {
			CacheAtlas();

			// The local path switches level directly. The download path changes sequence with a
			// fade once loading is done.
			Application.LoadLevel(SequenceManager.GetAfterAltasSeqName());
		} else {
			StartCoroutine( DownloadResource( PATHNAME, DLCAtlasName ) );
		}
	}

	/// <summary>
	/// Every DLC atlas is queued before waiting, so the downloads are requested together.
	/// </summary>
	IEnumerator DownloadResource( string path, string[] atlasnames )
	{
		for (int i = 0; i < atlasnames.Length; i++)
		{
			AssetBundleManager.Get().DownloadRequest( typeof(GameObject), path, atlasnames[i], AssetBundleManager.ePriority.Normal, true );
		}
		yield return StartCoroutine( MonitorLoadRequest() );
	}

	IEnumerator MonitorLoadRequest()
	{
		// Polls once per frame until the manager reports no pending load requests. There is no
		// timeout.
		while (AssetBundleManager.Get().GetLoadRequestNum() > 0)
			yield return null;

		CacheAtlas();

		// Wait for the atlas to finish before attempting to move to a new sequence
		while (!SequenceManager.IsFinishTransition(TransitionType.Fade)) {
			yield return null;
		}

		SequenceManager.ChangeSequence(SequenceManager.GetAfterAltasSeqName(), TransitionType.FadeWait);

		yield return null;
	}

	// Base level function to cache atlas and prevent NGUI from re-searching the resource folder if we load levels.
	void CacheAtlas() {
		ReplacementAtlasNames names;
		bool sdAtlas;

		foreach(string atlasname in atlasNamesForCaching) {

			if(getReplacementAtlasName(atlasname, out names, out sdAtlas)) {
				GameObject sdObject = Resources.Load(names.SDAtlasPath + atlasname, typeof(GameObject)) as GameObject;
				UIAtlas atlas = sdObject.GetComponent<UIAtlas>();

				if(atlas != null) {
					if(!sdAtlas) {
						// cache DLC version in next sequence since we're going to use that instead
						if(atlas.replacement != null && atlas.replacement.name == names.DLCAtlasName) {
							cachedAtlas.Add(atlas.gameObject);
							continue;
						}

						// When the bundle is not ready, the SD atlas stands in until LoadResource
						// swaps in the DLC atlas.
						if(!LoadResourceImmediate(PATHNAME, names.DLCAtlasName)) {
							// The atlas could not be loaded immediately, so it is loaded from the bundle in the background
							if(atlas.replacement == null) {
								// We haven't loaded the atlas yet in this session of the game so we need to tell it to look in the appropriate SD folder
								GameObject refAtlasObject = Resources.Load(names.SDAtlasPath + names.SDAtlasName) as GameObject;
								atlas.replacement = refAtlasObject.GetComponent<UIAtlas>();
							}
							StartCoroutine(LoadResource(PATHNAME, names.DLCAtlasName, atlas));
						} else {
							// The atlas was loaded immediately, so we grab it from the bundle using the prefab name.
							GameObject objDLCAtlas = AssetBundleManager.Get().GetObject(typeof(GameObject), names.DLCAtlasName, null) as GameObject;
							if(objDLCAtlas == null) {
								Debug.LogError("This shouldn't be null since the check for its availability was done");
								// Returning here skips every remaining name in
								// atlasNamesForCaching.
								return;
							}

							UIAtlas dlcAtlas = objDLCAtlas.GetComponent<UIAtlas>();

							if(atlas.spriteMaterial != null) {
								// if the atlas has been cached previously we need to find the shader to properly assign it
								dlcAtlas.spriteMaterial.shader = Shader.Find(atlas.spriteMaterial.shader.name);
							}

							atlas.replacement = dlcAtlas;
						}
					} else {
						// cache SD version in next sequence since we're going to use that instead
						if(atlas.replacement != null && atlas.replacement.name == names.SDAtlasName) {
							cachedAtlas.Add(atlas.gameObject);
							continue;
						}

						GameObject refAtlasObject = Resources.Load(names.SDAtlasPath + names.SDAtlasName, typeof(GameObject)) as GameObject;
						atlas.replacement = refAtlasObject.GetComponent<UIAtlas>();
						cachedAtlas.Add(atlas.gameObject);
					}

					cachedAtlas.Add(atlas.gameObject);
				}
			}
		}
	}

	public bool LoadResourceImmediate( string path, string atlasname ) {
		return AssetBundleManager.Get().LoadRequestImmediate(typeof(GameObject), path, atlasname, AssetBundleManager.ePriority.Normal, true, false );
	}

	public IEnumerator LoadResource( string path, string atlasname, UIAtlas refAtlas ) {
		AssetBundleManager.Get().LoadRequest( typeof( GameObject ), path, atlasname, AssetBundleManager.ePriority.Normal, true, false );
		yield return StartCoroutine( SetResources( atlasname, refAtlas));
	}

	/// <summary>
	/// Polls every frame until the bundle object exists. It waits indefinitely if it never appears.
	/// </summary>
	IEnumerator SetResources( string atlasname, UIAtlas refAtlas ) {
		GameObject obj = null;

		while ( obj == null ) {
			obj = AssetBundleManager.Get().GetObject(typeof( GameObject ), atlasname, null) as GameObject;
			yield return null;
		}

		UIAtlas replacementAtlas = obj.GetComponent<UIAtlas>();

		if(refAtlas.spriteMaterial != null) {
			// if the atlas has been cached previously we need to find the shader to properly assign it
			replacementAtlas.spriteMaterial.shader = Shader.Find(refAtlas.spriteMaterial.shader.name);
		}

		refAtlas.replacement = replacementAtlas;


		yield return null;
	}

	/// <summary>
	/// Returns false, with null data and sdAtlas true, for names outside referenceAtlas. For mapped
	/// names, sdAtlas reflects isLocalAtlas().
	/// </summary>
	public bool getReplacementAtlasName(string referenceAtlasName, out ReplacementAtlasNames replacementData, out bool sdAtlas) {
		if(referenceAtlas.ContainsKey(referenceAtlasName)) {
			replacementData = referenceAtlas[referenceAtlasName];

			if(isLocalAtlas()) {
				sdAtlas = true;
			} else {
				sdAtlas = false;
			}

			return true;
		} else {
			// we don't want this atlas to be replaced, so we just load the sd atlas.
		} 

		replacementData = null;
		sdAtlas = true;
		return false;
	}

	/// <summary>
	/// SD is used only for English with the "HD" pref unset (-1) or 0. Any other language always
	/// takes the DLC path.
	/// </summary>
	private bool isLocalAtlas() {
		int hdSetting = PlayerPrefs.GetInt("HD", -1);
		return Text.Language == ETextLanguage.ENGLISH && hdSetting < 1;
	}

	/// <summary>
	/// Replacements are pointed back at SD resources before the bundles are released, so no
	/// reference atlas is left holding a DLC atlas from a released bundle.
	/// </summary>
	private void resetAtlasToLocalAndReleaseBundle() {
		ReplacementAtlasNames names;
		bool sdAtlas;

		foreach(string atlasname in ReferenceAtlasName) {
			if(getReplacementAtlasName(atlasname, out names, out sdAtlas)) {
				GameObject sdObject = Resources.Load(names.SDAtlasPath + atlasname, typeof(GameObject)) as GameObject;
				UIAtlas atlas = sdObject.GetComponent<UIAtlas>();

				// Make sure all the normal atlases are that way by default
				if(atlas.replacement == null || atlas.replacement.name != names.SDAtlasName) {
					GameObject refAtlasObject = Resources.Load(names.SDAtlasPath + names.SDAtlasName, typeof(GameObject)) as GameObject;
					atlas.replacement = refAtlasObject.GetComponent<UIAtlas>();
				}
			}
		}

		cachedAtlas.Clear();

		AssetBundleManager.Get().ReleaseAll(false);
	}
}
