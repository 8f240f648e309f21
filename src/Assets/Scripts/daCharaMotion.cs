using UnityEngine;

public class CharaMotionList
{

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
		MAX,
	};

	private CharaMotionList[] charaMotion;

	public void ToObject(object data) {
		this.charaMotion = MiniJSON.Json.ToObjectArray<CharaMotionList[]>(data);
	}

	public CharaMotionList Get(int motionID) {
		foreach( CharaMotionList m in this.charaMotion ) {
			if( m._motionID == motionID ) {
				return m;
			}
		}
		return null;
	}
}
