/*
 * Shows one weapon evolve entry at a time: its name, rank, three stat gauges and skill from
 * DataManager, three card textures from asset bundles, and a 3D model the user can spin by
 * dragging. SetWeaponData queues the loads and starts WaitLoadResources, which polls until no
 * requests remain; SetWeaponResources then applies the textures, and SetWeaponModel builds and
 * fits the model. A selection change goes through CancelCurrentLoad, after which Update waits for
 * pending requests to drain, releases bundles and calls SetWeaponData again. Download errors are
 * ignored from initialization until OnDisable sets retry queries back.
 */
using UnityEngine;
using System.Collections;

public class WeaponChecker : MonoBehaviour
{
	public Camera		_cam2d;
	public UIInput		_inputID;

	public Transform	_transModel;
	public Transform	_nullModel;
	public UITexture	_cardTex;
	public UITexture	_cardIcon;
	public UITexture	_cardTanz;

	public UILabel		_weaponName;
	public UILabel[]	_paraVal;
	public UILabel		_spSkill;
	public Transform[]	_paraGage;
	/// <summary>
	/// Gauge width per stat point, e.g. a stat of 5 scales the gauge's x to 60.
	/// </summary>
	private readonly float		_gageSize = 12.0f;

	/// <summary>
	/// Indexed by weaponParameter.rank, so ranks 0 and 1 both read "C" and rank 4 reads "S".
	/// </summary>
	private readonly string[]	_rankTxt = new string[] { "C", "C", "B", "A", "S" };

	private int			_curWeaponID;
	private int			_curIndex;
	private GameObject	_modelObj;
	private string		_texNameCard;
	private string		_texNameIcon;
	private string		_texNameTanz;

	// Weapon Evolve情報リスト
	private System.Collections.Generic.List<weaponEvolve>	_allWeaponEvo;

	private bool		_rotateModel = false;
	private float		_rotAngle = 0.0f;
	private int			_rotDirection = 1;
	/// <summary>
	/// Set by CancelCurrentLoad; while it is true, Update only waits for the outstanding bundle
	/// requests to finish.
	/// </summary>
	private bool		_isCancelingLoad = false;


	private void Start()
	{
		_curWeaponID = 0;
		_curIndex = 0;
		_modelObj = null;
		_texNameCard = string.Empty;
		_texNameIcon = string.Empty;
		_texNameTanz = string.Empty;
		_allWeaponEvo = new System.Collections.Generic.List<weaponEvolve>();

		_rotateModel = false;
		_rotAngle = 0.0f;
		_rotDirection = 1;
		_isCancelingLoad = false;
		// the scene's attack, critical and guard gauges
		if (_paraVal.Length == 0)
		{
			// Index 0 is attack, 1 is critical and 2 is guard, matching how SetWeaponData fills
			// them.
			_paraVal = new UILabel[3];
			_paraGage = new Transform[3];
			for (int i = 0; i < 3; i++)
			{
				_paraVal[i] = NGUITools.AddChild<UILabel>(gameObject);
				_paraVal[i].name = "_paraVal" + i;
				_paraGage[i] = NGUITools.AddChild(gameObject).transform;
				_paraGage[i].name = "_paraGage" + i;
			}
		}

		InitWeaponData();
	}

	/// <summary>
	/// オブジェクトが有効になった際の処理
	/// </summary>
	private void OnEnable()
	{
		// Paired with the removals in OnDisable, so the static FingerGestures events never call
		// into a disabled checker.
		FingerGestures.OnFingerDragBegin += this.CharaChecker_OnFingerDragBegin;
		FingerGestures.OnFingerDragMove += this.CharaChecker_OnFingerDragMove;
	}

	/// <summary>
	/// オブジェクトが無効になった際の処理
	/// </summary>
	private void OnDisable()
	{
		FingerGestures.OnFingerDragBegin -= this.CharaChecker_OnFingerDragBegin;
		FingerGestures.OnFingerDragMove -= this.CharaChecker_OnFingerDragMove;

		AssetBundleManager mgr = AssetBundleManager.Get();
		mgr.SetDownloadErrorHandle(AssetBundleManager.ErrorHandleMode.QueryRetry);
	}

