/*
 * Queues asset-bundle requests for a character and every character it can summon, then builds the
 * playable battle object from the loaded assets. The LoadCharacter overloads go through a
 * character's model, weapons, voice, motion clips, boss-pattern skill motions and summoned
 * characters. For each asset they send one AssetBundleManager request and add one cLoadRequestData
 * record to a list the caller receives. A shared list of character ids (loadedCIDList) keeps a
 * repeated id from queuing its voice, motions and summons a second time, and it ends recursion
 * between characters that summon each other. Once the bundles are loaded, CreateCharacter and
 * setAnimations fetch clips by the same path and prefixed name, so both sides must build their
 * keys the same way. CreateCharacterByParam wraps the model in the battle prefab with behaviour,
 * material, collider and orientation, and CheckValidate corrects bad character data in place.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterFactory : MonoBehaviour
{
	public CharacterFactory() {}

	/// <summary>
	/// Describes one requested asset. _fullPath is always _path + "/" + _name, the key built by
	/// LoadObject_loadData and LoadWeapon_loadData, and the other three fields keep the parts used
	/// to make the request.
	/// </summary>
	public class cLoadRequestData
	{
		public cLoadRequestData(string fullpath, System.Type type, string path, string name )
		{
			_fullPath = fullpath;
			_type = type;
			_path = path;
			_name = name;
		}

		public string _fullPath;
		public System.Type _type;
		public string _path;
		public string _name;
	}

	// リソースデータのキー情報のリストを再構成する
	public static List<string> getFullPathList( List<cLoadRequestData> list )
	{
		// Keeps the input order and any duplicates; an empty request list gives an empty key list.
		List<string> ret = new List<string>();
		list.ForEach( data => {
			ret.Add( data._fullPath );
		} );
		return ret;
	}

	// リクエストリストに、リソースデータを積み上げる
	public static List<cLoadRequestData> LoadCharacter(int charaid, int weaponid, bool isCacheable, eCharaType motionType, bool isDownloadOnly = false )
	{
		// If the id is unknown, chara is null and the inner overload returns the still-empty list.
		charaParameter chara = DataManager.chara.get(charaid);
		// Each call gets a fresh id list, so duplicates are only caught inside this one
		// character's recursion and not across separate calls.
		List<int> dummyCIDList = new List<int>();
		List<cLoadRequestData> ret = LoadCharacter( chara, weaponid, isCacheable, motionType, isDownloadOnly, ref dummyCIDList );
		return ret;
	}
	public static List<cLoadRequestData> LoadCharacter(charaParameter chara, int weaponid, bool isCacheable, eCharaType motionType, bool isDownloadOnly, ref List<int> loadedCIDList )
	{
		List<cLoadRequestData> nameList = new List<cLoadRequestData>();	// 取得してきたキー情報が生データなので、戻すために適正化する
		// The list passed in is the one returned, after every nested call has appended to it.
		List<cLoadRequestData> ret = LoadCharacter(nameList, chara, weaponid, isCacheable, motionType, isDownloadOnly, ref loadedCIDList );

		return ret;
	}
	public static List<cLoadRequestData> LoadCharacter(List<cLoadRequestData> nameList, charaParameter chara, int weaponid, bool isCacheable, eCharaType motionType, bool isDownloadOnly, ref List<int> loadedCIDList )
	{
		// A null character adds nothing. The Division branches below pass DataManager.chara.get
		// results in without checking them, and this check covers that case.
		if (chara == null)
		{
			return nameList;
		}
		// The model is requested before the duplicate-id check, so a repeated character still adds
		// its model again.
		nameList.Add(LoadObject_loadData(typeof(GameObject), "Bundle/Character", chara.model_name, isCacheable, isDownloadOnly) );

		cLoadRequestData weaponData;
		// A weaponid of -1 means the character's default weapon. Unknown weapon ids return null
		// and are skipped, as is an unknown second weapon.
		weaponData = LoadWeapon_loadData(weaponid == -1 ? chara.weaponid : weaponid, isCacheable, isDownloadOnly );
		if( weaponData != null ) {
			nameList.Add( weaponData );
		}
		weaponData = LoadWeapon_loadData(chara.weaponid2, isCacheable, isDownloadOnly );
		if( weaponData != null ) {
			nameList.Add( weaponData );
		}
		// Everything after this point is skipped for an id seen earlier in this recursion: voice,
		// motions, boss patterns and summons. Without this check, two characters that summon each
		// other would recurse without end.
		if( loadedCIDList.Contains( chara.cid ) )
		{
			return nameList;
		}

		if (!chara.is_enemy)
		{
			// The voice clip is queued only for non-enemies, and only when the user voice volume
			// is above zero. For example, cid 42 gives the key "VOICE_00042_2".
			float volume = SoundManager.GetSePlayer().GetUserVoiceVolume();
			if (volume > 0.0f)
			{
				string voicekey = string.Format("VOICE_{0:D5}_2", chara.cid);
				nameList.Add(LoadObject_loadData(typeof(AudioClip), "Bundle/Voice", voicekey, isCacheable, isDownloadOnly) );
			}
		}

		daCharaMotion motionDa = DataManager.motionlist;
		if (motionDa == null)
		{
			DebugUtils.LogError("DataManager.motionlist is NULL.");
		}

		CharaMotionList motList = motionDa.Get(chara.motionid);
		if (motList == null)
		{
			DebugUtils.LogError(string.Format("motList is NULL. motion id:{0}", chara.motionid));
		}

		//------条件付き
		string motionpath = "Bundle/Motion/" + motList._boneType + (motionType == eCharaType.PLAYER ? "_r" : "_l");
		string header = motionType == eCharaType.PLAYER ? "r_" : "l_";
		// This clip list and its order mirror setAnimations. That method later fetches each clip
		// by this same path and prefixed name, so a clip added there must also be requested here.
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._wait, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._waitWarn, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._walk, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._walkWarn, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._atk, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._atk2, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._shot, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._shot2, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._guard, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._stun, isCacheable, isDownloadOnly) );
		// クリフトが個別指定することがあるため
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._collision, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._dmg_s, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._dmg_l, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._death, isCacheable, isDownloadOnly) );
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + motList._win, isCacheable, isDownloadOnly) );
		// spmotname is requested even when empty, unlike chargemotion below, which is skipped when
		// null or empty.
		nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + chara.spmotname, isCacheable, isDownloadOnly) );
		if (chara.chargemotion != null && chara.chargemotion != string.Empty)
		{
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath, header + chara.chargemotion, isCacheable, isDownloadOnly) );
		}


		//------無条件
		if (motionType == eCharaType.PLAYER)
		{
			// Players also queue the full "_l" set with "l_" prefixes, so clips for both facings
			// are loaded. Other types already got their "_l" set above.
			string motionpath_l = "Bundle/Motion/" + motList._boneType + "_l";
			string header_l = "l_";
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._wait, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._waitWarn, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._walk, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._walkWarn, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._atk, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._atk2, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._shot, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._shot2, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._guard, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._stun, isCacheable, isDownloadOnly) );
			// クリフトが個別指定することがあるため
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._collision, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._dmg_s, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._dmg_l, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._death, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + motList._win, isCacheable, isDownloadOnly) );
			nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + chara.spmotname, isCacheable, isDownloadOnly) );
			if (chara.chargemotion != null && chara.chargemotion != string.Empty)
			{
				nameList.Add(LoadObject_loadData(typeof(AnimationClip), motionpath_l, header_l + chara.chargemotion, isCacheable, isDownloadOnly) );
			}
		}

		// The id is recorded only after its own clips are queued and before the recursive summon
		// loads below. A summon that refers back to this character therefore stops at the
		// duplicate check.
		loadedCIDList.Add (chara.cid);


		// ドラゴンの場合は特殊動作ファイルを読む
		if (chara.movetype == 8)
		{
			// Queues six clips whose names are the prefix plus the names of BOSS_ATK_TYPE values 0
			// to 5, for example header + BOSS_ATK_TYPE zero. They come from the dragon folder for
			// the current facing, not from the bone-type folder.
			string path = "Bundle/Motion/dragon" + (motionType == eCharaType.PLAYER ? "_r" : "_l");
			for (int i = 0; i < 6; ++i)
			{
				nameList.Add(LoadObject_loadData(typeof(AnimationClip), path, header + (BOSS_ATK_TYPE)i, isCacheable, isDownloadOnly) );
			}
		}

		// This path and prefix are the same as motionpath and header. Each of the nine pattern
		// slots is expanded, and a slot holding 0 adds nothing.
		string bossPath   = "Bundle/Motion/" + motList._boneType + (motionType == eCharaType.PLAYER ? "_r" : "_l");
		string motionHeader = motionType == eCharaType.PLAYER ? "r_" : "l_";
		LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath, motionHeader, chara.pattern0, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
		LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath, motionHeader, chara.pattern1, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
		LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath, motionHeader, chara.pattern2, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
		LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath, motionHeader, chara.pattern3, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
		LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath, motionHeader, chara.pattern4, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
		LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath, motionHeader, chara.pattern5, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
		LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath, motionHeader, chara.pattern6, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
		LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath, motionHeader, chara.pattern7, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
		LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath, motionHeader, chara.pattern8, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
		if (motionType == eCharaType.PLAYER)	// ボスのパターンにより呼び出される動作の左右バージョン
		{
			string bossPath_l   = "Bundle/Motion/" + motList._boneType + "_l";
			string motionHeader_l = "l_";
			LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath_l, motionHeader_l, chara.pattern0, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
			LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath_l, motionHeader_l, chara.pattern1, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
			LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath_l, motionHeader_l, chara.pattern2, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
			LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath_l, motionHeader_l, chara.pattern3, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
			LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath_l, motionHeader_l, chara.pattern4, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
			LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath_l, motionHeader_l, chara.pattern5, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
			LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath_l, motionHeader_l, chara.pattern6, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
			LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath_l, motionHeader_l, chara.pattern7, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
			LoadCharacter_sub_Boss2LoadMotion_pattern(bossPath_l, motionHeader_l, chara.pattern8, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList);
		}

		// スキル指定に応じて、スキル実体を呼び出す読む
		if( chara.skillid != null ) {
			// For enemies whose first skill id is 18, the characters named by skillparam1,
			// skillparam3 and skillparam5 are loaded with their default weapons. Ids that resolve
			// to no character are skipped.
			if (chara.is_enemy==true && chara.skillid[0] == 18)
			{
				charaParameter chara1 = DataManager.chara.get((int)chara.skillparam1);
				charaParameter chara2 = DataManager.chara.get((int)chara.skillparam3);
				charaParameter chara3 = DataManager.chara.get((int)chara.skillparam5);
				if (chara1 != null) {	LoadCharacter(nameList, chara1, -1, isCacheable, motionType, isDownloadOnly, ref loadedCIDList );	}
				if (chara2 != null) {	LoadCharacter(nameList, chara2, -1, isCacheable, motionType, isDownloadOnly, ref loadedCIDList );	}
				if (chara3 != null) {	LoadCharacter(nameList, chara3, -1, isCacheable, motionType, isDownloadOnly, ref loadedCIDList );	}
			}
			// Slot 0 is handled above, so only slots from 1 are checked. A Division skill names a
			// character id in param0, and a negative id means none.
			for (int n=1; n<chara.skillid.Length;++n)
			{
				int skillid = chara.skillid[n];
				skillParameter skill = DataManager.skill.get(skillid);
				if (skill != null)
				{
					if (skill.ability == ABILITY_TYPE.Division)
					{
						int cid = (int)skill.param0;
						if (cid >= 0)
						{
							charaParameter addChara = DataManager.chara.get(cid);
							LoadCharacter (nameList, addChara, -1, isCacheable, motionType, isDownloadOnly, ref loadedCIDList);
						}
					}
					// Sub-skills are searched only one level deep, and only for Division.
					if( skill.sub != null ) {
						foreach( MemShuffle.ParamS_int sub in skill.sub ) {
							int subid = sub.Value;
							skillParameter subskill = DataManager.skill.get(subid);
							if( subskill.ability == ABILITY_TYPE.Division ) {
								int cid = (int)subskill.param0;
								if (cid >= 0)
								{
									charaParameter addChara = DataManager.chara.get(cid);
									LoadCharacter (nameList, addChara, -1, isCacheable, motionType, isDownloadOnly, ref loadedCIDList);
								}
							}
						}
					}
				}
			}
		}

		return nameList;
	}

	/// <summary>
	/// A pattern id of 0, or one with no pattern entry, queues nothing. Otherwise each of the
	/// pattern's seven skill slots is expanded into the same list.
	/// </summary>
	private static void LoadCharacter_sub_Boss2LoadMotion_pattern(string bossPath, string motionHeader, int pattern, List<cLoadRequestData> nameList, bool isCacheable, bool isDownloadOnly, eCharaType motionType, ref List<int> loadedCIDList )
	{
		if (pattern == 0)
		{
			return;
		}

		BattleBossPattern bpat = DataManager.bossparameter.getBossPattern(pattern);
		if (bpat == null)
		{
			return;
		}
		LoadCharacter_sub_Boss2_LoadMotion_skill(bossPath, motionHeader, bpat.skillid0, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList );
		LoadCharacter_sub_Boss2_LoadMotion_skill(bossPath, motionHeader, bpat.skillid1, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList );
		LoadCharacter_sub_Boss2_LoadMotion_skill(bossPath, motionHeader, bpat.skillid2, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList );
		LoadCharacter_sub_Boss2_LoadMotion_skill(bossPath, motionHeader, bpat.skillid3, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList );
		LoadCharacter_sub_Boss2_LoadMotion_skill(bossPath, motionHeader, bpat.skillid4, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList );
		LoadCharacter_sub_Boss2_LoadMotion_skill(bossPath, motionHeader, bpat.skillid5, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList );
		LoadCharacter_sub_Boss2_LoadMotion_skill(bossPath, motionHeader, bpat.skillid6, nameList, isCacheable, isDownloadOnly, motionType, ref loadedCIDList );
	}

	private static void LoadCharacter_sub_Boss2_LoadMotion_skill(string bossPath, string motionHeader, int skill, List<cLoadRequestData> nameList, bool isCacheable, bool isDownloadOnly, eCharaType motionType, ref List<int> loadedCIDList )
	{
		// Skill id 0, or one with no boss-skill entry, queues nothing.
		if (skill == 0)
		{
			return;
		}

		BattleBossSkill skillParam = DataManager.bossparameter.getBosSkill(skill);
		if (skillParam == null)
		{
			return;
		}
		string spmotname = skillParam.spmotname;
		string chargemot = skillParam.chargemotion;
		// Empty or null motion names are skipped. A non-empty one is queued under bossPath with
		// the caller's prefix, so the player's "_l" pass reuses this method with the left-side
		// path and prefix.
		if(spmotname != null && spmotname != string.Empty ) {
			nameList.Add( LoadObject_loadData(typeof(AnimationClip), bossPath, motionHeader + spmotname, isCacheable, isDownloadOnly) );
		}
		if(chargemot != null && chargemot != string.Empty ) {
			nameList.Add( LoadObject_loadData(typeof(AnimationClip), bossPath, motionHeader + chargemot, isCacheable, isDownloadOnly) );
		}

		// 分身の場合、さらに読み込みが必要
		if (skillParam.skillid0 == 18)
		{
			// Summoned characters are loaded with the summoner's motionType, so they get clips for
			// the same facing, and they share the same id list.
			charaParameter chara1 = DataManager.chara.get((int)skillParam.skillparam1);
			charaParameter chara2 = DataManager.chara.get((int)skillParam.skillparam3);
			charaParameter chara3 = DataManager.chara.get((int)skillParam.skillparam5);
			if (chara1 != null) {	LoadCharacter(nameList, chara1, -1, isCacheable, motionType, isDownloadOnly, ref loadedCIDList );	}
			if (chara2 != null) {	LoadCharacter(nameList, chara2, -1, isCacheable, motionType, isDownloadOnly, ref loadedCIDList );	}
			if (chara3 != null) {	LoadCharacter(nameList, chara3, -1, isCacheable, motionType, isDownloadOnly, ref loadedCIDList );	}
		}
	}

	//武器を読み込むための関数
	public static string LoadWeapon(int weaponid, bool isCacheable, bool isDownloadOnly)
	{
		// Returns the key "Bundle/Weapon/" + model, or null for an unknown weapon id without
		// sending a request.
		weaponParameter we = DataManager.weapon.get(weaponid);
		if (we != null)
		{
			return LoadObject(typeof(GameObject), "Bundle/Weapon", we.model, isCacheable, isDownloadOnly);
		}
		return null;
	}

	//武器を読み込むための関数
	public static cLoadRequestData LoadWeapon_loadData(int weaponid, bool isCacheable, bool isDownloadOnly)
	{
		weaponParameter we = DataManager.weapon.get(weaponid);
		if (we != null)
		{
			// Sends the same request as LoadWeapon and wraps its key in a record with the
			// GameObject type.
			string path = LoadObject(typeof(GameObject), "Bundle/Weapon", we.model, isCacheable, isDownloadOnly);
			cLoadRequestData data = new cLoadRequestData( path, typeof(GameObject), "Bundle/Weapon", we.model );
			return data;
		}
		return null;
	}

	//Objectを読み込むための関数
	//  @@@@ 原則、呼び出し元の null check が義務づけられている。
	public static string LoadObject(System.Type fileType, string filePath, string fileName, bool isCacheable, bool isDownloadOnly)
	{
		// isDownloadOnly selects DownloadRequest. Otherwise LoadRequest runs at Normal priority
		// and passes isCacheable on; isCacheable is not used on the download path.
		if (isDownloadOnly)
		{
			AssetBundleManager.Get().DownloadRequest(fileType, filePath, fileName);
		}
		else
		{
			AssetBundleManager.Get().LoadRequest(fileType, filePath, fileName, AssetBundleManager.ePriority.Normal, isCacheable);
		}

		// The key is built the same way in both branches, for example "Bundle/Weapon" and "sword"
		// give "Bundle/Weapon/sword".
		return filePath + "/" + fileName;
	}
	public static cLoadRequestData LoadObject_loadData(System.Type fileType, string filePath, string fileName, bool isCacheable, bool isDownloadOnly)
	{
		if (isDownloadOnly)
		{
			AssetBundleManager.Get().DownloadRequest(fileType, filePath, fileName);
		}
		else
		{
			AssetBundleManager.Get().LoadRequest(fileType, filePath, fileName, AssetBundleManager.ePriority.Normal, isCacheable);
		}

		// Sends the same request as LoadObject, but returns a record that also keeps the type and
		// the separate path and name.
		cLoadRequestData ret = new cLoadRequestData( filePath + "/" + fileName, fileType, filePath, fileName );

		return ret;
	}



	//パーティを元にデータを読むための関数
	public static void LoadParty()
	{
		// Holds card indexes across every party form, so a card placed in several parties is
		// requested only once.
		List<long> loaded = new List<long>();
		for (int n = 0; n < DataManager.user.player.PartyFormMax; ++n)
		{
			long[] party = DataManager.user.player.GetParty(n);
			// Empty or missing party slots are skipped.
			if (party == null || party.Length == 0)
			{
				continue;
			}

			for (int m = 0; m < party.Length; ++m)
			{
				CardInfo card = DataManager.user.player.GetCardInfoByIndex(party[m]);
				if (card == null || loaded.Contains(card.idx))
				{
					continue;
				}
				loaded.Add(card.idx);

				if (card != null)
				{
					// The request list is discarded here. Each card gets its own id list, so
					// motions shared by different cards are requested again for each card.
					LoadCharacter(card.ID, card.weaponid, true, eCharaType.PLAYER, true);
					// Three portrait textures are downloaded per card. For example, card ID 7
					// gives "cha_2d_face_00007", "cha_2d_whole_00007" and "cha_2d_icon_00007".
					string key = string.Format("cha_2d_face_{0:D5}", card.ID);
					AssetBundleManager.Get().DownloadRequest(typeof(Texture2D), "Bundle/Trimmed_BustUp", key);
					key = string.Format("cha_2d_whole_{0:D5}", card.ID);
					AssetBundleManager.Get().DownloadRequest(typeof(Texture2D), "Bundle/Trimmed_Whole", key);
					key = string.Format("cha_2d_icon_{0:D5}", card.ID);
					AssetBundleManager.Get().DownloadRequest(typeof(Texture2D), "Bundle/Card_Icon", key);
				}
			}
		}
	}

	//アニメーションを登録するための関数
	public static void SetAnimation(Animation anim, string path, string file, string name)
	{
		// GetObject is called with the file name before the path, in the opposite order to the
		// request calls.
		AnimationClip clip = (AnimationClip)AssetBundleManager.Get().GetObject(typeof(AnimationClip), file, path);
		if (clip != null)
		{
			anim.AddClip( clip, name);
		}
		else
		{
			DebugUtils.LogError("[CharacterFactory] **** WARNING!!! AnimationClip [" + name + "] (path:" + path + ")(file:" + file + ") cannot be found");
			// A clip that cannot be found is replaced by the "Motion/dummy" resource. The name is
			// still registered, so later Play calls and name lookups on the Animation find an
			// entry.
			clip = (AnimationClip)Resources.Load("Motion/dummy");
			anim.AddClip( clip, name);
		}
	}

	public static void resetMaterialValue(GameObject loadObj)
	{
		resetMaterialValue(loadObj,null);
	}
	/// <summary>
	/// Only the direct children's Renderers are changed; the root and deeper descendants are left
	/// as they are. Each material is rebuilt on the shader named shader_name, or on the old
	/// shader's own name when it is null. If Shader.Find finds nothing, the old shader object is
	/// used. Properties and renderQueue are copied over. Returns the first rebuilt material, or
	/// null if no child has a Renderer.
	/// </summary>
	public static Material resetMaterialValue(GameObject loadObj , string shader_name )
	{
		Material ret_mat = null;
		Transform t = loadObj.transform;
		Renderer r = null;
		int childCount;
		childCount = t.GetChildCount();
		for (int Index = 0; Index < childCount; Index++)
		{
			Transform child = t.GetChild(Index);
			r = child.GetComponent<Renderer>();
			if (r != null)
			{
				int len = r.materials.Length;
				Material[] mats = new Material[len];
				for (int i=0;i<len;++i)
				{
					Material old = r.materials[i];
					string shader_src_name = shader_name == null ? old.shader.name : shader_name;
					Shader s = Shader.Find(shader_src_name);
					if (s == null)
					{
						s = old.shader;
					}
					Material nm = new Material(s);
					nm.CopyPropertiesFromMaterial(old);
					nm.renderQueue = old.renderQueue;
					if( ret_mat==null ) {
						ret_mat = nm;
					}
					mats[i] = nm;
				}
				// The new array replaces the Renderer's materials as a whole, and shadow casting
				// and receiving are then switched off for that Renderer.
				r.materials = mats;
				r.castShadows = false;
				r.receiveShadows = false;
			}
		}
		return ret_mat;
	}


	//キャラを作成するための関数
	public static GameObject[] CreateCharacter(eCharaType type, int charaid, int weaponid)
	{
		// Slots 1 and 2 stay null when the weapon id has no entry, and callers check for that.
		GameObject[] modelWithWeapon = new GameObject[3];	// body_node / weapon / sub_weapon

		charaParameter chara = DataManager.chara.get(charaid);
		DebugUtils.Assert(chara != null,"[CharacterFactory] chara is null:"+charaid );

		// The model is fetched by its name alone, with no bundle path.
		GameObject temp = (GameObject)AssetBundleManager.Get().GetObject(typeof(GameObject), chara.model_name);
		DebugUtils.Assert(temp != null,"[CharacterFactory] model is null:"+charaid+":"+chara.model_name);
		modelWithWeapon[0] = (GameObject)Instantiate(temp);

		modelWithWeapon[0].transform.localScale = new Vector3(chara.modelscale, chara.modelscale, chara.modelscale);

		//Animation登録、再生
		Animation modelAnim = modelWithWeapon[0].animation;
		// Clips must be registered before Play and the name lookup below. Because SetAnimation
		// registers something under every name, MotionWait and MotionGuard exist, and guard then
		// plays at double speed.
		setAnimations(chara, type, modelAnim);
		modelAnim.Play(eCharaMotionState.MotionWait.ToString());
		modelAnim[eCharaMotionState.MotionGuard.ToString()].speed = 2.0f;
		
		int mainWeapon = weaponid == -1 ? chara.weaponid : weaponid;
		int subWeapon  = chara.weaponid2; //ユーザーが変更できなくなったので、
		
		//メイン武器
		modelWithWeapon[1] = CreateWeapon(mainWeapon);
		// The weapon is parented to the hand node and its local transform is reset, so it follows
		// that bone's pose and scale.
		if (modelWithWeapon[1] != null)
		{
			Transform modelWeaponNode = getMainWeaponNode(type,modelWithWeapon[0].transform);
			Transform creaetWeapon = modelWithWeapon[1].transform;
			creaetWeapon.parent = modelWeaponNode;
			creaetWeapon.localPosition = Vector3.zero;
			creaetWeapon.localScale = Vector3.one;
			creaetWeapon.localRotation = Quaternion.identity;
		}
		//サブ武器
		modelWithWeapon[2] = CreateWeapon(subWeapon);
		// The sub weapon goes on the opposite hand from the main weapon, chosen by
		// getSubWeaponNode.
		if (modelWithWeapon[2] != null)
		{
			Transform modelSubWeaponNode = getSubWeaponNode(type,modelWithWeapon[0].transform);
			Transform creaetSubWeapon = modelWithWeapon[2].transform;
			creaetSubWeapon.parent = modelSubWeaponNode;
			creaetSubWeapon.localPosition = Vector3.zero;
			creaetSubWeapon.localScale = Vector3.one;
			creaetSubWeapon.localRotation = Quaternion.identity;
		}
		return modelWithWeapon;
	}
	
	//武器ノード取得
	public static Transform getMainWeaponNode(eCharaType type , Transform trans)
	{
		// The "$" anchors the match to the end of the name and case is ignored, so a bone named
		// "Bip_R_Weapon_Pos" matches "r_weapon_pos$". The main weapon goes on the right hand for
		// PLAYER and on the left for any other type.
		string main_str = type == eCharaType.PLAYER ? "r_weapon_pos$" : "l_weapon_pos$";
		Transform modelWeaponNode = getNodeFromName(main_str,trans);
		return modelWeaponNode ?? trans;	// a model without weapon bones holds it at its root
	}
	public static Transform getSubWeaponNode(eCharaType type , Transform trans)
	{
		// This is the reverse of getMainWeaponNode: left for PLAYER, right otherwise.
		string main_str = type == eCharaType.PLAYER ? "l_weapon_pos$" : "r_weapon_pos$";
		Transform modelWeaponNode = getNodeFromName(main_str,trans);
		return modelWeaponNode ?? trans;	// a model without weapon bones holds it at its root
	}
	//まさに再帰
	public static Transform getNodeFromName(string match_str , Transform trans)
	{
		// Searches depth-first, checking a node before its children and the children in index
		// order. It returns the first match, or null if nothing in the subtree matches.
		Transform ret_trans = null;
		bool m =System.Text.RegularExpressions.Regex.IsMatch(trans.name,match_str,System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		if( m ) {
			ret_trans = trans;
		}
		if (ret_trans == null)
		{
			int childCount;
			childCount = trans.GetChildCount();
			for (int Index = 0; Index < childCount; Index++)
			{
				Transform child = trans.GetChild(Index);
				ret_trans = getNodeFromName(match_str,child);
				if (ret_trans != null)
				{
					break;
				}
			}
		}
		return ret_trans;
	}
	public static void setAnimations(charaParameter chara, eCharaType type, Animation bodyanim ) {
		// Registers clips under eCharaMotionState names using the same paths and prefixed names
		// that LoadCharacter requested.
		CharaMotionList motList = DataManager.motionlist.Get(chara.motionid);
		DebugUtils.Assert(motList != null,"[CharacterFactory] Motion List Not Found -> MotionID:"+chara.motionid+":"+chara.model_name);
		// AlwaysAnimate keeps the Animation playing even when the renderers are off-screen.
		bodyanim.cullingType = AnimationCullingType.AlwaysAnimate;
		//------条件付き
		string motionpath = "Bundle/Motion/" + motList._boneType + (type == eCharaType.PLAYER ? "_r" : "_l");
		string header = type == eCharaType.PLAYER ? "r_" : "l_";
		SetAnimation(bodyanim, motionpath, header + motList._wait, eCharaMotionState.MotionWait.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._waitWarn, eCharaMotionState.MotionWaitWarn.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._walk, eCharaMotionState.MotionWalk.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._walkWarn, eCharaMotionState.MotionWalkWarn.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._atk, eCharaMotionState.MotionAttack.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._atk2, eCharaMotionState.MotionSpAttack.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._shot, eCharaMotionState.MotionShot.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._shot2, eCharaMotionState.MotionSpShot.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._guard, eCharaMotionState.MotionGuard.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._stun, eCharaMotionState.MotionStun.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._collision, eCharaMotionState.MotionColliHit.ToString()); // クリフトが個別指定することがあるため
		SetAnimation(bodyanim, motionpath, header + motList._dmg_s, eCharaMotionState.MotionDamageS.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._dmg_l, eCharaMotionState.MotionDamageL.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._death, eCharaMotionState.MotionDead.ToString());
		SetAnimation(bodyanim, motionpath, header + motList._win, eCharaMotionState.MotionWin.ToString());
		// MotionSkill is always registered; an empty spmotname ends up with the dummy clip.
		SetAnimation(bodyanim, motionpath, header + chara.spmotname, eCharaMotionState.MotionSkill.ToString());
		if (chara.chargemotion != null && chara.chargemotion != string.Empty)
		{
			SetAnimation(bodyanim, motionpath, header + chara.chargemotion, eCharaMotionState.MotionSkillAccumulate.ToString());
		}
		
		// ドラゴンの場合は特殊動作ファイルを読む
		if (chara.movetype == 8)
		{
			string path = "Bundle/Motion/dragon" + (type == eCharaType.PLAYER ? "_r" : "_l");
			for (int i = 0; i < 6; ++i)
			{
				// Dragon clips are registered under the enum name itself, without the prefix,
				// while the file name keeps the prefix.
				string key = ((BOSS_ATK_TYPE)i).ToString();
				SetAnimation(bodyanim, path, header + key, key);
			}
		}

		// Only the current facing's boss clips are registered here, unlike the two passes
		// LoadCharacter makes for players.
		string bossPath   = "Bundle/Motion/" + motList._boneType + (type == eCharaType.PLAYER ? "_r" : "_l");
		string motionHeader = type == eCharaType.PLAYER ? "r_" : "l_";
		setAnimations_sub_Boss2LoadMotion_pattern(bodyanim, bossPath, motionHeader, chara.pattern0);
		setAnimations_sub_Boss2LoadMotion_pattern(bodyanim, bossPath, motionHeader, chara.pattern1);
		setAnimations_sub_Boss2LoadMotion_pattern(bodyanim, bossPath, motionHeader, chara.pattern2);
		setAnimations_sub_Boss2LoadMotion_pattern(bodyanim, bossPath, motionHeader, chara.pattern3);
		setAnimations_sub_Boss2LoadMotion_pattern(bodyanim, bossPath, motionHeader, chara.pattern4);
		setAnimations_sub_Boss2LoadMotion_pattern(bodyanim, bossPath, motionHeader, chara.pattern5);
		setAnimations_sub_Boss2LoadMotion_pattern(bodyanim, bossPath, motionHeader, chara.pattern6);
		setAnimations_sub_Boss2LoadMotion_pattern(bodyanim, bossPath, motionHeader, chara.pattern7);
		setAnimations_sub_Boss2LoadMotion_pattern(bodyanim, bossPath, motionHeader, chara.pattern8);
	}

	private static void setAnimations_sub_Boss2LoadMotion_pattern(Animation bodyanim, string bossPath, string motionHeader, int pattern)
	{
		// Pattern 0, or an unknown pattern, registers nothing; otherwise each of the seven skill
		// slots is expanded.
		if (pattern == 0)
		{
			return;
		}

		BattleBossPattern bpat = DataManager.bossparameter.getBossPattern(pattern);
		if (bpat == null)
		{
			return;
		}
		setAnimations_sub_Boss2LoadMotion_skill(bodyanim, bossPath, motionHeader, bpat.skillid0);
		setAnimations_sub_Boss2LoadMotion_skill(bodyanim, bossPath, motionHeader, bpat.skillid1);
		setAnimations_sub_Boss2LoadMotion_skill(bodyanim, bossPath, motionHeader, bpat.skillid2);
		setAnimations_sub_Boss2LoadMotion_skill(bodyanim, bossPath, motionHeader, bpat.skillid3);
		setAnimations_sub_Boss2LoadMotion_skill(bodyanim, bossPath, motionHeader, bpat.skillid4);
		setAnimations_sub_Boss2LoadMotion_skill(bodyanim, bossPath, motionHeader, bpat.skillid5);
		setAnimations_sub_Boss2LoadMotion_skill(bodyanim, bossPath, motionHeader, bpat.skillid6);
	}
	private static void setAnimations_sub_Boss2LoadMotion_skill(Animation bodyanim, string bossPath, string motionHeader, int skill)
	{
		if (skill == 0)
		{
			return;
		}

		// Skill 0, or an unknown boss skill, registers nothing.
		BattleBossSkill skillParam = DataManager.bossparameter.getBosSkill(skill);
		if (skillParam == null)
		{
			return;
		}
		string spmotname = skillParam.spmotname;
		string chargemot = skillParam.chargemotion;
		if(spmotname != null && spmotname != string.Empty ) {
			// Names are built from the boss skill id. For example, skill 305 registers
			// "ExSkill305" and, if it has a charge motion, "ExCharge305".
			SetAnimation(bodyanim, bossPath, motionHeader + spmotname, "ExSkill" + skill);
		}
		if(chargemot != null && chargemot != string.Empty ) {
			SetAnimation(bodyanim, bossPath, motionHeader + chargemot, "ExCharge" + skill);
		}
	}
	
	//交換武器モデル生成
	public static GameObject CreateWeapon(int weaponid)
	{
		// Returns null for an unknown weapon id, and callers check for that.
		weaponParameter wp = DataManager.weapon.get(weaponid);
		if (wp != null)
		{
			GameObject temp;
			temp = (GameObject)AssetBundleManager.Get().GetObject(typeof(GameObject), wp.model);
			// Only Renderers on the template's root object are changed. Shadows are turned off on
			// the shared template before copying, so this copy and later copies inherit the
			// setting.
			Renderer[] r = temp.GetComponents<Renderer>();
			if (r != null) {
				foreach( Renderer i in r ) {
					i.castShadows = false;
					i.receiveShadows = false;
				}
			}
			return (GameObject)Instantiate(temp);
		}
		return null;
	}
	
	//キャラを作成するための関数
	public static GameObject CreateCharacterByParam(eCharaType type, BattleParam param, string name, int x, int z)
	{
		// Converts grid cell (x, z) to the world position used for spawning and as the first move
		// target.
		Vector3 start = GroundManager.GetPos(x, z);
	
		//キャラプレハブ生成
		GameObject result = Instantiate( BattleManager.Get()._CharaPrefab, start, Quaternion.identity ) as GameObject;
		result.name = name;
		NGUITools.AddChild( result ).name = "Scope";	// the prefab's scope under the character
	
		CharaBehavior behavior = result.AddComponent<CharaBehavior>();
		behavior._type = type;
		behavior._startPos = start;
		behavior._moveTarget = start;
		behavior._param = param;
	
		// The model is created only after the behaviour exists, so its transforms can be stored on
		// the behaviour.
		GameObject[] modelWithWeapon = CreateCharacter(type, param.cid, param.weaponID); // body_node, weapon, sub_weapon 
		behavior._bodyTransform = modelWithWeapon[0].transform;
		behavior._weaponTransform1 = modelWithWeapon[1] != null ? modelWithWeapon[1].transform : null; // 右手用ノードがあるかもしれない
		behavior._weaponTransform2 = modelWithWeapon[2] != null ? modelWithWeapon[2].transform : null; // 左手用ノードがあるかもしれない
		modelWithWeapon[0].name = "cha_body";
		behavior._bodyTransform.parent = result.transform;
		// Normal characters use the standard offset; bosses override it just below.
		behavior._bodyTransform.localPosition = GroundManager.GetOffsetChara();

		if (param.moveType == MOVE_TYPE.BOSS ||
		    param.moveType == MOVE_TYPE.BOSS2)
		{
			behavior._bodyTransform.localPosition =  GroundManager.GetOffsetBoss();
			// Finds the child by the name "Scope" given when it was added, so that name must stay
			// in step.
			Transform pos = result.transform.FindChild("Scope");
			pos.localPosition = new Vector3(-0.4f, 0.002f, -1.05f);
			pos.localScale = new Vector3(4.9f, 0f, 1.2f);
		}
	
		behavior.charaAnim = modelWithWeapon[0].animation;
		behavior._animPhisics = true;
	
		CharaMotionList motList = DataManager.motionlist.Get(param.getCharaParameter().motionid);
		CharaMotionEvent motionevent = modelWithWeapon[0].AddComponent<CharaMotionEvent>();
		// The motion-event component needs the behaviour and the bone type of the character's
		// motion list.
		motionevent.Initialize(behavior, motList._boneType);
		
		CharaMaterial charamat = modelWithWeapon[0].AddComponent<CharaMaterial>();
		behavior._charaMat = charamat;
		
		// The material component is set up for this side's facing before the collider reads its
		// bounds.
		charamat.InitDirection(type);
	
		modelWithWeapon[0].tag = "Character";
		if (type == eCharaType.PLAYER)
		{
			// Only players are moved to the "Player" layer; other characters keep the model's own
			// layer.
			modelWithWeapon[0].layer = LayerMask.NameToLayer("Player");
		}

		SphereCollider collider1 = modelWithWeapon[0].AddComponent<SphereCollider>();
		collider1.isTrigger = true;

		float sizeRadius;
		// The collider sits on the scaled body, so the radius is divided by its scale. For
		// example, a bounds radius of 1.5 with a modelscale of 0.5 gives 3 in local units, and the
		// center is raised by the same amount so the sphere rests on the body's origin.
		sizeRadius = charamat.GetBoundsRadius() / behavior._bodyTransform.localScale.y;
		collider1.center = new Vector3(0, sizeRadius, 0);
		collider1.radius = sizeRadius ;
	
		// Rotate works in local space by default, so the order matters. The 45° tilt comes first,
		// then a turn of 225° about the tilted Y for players or 135° for others.
		behavior._bodyTransform.Rotate(new Vector3(45, 0, 0));
		behavior._bodyTransform.Rotate(new Vector3(0, type == eCharaType.PLAYER ? 225 : 135, 0)); // 動作的には 270 度足す必要あり。不具合回避の為に +45 してある
		// Initialize runs last, after every field, component and transform above has been set.
		behavior.Initialize();
	
		return result;
	}

	/// <summary>
	/// Each failed check logs an error and, except for spmotname, writes a fallback into cp, so the
	/// object passed in is changed. Returns false if any check failed.
	/// </summary>
	public static bool CheckValidate( charaParameter cp )
	{
		bool ret = true;
	
		// A jobtype of 6 or more becomes 0, and an inihp of zero or less becomes 1.
		if( cp.jobtype >= 6 ) {
			DebugUtils.LogError("[charaParameter("+cp.cid+":"+cp.name+")] : JobType Error.");
			ret = false;
			cp.jobtype = 0;
		}
	
		if( cp.inihp <= 0 ) {
			DebugUtils.LogError("[charaParameter("+cp.cid+":"+cp.name+")] : InitHP Error.");
			ret = false;
			cp.inihp = 1;
		}
	
	
		// A first skill id of 49 or more becomes -1. Later slots whose id has no skill entry
		// become 0.
		if( cp.skillid[0] >= 49 ) {
			DebugUtils.LogError("[charaParameter("+cp.cid+":"+cp.name+")] : SkillID Error.");
			ret = false;
			cp.skillid[0] = -1;
		}
		for( int i=1 ; i<cp.skillid.Length ; i++ ) {
			skillParameter skill = DataManager.skill.get(cp.skillid[i]);
			if( skill == null ) {
				DebugUtils.LogError("[charaParameter("+cp.cid+":"+cp.name+")] : SkillID["+cp.skillid[i]+"] Error.");
				cp.skillid[i] = 0;
				ret = false;
			}
		}
	
		bool check = false;
		eCharaType type = cp.IsPlayer()?eCharaType.PLAYER:eCharaType.ENEMY;
		// The behaviour is valid if any entry matches the character's side, movetype and
		// battletype. The loop does not stop early, so the whole array is always checked.
		foreach( sBehaviorMode mode in Constants._BehaviorModeArray ) {
			if( mode._charaType == type && (int)mode._moveType == cp.movetype && (int)mode._battleType == cp.battletype ) {
				check = true;
			}
		}
		if( check == false ) {
			DebugUtils.LogError("[charaParameter("+cp.cid+":"+cp.name+")] : Behavior Error. eCharaType:"+type.ToString()+" MOVE_TYPE:"+((MOVE_TYPE)cp.movetype).ToString()+" BATTLE_TYPE:"+((BATTLE_TYPE)cp.battletype).ToString());
			// Fallback behaviour: movetype 0 for players, 1 otherwise, and battletype 1 in both
			// cases.
			cp.movetype = (type == eCharaType.PLAYER) ? 0 : 1;
			cp.battletype = 1;
			ret = false;
		}
	
		CharaMotionList motList = DataManager.motionlist.Get(cp.motionid);
		if( motList == null ) {
			DebugUtils.LogError("[charaParameter("+cp.cid+":"+cp.name+")] : MotionID Error. motion id:"+cp.motionid);
			cp.motionid = 1;
			ret = false;
		}
	
		// An empty special-motion name is only logged and left as it is. A null name does not
		// trigger this check.
		if( cp.spmotname == string.Empty ) {
			DebugUtils.LogError("[charaParameter("+cp.cid+")] : SpMotionName Error.");
			ret = false;
		}
	
		return ret;
	}
}
