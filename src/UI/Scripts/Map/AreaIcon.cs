/*
 * Shows one area on a map as a clickable icon with a name plate, a quest counter, an optional lock
 * badge and an optional next-destination marker. Initialize places the icon at the area's
 * coordinates and then runs SetIcon, SetLabel, SetQuestNum and SetCap in that order, because the
 * label, counter and badge positions come from the sprite scale that SetIcon sets. SetCap decides
 * whether the area counts as open, which SetNextIcon and IsAreaOpen read later. A tap reports this
 * GameObject to the parent passed to Initialize.
 */
using System;
using UnityEngine;

public class AreaIcon : MonoBehaviour
{
	public UIButton _btnIcon;
	public UISprite _sprite;
	public UILabel _labelName;
	public UILabel _questNum;
	public UnityEngine.Transform _nullName;
	public UnityEngine.Transform _nullCounter;
	public UnityEngine.Transform _nullNext;

	public UIAtlas _iconAtlas1;
	public UIAtlas _iconAtlas2;
	
	[SerializeField]
	private UISprite _labelBG;

	/// <summary>
	/// Dark gray at full alpha (255f / 255 is 1), used as the button's default color when an area's
	/// rank requirement is above the player's level.
	/// </summary>
	private readonly Color _disabledColor = new Color(0.35f, 0.35f, 0.35f, 255f / 255);

	private GameObject _parentObj;
	private GameObject _nextIcon;
	private daAreaInfo _areaInfo;
	/// <summary>
	/// True only when SetCap finds the area enabled and not capped; SetNextIcon does nothing while
	/// it is false.
	/// </summary>
	private bool _isOpen;

	void Awake() {
		_nextIcon = null;
		_areaInfo = null;
		_isOpen = false;
		// After this, SetQuestNum shows and hides the number through its parent, so the whole
		// _nullCounter group is toggled together.
		if (_questNum.transform.parent == transform) _questNum.transform.parent = _nullCounter;	// the prefab's counter holds the number
	}

	public void Initialize(GameObject parent, daAreaInfo info) {
		_parentObj = parent;
		_areaInfo = info;
		Vector3 localPos = transform.localPosition;
		localPos.x = info.xpos;
		localPos.y = info.ypos;
		transform.localPosition = localPos;
		SetIcon(info.icon);
		SetLabel(info.name);
		SetQuestNum(info.notifications);
		SetCap(info);
	}

	/// <summary>
	/// 破棄（非表示にしてから破棄する）
	/// </summary>
	public void Destroy() {
		// Hidden first so the icon disappears at once, even if the destruction itself completes
		// later.
		gameObject.SetActive(false);
		NGUITools.Destroy(gameObject);
	}

	void Update() {
	}

	/// <summary>
	/// アイコンのセット
	/// </summary>
	/// <param name="type">Type.</param>
	public void SetIcon(int type) {
		// Type 0 means no icon: the sprite is hidden, and its atlas, scale and collider are left
		// as they were.
		if (type == 0) {
			_sprite.enabled = false;
			return;
		}
		_sprite.enabled = true;
		//大人の事情で分かれるアトラス
		if (type > 17) {
			_sprite.atlas = _iconAtlas2;
		} else {
			_sprite.atlas = _iconAtlas1;
		}
		Vector3 orgSize = _sprite.transform.localScale;
		_sprite.MakePixelPerfect();
		Vector3 origSize2 = _sprite.transform.localScale;
		// Ratio of the prefab's scale to the current sprite's pixel-perfect size, e.g. 64 over 128
		// gives 0.5; the new sprite's pixel-perfect size is multiplied by it below, so a 100-pixel
		// sprite ends at 50.
		float scale = orgSize.x / origSize2.x;
		_sprite.spriteName = string.Format("map_icon_{0:D2}", type);

		_sprite.MakePixelPerfect();
		Vector3 size2 = _sprite.transform.localScale;
		size2 *= scale;
		_sprite.transform.localScale = size2;

		Transform trans = _sprite.transform;
		BoxCollider col = (BoxCollider)_btnIcon.gameObject.collider;
		Vector3 size = col.size;
		// The collider takes the icon's scaled width, and its height grows by 30 while its center
		// sits 15 lower, so the whole extra strip lies below the icon.
		size.x = trans.localScale.x;
		size.y = trans.localScale.y+30f;//ネームレールの分だけ下げる。
		col.size = size;
		Vector3 center = col.center;
		center.x = 0;
		center.y = -15f;//手動で調整
		col.center = center;
	}