	/// <summary>
	/// 実行中に毎フレーム呼ばれる処理
	/// </summary>
	private void Update()
	{
		if (_isCancelingLoad)
		{
			AssetBundleManager mgr = AssetBundleManager.Get();
			int loading = mgr.GetLoadRequestNum();
			// Reloading only after the request count reaches zero keeps cancelled loads from
			// landing in the new selection; ReleaseAll frees the earlier assets before
			// SetWeaponData queues fresh requests.
			if (loading == 0)
			{
				SequenceManager.ShowProgressIcon(false);
				mgr.ReleaseAll(false);

				_isCancelingLoad = false;
				SetWeaponData();
			}
			return;
		}

		if (_modelObj == null)
		{
			return;
		}

		// The spin eases out: the angle shrinks by 10% each frame and snaps to 0 below 0.004, e.g.
		// a start of 0.2 goes to 0.18, then 0.162, and stops after 38 frames.
		if (_rotAngle > 0.004f)
		{
			float tmp = (_rotAngle * _rotDirection);
			_transModel.RotateAroundLocal(Vector3.forward, tmp);
			_rotAngle *= 0.9f;
			if (_rotAngle < 0.004f)
			{
				_rotAngle = 0.0f;
			}
		}
	}

	private void InitWeaponData()
	{
		foreach (weaponEvolve evo in DataManager.weapon.evolve)
		{
			_allWeaponEvo.Add(evo);
		}

		_curWeaponID = _allWeaponEvo[0].id;
		_curIndex = 0;
		_inputID.text = _curWeaponID.ToString();

		AssetBundleManager mgr = AssetBundleManager.Get();
		// ForceIgnore stays in effect until OnDisable switches back to QueryRetry.
		mgr.SetDownloadErrorHandle(AssetBundleManager.ErrorHandleMode.ForceIgnore);

		SetWeaponData();
	}

	private void SetWeaponData()
	{
		AssetBundleManager mgr = AssetBundleManager.Get();
		// Texture names come from evol.id, while the stats, skill and model come from the
		// parameter entry for evol_dst.
		weaponEvolve evol = _allWeaponEvo[_curIndex];
		int dstId = evol.evol_dst;
		weaponParameter para = DataManager.weapon.get(dstId);

		// UI
		_weaponName.text = evol.name + "　+" + evol.rarity + " 【Rank: " + _rankTxt[para.rank] + "】";

		Vector3 scl = _paraGage[0].localScale;
		scl.x = para.attackMax * _gageSize;
		_paraGage[0].localScale = scl;
		_paraVal[0].text = para.attackMax.ToString();

		scl = _paraGage[1].localScale;
		scl.x = para.criticalMax * _gageSize;
		_paraGage[1].localScale = scl;
		_paraVal[1].text = para.criticalMax.ToString();

		scl = _paraGage[2].localScale;
		scl.x = para.guardMax * _gageSize;
		_paraGage[2].localScale = scl;
		_paraVal[2].text = para.guardMax.ToString();

		skillParameter skill = DataManager.skill.get(para.skill);
		if (skill != null)
		{
			// Removes the two-character text backslash-n from the skill name so it shows on one
			// line; a missing skill shows "なし".
			string tmp = skill.name.Replace("\\n", string.Empty);
			_spSkill.text = tmp;
		}
		else
		{
			_spSkill.text = "なし";
		}


		// 読み込み
		string path = string.Format("cha_2d_card_{0:D5}", (evol.id));
		// This only queues the request; the name is kept so SetWeaponResources fetches the same
		// asset later. D5 pads the id, so 12 becomes cha_2d_card_00012.
		mgr.LoadRequest(typeof(Texture2D), "Bundle/Card_OrgSize", path);
		_texNameCard = path;

		path = string.Format("cha_2d_icon_{0:D5}", (evol.id));
		mgr.LoadRequest(typeof(Texture2D), "Bundle/Card_Icon", path);
		_texNameIcon = path;

		path = string.Format("cha_2d_tanz_{0:D5}", (evol.id));
		mgr.LoadRequest(typeof(Texture2D), "Bundle/Card_Long", path);
		_texNameTanz = path;

		// モデル
		if (_modelObj != null)
		{
			// The old model is destroyed before the new one is requested, so only one model is
			// ever parented under _nullModel.
			_modelObj.SetActive(false);
			DestroyImmediate(_modelObj);
			_modelObj = null;
		}

		CharacterFactory.LoadWeapon(para.id, false, false);
		// CancelCurrentLoad stops this coroutine with StopAllCoroutines, so results for a previous
		// selection are never applied.
		StartCoroutine("WaitLoadResources");
	}

