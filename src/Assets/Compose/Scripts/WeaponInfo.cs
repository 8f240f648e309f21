/*
 * Fills a weapon's stat panel from a card. Initialize finds the weapon parameters, either from the
 * card's weapon id or, for an evolve card, from the evolve entry's destination weapon. It then
 * sets three stat gauges and the ability label. Each gauge is three transforms whose x scale is a
 * per-unit width times a stat. Visibility runs through a tweener, and choosing the ability hands
 * the ability button to the parent object by SendMessage.
 */
using System;
using UnityEngine;
using SkillParam;

public class WeaponInfo
	: MonoBehaviour
{
	public UITweener _tweener = null;

	public Transform[] _gageAtk = null;
	public Transform[] _gageCritical = null;
	public Transform[] _gageGuard = null;
	public UILabel[] _gageVal = null;

	public GameObject _nullNoAbility = null;
	public GameObject _btnAbility = null;
	public UILabel _ablitiyName = null;

	GameObject _parentObj = null;

	bool _isShowing = false;

	/// <summary>
	/// Per-unit gauge width. _gageSize re-checks the device on every read: 13 on iPad, otherwise
	/// 12, so a stat of 5 gives an x scale of 65 or 60.
	/// </summary>
	int gageSize = 12;
	public float _gageSize { get {
		if( Utility.CheckForIPAD() == true )
			gageSize = 13;
		else
			gageSize = 12;
		return gageSize;
	}}

	/*! @brief 初期化処理.
	 */
	public void Initialize( GameObject parentObj, CardInfo info )
	{
		_parentObj = parentObj;
		// the prefab's three gauges (max, current, bar) and values
		if( _gageVal.Length == 0 )
		{
			// When the arrays are empty, three transforms per stat and three labels are created as
			// children, so indices 0 to 2 used by the setters exist. Only _gageVal's length is
			// checked.
			_gageAtk = Array.ConvertAll( new int[3], i => NGUITools.AddChild( gameObject ).transform );
			_gageCritical = Array.ConvertAll( new int[3], i => NGUITools.AddChild( gameObject ).transform );
			_gageGuard = Array.ConvertAll( new int[3], i => NGUITools.AddChild( gameObject ).transform );
			_gageVal = Array.ConvertAll( new int[3], i => NGUITools.AddChild<UILabel>( gameObject ) );
		}

		// 武器IDをもとに武器のパラメータを引き出し.
		weaponParameter wp = null;
		// An evolve card's ID keys the evolve table. If the entry is missing, wp stays null and
		// the early return skips all display.
		if( info.type == CardType.WeaponEvolve )
		{
			weaponEvolve evolveData = DataManager.weapon.getEvolve( info.ID );
			if( evolveData != null )
				wp = DataManager.weapon.get( evolveData.evol_dst );
		}
		else
		{
			wp = DataManager.weapon.get( info.weaponid );
		}

		// 武器データが存在しない場合は早期リターン.
		if( wp == null )
			return;

		gameObject.SetActive( true );

		// 表示初期化時は出さない.
		_tweener.Play( false );
		_isShowing = false;


		// パラメータを設定.
		if( info.type == CardType.WeaponEvolve )
		{
			// Evolve cards pass 0 as the current value, so their current bars get zero width and
			// only the maximums show.
			SetAtk( wp.attackMax, 0 );
			SetCritical( wp.criticalMax, 0 );
			SetGuard( wp.guardMax, 0 );
		}
		else
		{
			SetAtk( wp.attackMax, info.weaponAttack );
			SetCritical( wp.criticalMax, info.weaponCritical );
			SetGuard( wp.guardMax, info.weaponGuard );
		}
		

		// アビリティ情報取得.
		int skillId = wp.skill;
		skillParameter skill = DataManager.skill.get( skillId );

		if( skillId > 0 && skill != null && skill.ability != SkillType.NULL )
		{
			// Literal backslash-n sequences are stripped. A name that is empty afterwards is
			// handled like having no ability.
			string skillName = skill.name.Replace( "\\n", string.Empty );
			if( skillName.Length == 0 )
			{
				_btnAbility.SetActive( false );
				_nullNoAbility.SetActive( true );
			}
			else
			{
				SetSpEffect( skillName );

				// ウェポンのアビリティID取得.
				string wpSkillIDStr = string.Format( "3_Ability_{0:D4}_T", skillId );
				_btnAbility.gameObject.name = wpSkillIDStr;
			}
		}
		else
		{
			_btnAbility.SetActive( false );
			_nullNoAbility.SetActive( true );
		}
	}


	/*! @brief 攻撃力のゲージ表示.
	 */
	void SetAtk( int valMax, int curVal )
	{
		// Element 0 spans the maximum, element 1 is collapsed to zero scale, and element 2 spans
		// the current value. The label shows only the maximum. SetCritical and SetGuard use the
		// same layout with labels 1 and 2.
		Vector3 gageSc = _gageAtk[0].localScale;
		gageSc.x = _gageSize * valMax;
		_gageAtk[0].localScale = gageSc;
		_gageAtk[1].localScale = Vector3.zero;


		gageSc = _gageAtk[2].localScale;
		gageSc.x = _gageSize * curVal;
		_gageAtk[2].localScale = gageSc;
		_gageVal[0].text = valMax.ToString();
	}

	/*! @brief クリティカルのゲージ表示.
	 */
	void SetCritical( int valMax, int curVal )
	{
		Vector3 gageSc = _gageCritical[0].localScale;
		gageSc.x = _gageSize * valMax;
		_gageCritical[0].localScale = gageSc;
		_gageCritical[1].localScale = Vector3.zero;


		gageSc = _gageCritical[2].localScale;
		gageSc.x = _gageSize * curVal;
		_gageCritical[2].localScale = gageSc;
		_gageVal[1].text = valMax.ToString();
	}

	/*! @brief ガードのゲージ表示.
	 */
	void SetGuard( int valMax, int curVal )
	{
		Vector3 gageSc = _gageGuard[0].localScale;
		gageSc.x = _gageSize * valMax;
		_gageGuard[0].localScale = gageSc;
		_gageGuard[1].localScale = Vector3.zero;


		gageSc = _gageGuard[2].localScale;
		gageSc.x = _gageSize * curVal;
		_gageGuard[2].localScale = gageSc;
		_gageVal[2].text = valMax.ToString();
	}


	/*! @brief スキルの表示.
	 *  Arsguments:
	 *		name ... スキルの名前.
	 *	Returns:
	 *		none
	 */
	void SetSpEffect( string name )
	{
		_btnAbility.SetActive( true );
		_nullNoAbility.SetActive( false );

		_ablitiyName.text = name;

		Vector3 tmpSc = _ablitiyName.transform.localScale;
		// Names longer than 9 characters get an x scale of 26 instead of 30.
		if( name.Length > 9 )
			tmpSc.x = 26;
		else
			tmpSc.x = 30;

		_ablitiyName.transform.localScale = tmpSc;
	}


	/*! @brief 表示/非表示の切り替え.
	 */
	public void Toggle()
	{
		// 先にアクティブにしておかないと表示ができない.
		if( _tweener.gameObject.activeSelf == false )
			_tweener.gameObject.SetActive( true );

		_tweener.Toggle();
	}

	/*! @brief 表示状態か判別.
	 */
	public bool IsWindowOpen()
	{
		return _tweener.gameObject.activeSelf
			&& _tweener.direction == AnimationOrTween.Direction.Forward;
	}

	/*! @brief タウィーン終了.
	 */
	void TweenEnd()
	{
		// Only a reverse tween deactivates the object. Toggle reactivates it before playing, and
		// IsWindowOpen needs both active and Forward.
		if( _tweener.direction == AnimationOrTween.Direction.Forward )
		{
			// 表示時は何もしない.
		}
		else
		{
			// 非表示時はアクティブを外す.
			_tweener.gameObject.SetActive( false );
		}
	}


	/*! @brief ウェポンアビリティの決定.
	 */
	void SelectWeaponAbility()
	{
		_parentObj.SendMessage( "SelectAbility", _btnAbility.gameObject );
	}
}