	/// <summary>
	/// ラベル名テキストの設定
	/// </summary>
	/// <param name="txt">テキスト文字列</param>
	public void SetLabel(string txt) {
		_labelName.text = txt;
		Vector3 nullPos = _nullName.localPosition;
		// The name anchor sits at the sprite's bottom edge, half its height below center, so this
		// depends on SetIcon having run.
		nullPos.y = -1*(_sprite.transform.localScale.y / 2);
		_nullName.localPosition = nullPos;
		Vector2 size = _labelName.font.CalculatePrintedSize(txt, _labelName.supportEncoding, _labelName.symbolStyle);
		float width = size.x * _labelName.transform.localScale.x;
		Vector3 scale = _labelBG.transform.localScale;
		// Background width is the printed text width times the label's scale, plus 1 percent, e.g.
		// 200 printed units at scale 0.5 gives 101.
		scale.x = width * 1.01f;
		_labelBG.transform.localScale = scale;
	}

	/// <summary>
	/// クエスト数のセット
	/// </summary>
	/// <param name="num">セットする数値（０で非表示）</param>
	public void SetQuestNum(int num) {
		// Zero hides the counter group; any other value, negatives included, is shown as text.
		if (num == 0) {
			_questNum.transform.parent.gameObject.SetActive(false);
		} else {
			_questNum.transform.parent.gameObject.SetActive(true);
			_questNum.text = num.ToString();
		}
		Vector3 localPosition = _nullCounter.localPosition;
		// The counter is raised a quarter of the icon height above its center, whether shown or
		// hidden.
		localPosition.y = _sprite.transform.localScale.y / 4;
		_nullCounter.localPosition = localPosition;
	}

	/// <summary>
	/// 開放されているかどうか
	/// </summary>
	/// <param name="info"></param>
	public void SetCap(daAreaInfo info) {
		bool isEnable = info.enable;
		bool isCapped = info.isCapped;
		Vector3 localScale = _btnIcon.transform.localScale;
		Color iconColor = Color.white;
		// Only areas that are both enabled and capped get the time and rank checks: a negative or
		// future open time disables the area, while a rank above the player's level keeps it
		// enabled but grays it and adds a key badge with the required rank.
		if (isEnable && isCapped) {
			if (info.open < 0 || info.open > DataManager.getServerTime()) {
				isEnable = false;
			} else if (info.rank > DataManager.user.player.lv) {
				iconColor = _disabledColor;
				SetKeyIcon(info.rank);
			}
		}
		if (isEnable) {
			_nullName.gameObject.SetActive(true);
			_btnIcon.defaultColor = iconColor;
			// Enabled icons return to full scale; disabled ones are halved in x and y with z kept,
			// and lose their name plate and collider.
			localScale = Vector3.one;
		} else {
			_nullName.gameObject.SetActive(false);
			localScale.x = 0.5f;
			localScale.y = 0.5f;
		}
		_btnIcon.gameObject.collider.enabled = isEnable;
		_btnIcon.UpdateColor(isEnable, true);
		_btnIcon.transform.localScale = localScale;
		// A capped area never counts as open, even when its time and rank conditions pass.
		_isOpen = (isEnable && !isCapped);
	}

	/// <summary>
	/// 次に行く街のアイコン（フライトアイコン的な）
	/// </summary>
	public void SetNextIcon() {
		// Each call that gets past this check adds another instance of the marker prefab under
		// _nullNext.
		if (!_isOpen) {return;}
		_nextIcon = NGUITools.AddChild(_nullNext.gameObject, Resources.Load("2D/Prefab/Map/Null_NextIcon") as GameObject);
		_nextIcon.name = "NextIcon";

		Vector3 nullPos = _nullNext.localPosition;
		// The marker anchor sits 70 units below the icon's top edge.
		nullPos.y = _sprite.transform.localScale.y / 2 - 70f;
		_nullNext.localPosition = nullPos;
	}

	public bool IsAreaOpen() {
		return _isOpen;
	}

	private void SetKeyIcon(int rank) {
		GameObject cap = NGUITools.AddChild(_btnIcon.gameObject, Resources.Load("2D/Prefab/Map/Null_CapIcon") as GameObject);
		// A label is added when the prefab has none, so texts[0] below always exists; the lookup
		// includes inactive children.
		if (cap.GetComponentsInChildren<UILabel>(true).Length == 0) NGUITools.AddChild<UILabel>(cap).name = "_rank";	// the prefab's rank label
		UILabel[] texts = cap.GetComponentsInChildren<UILabel>(true);
		texts[0].text = rank.ToString();
		Vector3 iconPos = _sprite.transform.localPosition;
		Vector3 capPos = cap.transform.localPosition;
		capPos.x = iconPos.x;
		// The badge is centered on the icon horizontally and sits 5 units above its bottom edge.
		capPos.y = iconPos.y - _sprite.transform.localScale.y / 2 + 5f;
		cap.transform.localPosition = capPos;
	}

	private void Tap() {
		SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
		// DontRequireReceiver keeps the send from failing when the parent has no SelectArea
		// handler; _parentObj is set only by Initialize.
		_parentObj.SendMessage("SelectArea", gameObject, SendMessageOptions.DontRequireReceiver);
	}

}
