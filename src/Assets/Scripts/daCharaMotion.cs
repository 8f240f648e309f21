/*
 * Holds character motion settings. CharaMotionList carries one row of motion names per motion ID,
 * filled column by column through SetData. daCharaMotion keeps an array of those rows deserialized
 * from JSON by ToObject and finds rows by ID with Get, so ToObject has to run before Get.
 */
using UnityEngine;

public class CharaMotionList : ScriptableObject
{
	// column types of a motionlist CSV row (_motionID, then the 17 names), and the row count
	public static readonly string[] _dataType = {
		"INT", "STRING", "STRING", "STRING", "STRING", "STRING", "STRING", "STRING", "STRING",
		"STRING", "STRING", "STRING", "STRING", "STRING", "STRING", "STRING", "STRING", "STRING"
	};
	public static int _dataSize = 256;
	/// <summary>
	/// Assigns p[i] to the public field named n[i] through reflection, stopping at the shorter
	/// array, so a 5-element row fills _motionID through _waitWarn and leaves the other fields
	/// unchanged. Each value's runtime type must fit its field (a boxed int for _motionID), or
	/// FieldInfo.SetValue throws ArgumentException.
	/// </summary>
	public void SetData(object[] p) {
		string[] n = {
			"_motionID", "_charaType", "_boneType", "_wait", "_waitWarn", "_walk", "_walkWarn", "_atk", "_atk2",
			"_shot", "_shot2", "_guard", "_stun", "_collision", "_dmg_s", "_dmg_l", "_death", "_win"
		};
		for( int i = 0; i < n.Length && i < p.Length; i++ ) {
			GetType().GetField( n[i] ).SetValue( this, p[i] );
		}
	}

	public int _motionID;
	public string _charaType;
	public string _boneType;
	public string _wait;
	public string _waitWarn;
	public string _walk;
	public string _walkWarn;
	public string _atk;
	public string _atk2;
	public string _shot;
	public string _shot2;
	public string _guard;
	public string _stun;
	public string _collision;
	public string _dmg_s;
	public string _dmg_l;	
	public string _death;
	public string _win;

}

public class daCharaMotion
{
	public enum CHARA_TYPE {
		WARRIOR,
		ARCHER,
		MAGICIAN,
		HEALER,
		ENE_WARRIOR,
		ENE_ARCHER,
		ENE_MAGICIAN,
		ENE_HEALER,
		ENE_BOSS_WARRIOR,
		ENE_BOSS_WOLF,
		ENE_human,
		ENE_golem,
		HumanFighter,
		HumanArcher,
		HumanWizard,
		HumanShield,
		HumanSpear,
		HumanFighterHeavy,
		HumanMagicKnight,
		HumanHealer,
		HumanArcher2,
		HumanShield2,
		HumanSpear2,
		HumanFighterHeavy2,
		HumanMagicKnight2,
		HumanHealer2,
		HumanShield3,
		Born,
		Ghost,
		Gobｌin,
		Vimpire,
		BornAx,
		BornBow,
		BornMage,
		BornShield,
		GoblinBow,
		GoblinMage,
		GoblinShield,
		PrinShooter,
		Dragon,
		GolemHand,
		GolemWeapon,
		Dorodoro,
		Ojiro,
		/// <summary>
		/// MAX equals 44, the number of members above it, because values follow declaration order
		/// from 0; inserting a member shifts every later value.
		/// </summary>
		MAX,
	};

	private CharaMotionList[] charaMotion;

	public void ToObject(object data) {
		this.charaMotion = MiniJSON.Json.ToObjectArray<CharaMotionList[]>(data);
	}

	/// <summary>
	/// Linear scan that returns the first row whose _motionID matches, or null when none does.
	/// </summary>
	public CharaMotionList Get(int motionID) {
		foreach( CharaMotionList m in this.charaMotion ) {
			if( m._motionID == motionID ) {
				return m;
			}
		}
		return null;
	}
}