	private IEnumerator WaitLoadResources()
	{
		AssetBundleManager bundleManager = AssetBundleManager.Get();
		// Starts at 1 so the loop polls at least once, checking once per frame.
		int loading = 1;
		while (loading > 0)
		{
			loading = bundleManager.GetLoadRequestNum();
			yield return null;
		}
		SetWeaponResources();
		yield return null;
	}

	/* 読み込んだリソースをセットする */
	private void SetWeaponResources()
	{
		AssetBundleManager mgr = AssetBundleManager.Get();

		Texture2D tex = null;
		tex = mgr.GetObject(typeof(Texture2D), (_texNameCard), null) as Texture2D;
		_cardTex.mainTexture = tex;
		_cardTex.MarkAsChangedLite();

		tex = mgr.GetObject(typeof(Texture2D), (_texNameIcon), null) as Texture2D;
		_cardIcon.mainTexture = tex;
		_cardIcon.MarkAsChangedLite();

		tex = mgr.GetObject(typeof(Texture2D), (_texNameTanz), null) as Texture2D;
		_cardTanz.mainTexture = tex;
		_cardTanz.MarkAsChangedLite();

		SetWeaponModel();
	}

	private void SetWeaponModel()
	{
		int id = _allWeaponEvo[_curIndex].evol_dst;
		_modelObj = CharacterFactory.CreateWeapon(id);

		Transform weaponTrans = _modelObj.transform;
		weaponTrans.parent = _nullModel;

		// Layerチェンジ
		int changeLayer = LayerMask.NameToLayer("Player");
		SetLayerRecursively(_modelObj, changeLayer);

		// モーションを止める
		_modelObj.animation.enabled = false;

		Mesh mesh = null;
		MeshFilter filter = _modelObj.GetComponent<MeshFilter>();
		if (filter == null)
		{
			// Falls back to the first MeshFilter among the children, inactive ones included; with
			// no mesh at all the model is hidden instead of fitted.
			MeshFilter[] filters = _modelObj.GetComponentsInChildren<MeshFilter>(true);
			if (filters != null && filters.Length > 0)
			{
				mesh = filters[0].mesh;
			}
		}
		else
		{
			mesh = filter.mesh;
		}
		
		if (mesh != null)
		{
			Bounds bounds = mesh.bounds;

			Vector3 tmp = Vector3.one;
			// The scale is the inverse of the mesh depth, e.g. a depth of 2 gives 0.5, while a
			// depth of 0.5 gives 2 and is capped at 1.3 below.
			tmp *= (1.0f / bounds.size.z);
			
			// カメラから逆算した位置に移動する
			Vector3 pos = Vector3.zero;
			// Uses the uncapped scale; with center.z 1 and depth 2 (scale 0.5), the holder sits at
			// z = 1 + (0.4 − 0.5) = 0.9.
			pos.z = bounds.center.z + (0.4f - (bounds.center.z * tmp.z));
			_nullModel.localPosition = pos;

			// スケール調整
			if (tmp.x > 1.3f)
			{
				tmp.x = 1.3f;
				tmp.y = 1.3f;
				tmp.z = 1.3f;
			}
			weaponTrans.localScale = tmp;

			pos = Vector3.zero;
			// Shifts the model back by the mesh center's z, e.g. to −1 in the example above.
			pos.z = -bounds.center.z;
			weaponTrans.localPosition = pos;
		}
		else
		{
			_modelObj.SetActive(false);
		}
	}

