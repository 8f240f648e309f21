/*
 * Keeps a gauge of mana icons as a list of ManaIcon components in fill order, plus one filled flag
 * and one target position per slot, all built in Awake, which must run before any other member.
 * AddMana spawns icons as children of _nullManaIcon and appends them to the list; damage, skill
 * use, refresh and break take icons out of the list and clear a flag. Update then finds the first
 * slot below the icon count whose flag is false and calls SortIcons, which moves every icon from
 * there on to its slot. Update also plays a fading vertical shake of the icons' parent.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// マナゲージのパネルに対する制御を担当
/// ゲージにマナを追加し、溜まったマナを消費する際にはマナの数を減らす
/// 座標系について、外でだすときにはGUI視点の座標
/// </summary>
public class PanelManaGage : MonoBehaviour {

	public Camera _guiCam;
	public Transform[] _nullManaPos;			// ゲージの並びの座標配列,親はそろえておくこと
	public GameObject _nullManaIcon;
	private List<ManaIcon> _manaList;			// マナのリスト
	private Vector3[] _manaPos;					// ゲージの並びの座標配列
	private bool[] _isFilled;
	private Vector3 _defaultPos;				// デフォルトのマナの出現座標

	private ManaIcon _dragTarget;				// ドラッグ中のマナ
	private bool _shakeFlag;					// シェイクしているフラグ
	private float _shakeTime;
	private float _shakeTimeMax;
	private float _shakePower;
	private int _manaDamage = 0;		// マナにダメージを受ける

	// プレハブ
	private GameObject _objManaIconPrefab;
	private GameObject _objManaEffectPrefab;


	void Awake(){
		// Generated slots sit at local y 0, -60, -120 … -540, so index 0 is the topmost one.
		if( _nullManaPos.Length == 0 ){ _nullManaPos = new Transform[10];	// the gauge's slots (the prefab held them)
			for( int i=0 ; i<_nullManaPos.Length ; i++){ _nullManaPos[i] = NGUITools.AddChild( gameObject ).transform; _nullManaPos[i].localPosition = new Vector3( 0f, -60f*i, 0f ); } }

		// ゲージ配列の取得
		Vector3 topPos = _nullManaPos[0].position;
		// Index 1 is read, so the gauge needs at least two slots.
		Vector3 downPos = _nullManaPos[1].position;
		// The spawn x lies ten slot steps beyond the top slot: with top.x 100 and next.x 90 it is
		// 100 - 10*10 = 0; with the generated, vertically stacked slots it equals top.x.
		float initialX = topPos.x - (topPos.x-downPos.x) *10f;
		int maxManaSize = _nullManaPos.Length;

		// リスト、配列の初期化
		_manaList = new List<ManaIcon>(maxManaSize);
		_manaPos = new Vector3[maxManaSize];
		_isFilled = new bool[maxManaSize];
		for( int i=0 ; i<maxManaSize ; i++){
			// Slot targets are local positions of the slot transforms, while the spawn point below
			// is built from world positions.
			_manaPos[i] = _nullManaPos[i].localPosition;
			_isFilled[i] = false;
		}
		_defaultPos = new Vector3( initialX, topPos.y, topPos.z);

		// マナアイコンのプレハブ読み込み
		_objManaIconPrefab = Resources.Load("2D/Prefab/Battle/jem_b_1") as GameObject;
		_objManaEffectPrefab = Resources.Load("2D/Prefab/Battle/jem_eff_1") as GameObject;
	}

	// 名前見ればわかるでしょ
	void OnDestroy( )
	{
		_manaList = null;
		_objManaIconPrefab = null;
		_objManaEffectPrefab = null;
	}

	void Update(){

		// A slot below the icon count whose flag is still false means an icon was just added or an
		// earlier one removed; e.g. 3 icons with flags [T,T,F,…] re-sort from index 2. The break
		// limits this to one sort per frame.
		int manaNum = _manaList.Count;
		for( int i=0 ; i<_isFilled.Length ; i++){
			if( i<manaNum && _isFilled[i] == false){
				SortIcons( i);
				break;
			}
		}

		// シェイク
		if( _shakeFlag ){
			_shakeTime -= Time.deltaTime;
			if( _shakeTime > 0 ){
				// progress falls from 1 to 0, so the sine offset fades out as the time runs down.
				float progress = _shakeTime / _shakeTimeMax;
				Vector3 shake = Vector3.zero;
				shake.y = progress*( _shakePower*Mathf.Sin( 43.9823f*progress));
				// Moving the shared parent shakes every icon at once.
				_nullManaIcon.transform.parent.localPosition = shake;
			} else {
				_shakeFlag = false;
			}
		}
	}

	// マナゲージをシェイク
	public void  shakeManaPanel( float time , float power ){
		// A call during a running shake restarts it with the new time and power.
		_shakeFlag = true;
		_shakeTime = time;
		_shakeTimeMax = time;
		_shakePower = power;
	}

	// マナダメージ
	public void  addManaDamage( int damage )
	{
		// Damage adds up over calls: 1, 1, 1 gives two guard sounds and then, at 3, a break. The
		// total is reset to 0, so any excess over 3 is dropped.
		_manaDamage += damage;

		if( _manaDamage > 2 )
		{
			_manaDamage = 0;

			if( GetCurrentManaNum() > 0 )
			{
				// The first icon in the list is destroyed; clearing flag 0 makes the next Update
				// shift all remaining icons into new slots.
				ManaIcon icon = _manaList[ 0 ];
				icon.Erase2();
				_manaList.Remove( icon );
				_isFilled[ 0 ] = false;
			}

			SoundManager.GetSePlayer().PlaySE( "SE_DAMAGE_01", Vector3.zero, 1f, false, 1.5f );	
		}
		else
		{
			SoundManager.GetSePlayer().PlaySE( "SE_GUARD", Vector3.zero, 1f, false, 1.5f );	
		}
	}

	public void  clearManaDamage()
	{
		_manaDamage = 0;
	}

	// アイコンを全破壊
	public void  breakAllMana( ){
		_manaList.ForEach( icon => icon.Erase2( ) );
		_manaList.Clear();
		for( int i=0 ; i<_isFilled.Length ; i++){
			_isFilled[i] = false;
		}
	}

	public int  GetCurrentManaNum( ){
		return _manaList.Count;
	}

	public ELEMENT_TYPE GetManaType( int index ){
		ELEMENT_TYPE type = _manaList[index].GetElementType();
		return type;
	}

	public int GetMaxManaNum(){
		return _isFilled.Length;
	}

	// マナの生成、drop
	public bool  ProduceManaFromField( ELEMENT_TYPE type, Vector3 pos3d ){
		// World coordinates are turned into GUI coordinates, then the icon is spawned with
		// animation.
		Vector3 pos2d = CameraManager.Get().GetPositionWorldToGui( pos3d);

		return ProduceManaFromGUI( type, pos2d);
	}

	public bool  ProduceManaFromGUI( ELEMENT_TYPE type, Vector3 guiPos ){
		// Only x and y come from the caller; z is forced onto the gauge's plane.
		guiPos.z = _defaultPos.z;

		return AddMana( type, guiPos, true);
	}

	// 生成と同時にスロットにおさまる
	public bool  ProduceMana( ELEMENT_TYPE type){
		return AddMana( type, _defaultPos, false);
	}

	// マナの増加。下から順に入る
	private bool  AddMana( ELEMENT_TYPE type, Vector3 pos2d , bool animate ){
		// Returns false when every slot holds an icon, or when the type is not in the battle's
		// active mana list.
		if( _manaList.Count == _isFilled.Length){
			return false;
		}

		// クエストに存在しない属性は無視
		List<ELEMENT_TYPE> list = BattleManager.Get().GetActiveManaList( true );
		if( !list.Contains( type) ){
			return false;
		}

		// ゲームオブジェクトの生成
		GameObject targetobj = NGUITools.AddChild( _nullManaIcon, _objManaIconPrefab);
		ManaIcon icon = targetobj.GetComponent<ManaIcon>();
		icon.Initialize( type, pos2d, animate, _nullManaIcon, _objManaEffectPrefab);
		_manaList.Add( icon);

		return true;
	}

	// 必殺技使用時は使用条件分アニメなし削除
	public void  ExecSpSkill(){
		ManaIcon targetIcon = null;

		bool exitFlag = false;
		// Each removal shifts later entries down, so the scan restarts from the start until a full
		// pass finds no icon whose IsActive is true.
		while( !exitFlag ){
			exitFlag = true;
			for( int i=0 ; i<_manaList.Count ; i++){
				targetIcon = _manaList[i];
				if( targetIcon.IsActive() ){
					_manaList.Remove( targetIcon);
					targetIcon.DestroyIcon();
					_isFilled[i] = false;
					exitFlag = false;
					break;
				}
			}
		}
	}

	// エフェクトのオンオフ状態を初期化
	public void  ClearActiveEffect( ){
		_manaList.ForEach( icon => icon.SetActiveEffect( false));
	}

	// エフェクトのオンオフ状態を受け取って現状のマナリストに設定
	public void  SetActiveEffect( ELEMENT_TYPE manaType, int manaNum ){
		// Marks the first manaNum icons of the type in list order and turns every other icon off;
		// with types [A,B,A,A] and 2, the icons at 0 and 2 light up and the one at 3 does not.
		int useNum = manaNum;
		_manaList.ForEach( mana =>{
			if( (useNum > 0) && (mana.GetElementType() == manaType) ){
				mana.SetActiveEffect( true);
				useNum--;
			} else {
				mana.SetActiveEffect( false);
			}
		});
	}

	// 汎用スキル用
	public bool  IsExistEnoughMana( CharaBehavior chara ){
		return IsExistEnoughMana(
			Constants.GetJobMana( chara._param.jobType),
			chara._param.skillCost
		);
	}

	// 有効なマナ数
	public bool  IsExistEnoughMana( ELEMENT_TYPE manaType, int manaNum ){
		// Counts icons of the type; a required count of 0 or less is always met.
		int haveNum = 0;
		_manaList.ForEach( mana =>{
			if( mana.GetElementType() == manaType ){
				haveNum++;
			}
		});

		return (manaNum <= haveNum);
	}

	// 再度並び直す（一部削除したため）
	private void  SortIcons( int lastIndex ){
		int manaNum = _manaList.Count;
		float waitTime = 0;
		// Each icon reporting a move animation adds 0.30 s to the delay of the next one, so three
		// moving icons start at 0, 0.3 and 0.6 s. Slots past the icon count are marked empty.
		for( int i=lastIndex ; i<_isFilled.Length ; i++ ){
			if( i < manaNum){
				ManaIcon icon = _manaList[i];
				icon.MoveTo( _manaPos[i], i, waitTime);
				_isFilled[i] = true;
				if( icon.IsMoveAnim() ){
					waitTime += 0.30f;
				}
			} else {
				_isFilled[i] = false;
			}
		}

		// 必殺スキルのマナがたまったかどうか
		PanelCharaInfo info = InterfaceManager.Get().GetCharaInfo();
		if( info.IsPanelIn() ){
			ELEMENT_TYPE type = info.GetSpSkillMana();
			int needMana = info.GetSpSkillManaNum();
			if( IsExistEnoughMana(type, needMana) ){
				SetActiveEffect( type, needMana);
			}
		}
	}

	// マナリストの更新
	public void  RefreshManaList(){
		// 該当する属性のマナが実在するか
		List<ELEMENT_TYPE> list = BattleManager.Get().GetActiveManaList( true );
		// Walking backwards keeps the indices of the entries not yet checked valid when one is
		// removed.
		for( int i=_manaList.Count-1 ; i>=0 ; i-- ){
			if( !list.Contains( _manaList[i].GetElementType() ) ){
				_manaList[i].DestroyIcon();
				_manaList.Remove( _manaList[i]);
				_isFilled[i] = false;
			}
		}
	}

	// マナの破棄
	public void  RemoveManaForSkill( ELEMENT_TYPE type, int num ){

		// Removes up to num icons of the type, earliest in the list first; when fewer exist, the
		// remaining passes find nothing to remove.
		while( num-- > 0 ){
			for( int i=0 ; i<_manaList.Count ; i++){
				ManaIcon icon = _manaList[i];
				if( icon.GetElementType() == type ){
					_manaList.Remove( icon);
					icon.DestroyIcon();
					_isFilled[i] = false;
					break;
				}
			}
		}
	}
}