	private void SetLayerRecursively(GameObject obj, int layer)
	{
		// The root and each direct child are set here, and any child that has children recurses,
		// so every descendant ends up on the layer.
		obj.layer = layer;
		Transform parent = obj.transform;
		Transform child = null;
		int num = parent.GetChildCount();
		for (int i = 0; i < num; i++)
		{
			child = parent.GetChild(i);
			child.gameObject.layer = layer;
			if (child.GetChildCount() > 0)
			{
				SetLayerRecursively(child.gameObject, layer);
			}
		}
	}
	
	private void SelectArrow(GameObject obj)
	{
		string name = obj.name;
		// Any button not named "Button_L" steps forward; both directions stop at the ends of the
		// list without wrapping.
		if (name == "Button_L")
		{
			if (_curIndex <= 0)
			{
				return;
			}
			
			_curIndex--;
		}
		else
		{
			if (_curIndex >= (_allWeaponEvo.Count - 1))
			{
				return;
			}
			
			_curIndex++;
		}

		_curWeaponID = _allWeaponEvo[_curIndex].evol_dst;
		_inputID.text = _curWeaponID.ToString();

		CancelCurrentLoad();
	}
	
	// 入力された武器を探す部分一致
	private void SelectInput(string input)
	{
		// A failed TryParse sets id to 0, so text that neither parses nor matches a name returns
		// at the id check below.
		int id = -1;
		bool ret = int.TryParse(input, out id);
		if (!ret)
		{
			// 名前で探す
			for (int i = 0; i < _allWeaponEvo.Count; i++)
			{
				// Takes the first entry whose name contains the text, using a case-sensitive
				// match.
				if (_allWeaponEvo[i].name.Contains(input))
				{
					id = _allWeaponEvo[i].evol_dst;
					_inputID.text = id.ToString();
					break;
				}
			}
		}

		// IDで探す
		if (id <= 0 || id == _curWeaponID)
		{
			// Zero or negative ids and the weapon already shown are ignored, so re-entering the
			// current id starts no reload.
			return;
		}

		for (int i = 0; i < _allWeaponEvo.Count; i++)
		{
			if (id == _allWeaponEvo[i].evol_dst)
			{
				_curIndex = i;
				_curWeaponID = id;

				CancelCurrentLoad();
				break;
			}
		}
	}

	/// <summary>
	/// 読み込み中止
	/// </summary>
	private void CancelCurrentLoad()
	{
		// The coroutine is stopped first so WaitLoadResources cannot apply loads that are being
		// cancelled; the flag then hands control to Update.
		this.StopAllCoroutines();
		AssetBundleManager.Get().CancelRequestAll();

		_isCancelingLoad = true;
		SequenceManager.ShowProgressIcon(true);
	}

	private void SelectBack()
	{
		SequenceManager.ChangeSequence("Option");
	}

	private void CharaChecker_OnFingerDragBegin(
		int fingerIndex,
		Vector2 fingerPos,
		Vector2 startPos)
	{
		if (_cam2d == null || _modelObj == null)
		{
			return;
		}

		Ray aRay = _cam2d.ScreenPointToRay(fingerPos);
		RaycastHit hit;
		if (Physics.Raycast(aRay, out hit))
		{
			// The spin is armed only when the ray hits a collider named "WeaponModel".
			if (hit.collider.name == "WeaponModel")
			{
				_rotateModel = true;
			}
		}
	}

	private void CharaChecker_OnFingerDragMove(
		int fingerIndex,
		Vector2 fingerPos,
		Vector2 delta)
	{
		if (_cam2d == null || _modelObj == null || _rotateModel == false)
		{
			return;
		}

		// Speed is 1% of the drag length, e.g. a delta of length 30 gives 0.3; a drag to the right
		// turns one way (−1), and any other drag turns the other way.
		_rotAngle = (delta.magnitude) * 0.01f;

		if (delta.x > 0.0f)
		{
			_rotDirection = -1;
		}
		else
		{
			_rotDirection = 1;
		}

		// Clearing the flag means each drag sets the spin once, from its first move event; later
		// moves wait for a new drag begin.
		_rotateModel = false;
	}
}
