/*
 * Plays the character-quest clear sequence. It shows a character portrait animation and a row of
 * up to three jewels for the character's quests, with the jewel for the quest just cleared filling
 * in. Then a localized clear logo plays, and when the quest unlocks a skill, a skill banner pauses
 * for a touch. SetClearEffect must run first: it builds the jewels and the logo, then starts the
 * effect either at once or after a coroutine loads the portrait from an asset bundle. Update then
 * advances a state machine from In through Effect and Clear to Done, passing through SpSkill when
 * a skill was appended, and callers poll IsEffectDone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelCharaQuestClear : MonoBehaviour {

	public Animation			_effectAnim;
	public UITexture			_charaTex;
	/// <summary>
	/// Jewel anchors for exactly two quests; _nullClearIcon3 holds the anchors for three quests,
	/// and its middle one is used for a single quest.
	/// </summary>
	public GameObject[]			_nullClearIcon2;
	public GameObject[]			_nullClearIcon3;
	public UILabel				_questTitle;
	public UILabel				_abilityInfo;
	public UISprite				_backgroundBar;
	public UISprite				_leftBG;
	public UISprite				_rightBG;

	int							_charaID;
	/// <summary>
	/// One icon per collected quest, in episode order; _targetIdx indexes the icon of the quest
	/// just cleared.
	/// </summary>
	ClearJemIcon[]				_jemIcons;
	int							_targetIdx;
	GameObject					_clearEffect;
	Animation					_clearAnim;
	/// <summary>
	/// Starts at Max, which Update ignores, so nothing animates until StartEffect sets In.
	/// </summary>
	ClearAnimState				_state;
	bool						_appendSkill;
	bool						_suspendSkillEffect;
	/// <summary>
	/// Shared by two states: a countdown before the logo in Effect, and the time the skill clip has
	/// run in SpSkill, which SkipEffect reads.
	/// </summary>
	float						_counter;

	enum ClearAnimState {
		Play			= 0,
		In				= 1,
		Effect			= 2,
		Out				= 3,
		Clear			= 4,
		SpSkill			= 5,
		SpSkillOut		= 6,
		Done			= 7,
		Max				= 8,
	}

	//-----------------------
	// MonoBehaviour methods
	//-----------------------
	void Awake()
	{
		_effectAnim.gameObject.SetActive(false);
		// the jewel places, as the prefab held them
		for (int i = _nullClearIcon2.Length; i < 2; i++) {
			// Each new slot gets an empty child, so later indexing up to [1], or [2] for the
			// three-slot array, stays in range.
			System.Array.Resize(ref _nullClearIcon2, i + 1);
			_nullClearIcon2[i] = NGUITools.AddChild(gameObject);
			_nullClearIcon2[i].name = "_nullClearIcon2_" + i;
		}
		for (int i = _nullClearIcon3.Length; i < 3; i++) {
			System.Array.Resize(ref _nullClearIcon3, i + 1);
			_nullClearIcon3[i] = NGUITools.AddChild(gameObject);
			_nullClearIcon3[i].name = "_nullClearIcon3_" + i;
		}
		_clearEffect			= null;
		_clearAnim				= null;
		_jemIcons				= null;
		_targetIdx				= 0;
		_charaID				= 0;
		_state					= ClearAnimState.Max;
		_appendSkill			= false;
		_suspendSkillEffect		= false;
		_counter				= 0.0f;
	}


	void Update()
	{
		switch (_state) {
		case ClearAnimState.Play:
			break;

		case ClearAnimState.In:
			// Once the portrait intro clip ends, the logo is held back by a 0.8 second countdown.
			if (!_effectAnim.IsPlaying("Clear_Chr01")) {
				_state			= ClearAnimState.Effect;
				_counter		= 0.8f;
			}
			break;

		case ClearAnimState.Effect:
			// The countdown only runs after the target jewel reports its fill effect done, so the
			// logo appears about 0.8 s after the fill finishes, not after the intro.
			if (_jemIcons[_targetIdx].isEffectDone()) {
				if (_counter <= 0.0f) {
					_clearEffect.gameObject.SetActive(true);

					// When the logo carries PanelDefeatBonus, the clip for the current language is
					// used; SetClearEffect padded animObj so that index exists.
					PanelDefeatBonus defeatBonus = _clearEffect.GetComponent<PanelDefeatBonus>();
					if (defeatBonus != null) {
						_clearAnim			= defeatBonus.animObj[(int)Text.Language].animation;
					}
					_clearAnim.Play();

					_state				= ClearAnimState.Clear;
				}

				_counter				-= Time.deltaTime;
			}		
			break;

		case ClearAnimState.Clear:
			// After the logo clip ends, a skill unlock starts the skill clip with a jingle and
			// resets the timer; otherwise the panel is done.
			if (!_clearAnim.isPlaying) {
				_clearEffect.SetActive(false);
				if (_appendSkill) {
					_effectAnim.Play("Clear_Chr_Skill");
					SoundManager.GetSePlayer().PlaySE("JINGLE_LEVEL_UP");
					_suspendSkillEffect	= false;
					_counter			= 0.0f;

					_state				= ClearAnimState.SpSkill;
				}
				else {
					_state				= ClearAnimState.Done;
				}
			}
			break;

		case ClearAnimState.SpSkill:
			if (!_suspendSkillEffect) {
				AnimationState animeState = _effectAnim["Clear_Chr_Skill"];
				// At 3.5 s the clip is stopped and its pose at 3.5 s sampled, so it holds still
				// while the touch prompt shows; SkipEffect resumes it from there.
				if (animeState.time >= 3.5f) {
					_effectAnim.Stop();
				
					_effectAnim.gameObject.SampleAnimation(_effectAnim.GetClip("Clear_Chr_Skill"), 3.5f);		
					_suspendSkillEffect = true;
				
					SequenceManager.ShowTouchPlease(true);
				}
				else {
					// Counts time so that SkipEffect ignores taps during the first 0.5 s of the
					// clip.
					_counter			+= Time.deltaTime;
				}
			}
			break;

		case ClearAnimState.SpSkillOut:
			// Waits for the resumed clip to play from 3.5 s to its end.
			if (!_effectAnim.IsPlaying("Clear_Chr_Skill")) {
				_effectAnim.Stop();
				_state					= ClearAnimState.Done;
			}
			break;
		}
	}


	//------
	// Api
	//------
	public void SetClearEffect(int charaID, Texture2D charaTex, QuestDigest digest)
	{
		_charaID				= charaID;

		// Takes the character's episodes in order and collects their quest IDs until three are
		// gathered; max ends as the jewel count. For example, episodes with quests {101,102} and
		// {103,104} give 101, 102, 103, and clearing 103 sets _targetIdx to 2.
		int max					= 0;
		int[] quests			= new int[3];
		int questId				= digest.quest_id;
		_targetIdx				= 0;
		
		EpisodeInfo[] episode	= DataManager.episode.getCharaEpisode(charaID);
		if (episode != null) {
			foreach (var epi in episode) {
				if (max >= 3) {
					break;
				}
				int[] quest	= epi.quest;
				if (quest == null) {
					continue;
				}
				for (int idx = 0; idx < quest.Length; idx++) {
					if (max >= 3) {
						break;
					}
					if (quest[idx] == digest.quest_id) {
						_targetIdx			= max;
						_questTitle.text	= epi.name;
						// The bar only widens. A title measuring 300 gives 300/2 + 50 = 200, so a
						// bar scaled below 200 becomes 200 and the side pieces move to -100 and
						// +100.
						float width			= PanelCommonDialog.GetMaxTxtWidth(_questTitle, _questTitle.text) / 2.0f;
						width				+= 50;
						if ( width > _backgroundBar.transform.localScale.x ) {
							Vector3 barPos			= _backgroundBar.transform.localScale;
							barPos.x				= width;
							_backgroundBar.transform.localScale	= barPos;

							barPos					= _leftBG.transform.localPosition;
							barPos.x				= -( width / 2f );
							_leftBG.transform.localPosition		= barPos;
							barPos					= _rightBG.transform.localPosition;
							barPos.x				= ( width / 2f );
							_rightBG.transform.localPosition	= barPos;
						}
					}
					// The target quest is stored too, so indices into quests match the jewel
					// indices.
					quests[max]		= quest[idx];
					max++;
				}
			}
		}

		_jemIcons					= new ClearJemIcon[max];
		GameObject obj				= null;
		string prefabName			= "2D/Prefab/Event/ClearJem";
		// A single jewel goes in the middle three-slot anchor, two jewels use the two-slot
		// anchors, and any other count uses all three three-slot anchors.
		if (max == 1) {
			obj						= NGUITools.AddChild(_nullClearIcon3[1], Resources.Load(prefabName) as GameObject);
			_jemIcons[0]			= obj.GetComponent<ClearJemIcon>();
		}
		else if (max == 2) {
			for (int idx = 0; idx < 2; idx++) {
				obj					= NGUITools.AddChild(_nullClearIcon2[idx], Resources.Load(prefabName) as GameObject);
			_jemIcons[idx]			= obj.GetComponent<ClearJemIcon>();
			}
		}
		else {
			for (int idx = 0; idx < 3; idx++) {
				obj					= NGUITools.AddChild(_nullClearIcon3[idx], Resources.Load(prefabName) as GameObject);
				_jemIcons[idx]			= obj.GetComponent<ClearJemIcon>();
			}
		}


		// One jewel sits at UpMiddle. With more, the first is DownLeft; the second is DownRight
		// for two jewels, or the next enum values in turn for three.
		int jemPos					= (int)ClearJemIcon.JemPosType.UpMiddle;
		if (max > 1) {
			jemPos				= (int)ClearJemIcon.JemPosType.DownLeft;
		}

		bool isCleared				= false;
		for (int idx = 0; idx < max; idx++) {
			if (idx > 0) {
				if (max == 2) {
					jemPos			= (int)ClearJemIcon.JemPosType.DownRight;
				}
				else {
					jemPos++;
				}
			}
			// The target jewel gets the Target state, which StartEffect fills; the others show
			// Filled or Empty from the saved clear status.
			if (idx == _targetIdx) {
				_jemIcons[idx].Initialize(ClearJemIcon.IconState.Target, (ClearJemIcon.JemPosType)jemPos);
			}
			else {
				isCleared			= DataManager.quest.isCleared(quests[idx]);
				if (isCleared) {
					_jemIcons[idx].Initialize(ClearJemIcon.IconState.Filled, (ClearJemIcon.JemPosType)jemPos);
				}
				else {
					_jemIcons[idx].Initialize(ClearJemIcon.IconState.Empty, (ClearJemIcon.JemPosType)jemPos);
				}
			}
		}

		_appendSkill				= false;
		// Applies only when the appended skill belongs to this character. The generic label gives
		// way to one naming the skill only when the index is within the skill list, the skill ID
		// is positive and the skill is found.
		if ((digest.append_skill != null) && (charaID == digest.append_skill.cid)) {
			_appendSkill			= true;
			string labelText		= Text.Get("PanelCharaQuestClear_646");

			charaParameter ch		= DataManager.chara.get(charaID);
			int skill_idx			= digest.append_skill.idx;
			if ((skill_idx >= 0) && (skill_idx < ch.skillid.Length)) {
				int skill_id		= ch.skillid[skill_idx];
				if (skill_id > 0) {
					skillParameter sk = DataManager.skill.get(skill_id);
					if (sk != null) {
				 		// Removes the two-character sequence backslash-n from the name, not a real
				 		// newline.
				 		string skill_name = sk.name.Replace("\\n", string.Empty);
						labelText	= Text.Get("Quest_Clear_AbilityUnlock").Replace("<ability_name>", skill_name);
					}
				}
			}
			_abilityInfo.text		= labelText;
		}

		// The logo is created hidden at z -2; the Effect state shows and plays it.
		_clearEffect				= NGUITools.AddChild(gameObject, Resources.Load("2D/Prefab/Common/Clear_Logo") as GameObject);
		PanelDefeatBonus logo		= _clearEffect.GetComponent<PanelDefeatBonus>();
		// the logo of each language, as the prefab held them
		for (int i = logo.animObj.Length; i <= (int)Text.Language; i++) {
			System.Array.Resize(ref logo.animObj, i + 1);
			logo.animObj[i] = NGUITools.AddChild(_clearEffect);
			logo.animObj[i].name = "Logo_" + i;
			logo.animObj[i].AddComponent<Animation>();
		}
		Vector3 pos					= _clearEffect.transform.localPosition;
		pos.z						= -2.0f;
		_clearEffect.transform.localPosition	= pos;
		_clearEffect.SetActive(false);
		
		_charaTex.enabled			= false;
		// A caller's texture is used unless it is the dummy portrait. Otherwise the portrait is
		// requested from the bundle (ID 42 gives cha_2d_whole_00042), and the coroutine starts the
		// effect.
		if ((charaTex != null) && (charaTex.name != "cha_2d_whole_dummy")) {
			_charaTex.mainTexture	= charaTex;
			_charaTex.enabled		= true;

			StartEffect();
		}
		else {
			string bundleName		= "Bundle/Trimmed_Whole";
			string tex_name			= string.Format("cha_2d_whole_{0:D5}", charaID);
			AssetBundleManager.Get().LoadRequest(typeof(Texture2D), bundleName, tex_name);

			StartCoroutine("LoadCharaTexture", tex_name);
		}
	}


	/// <summary>
	/// Read by SeqEvent once IsEffectDone is true, to decide whether to show the character info.
	/// </summary>
	public bool IsAppendSkillOpen()
	{
		return _appendSkill;
	}


	public int GetCharaID()
	{
		return _charaID;
	}


	public bool IsEffectDone()
	{
		return (_state == ClearAnimState.Done);
	}


	//----------------------
	// Local Functions
	//----------------------
	void StartEffect()
	{
		// Needs _jemIcons from SetClearEffect, because it starts the target jewel's fill together
		// with the intro clip.
		_effectAnim.gameObject.SetActive(true);
		_effectAnim.Play("Clear_Chr01");
		_jemIcons[_targetIdx].SetFillEffect();
		_state					= ClearAnimState.In;
		SequenceManager.FinishTransition();
	}


	void SkipEffect()
	{
		// Taps only matter during the skill banner. While the clip is held at 3.5 s, a tap hides
		// the prompt and lets the clip play on under SpSkillOut. Before that, a tap after 0.5 s
		// jumps straight to the held pose.
		if (_state != ClearAnimState.SpSkill) {
			return;
		}
		if (_suspendSkillEffect) {
			SequenceManager.ShowTouchPlease(false);
			_effectAnim.Play("Clear_Chr_Skill");
			_effectAnim["Clear_Chr_Skill"].time = 3.5f;
			_state				= ClearAnimState.SpSkillOut;
		}
		else if (_counter > 0.5f) {
				_effectAnim.Stop();
				_effectAnim.gameObject.SampleAnimation(_effectAnim.GetClip("Clear_Chr_Skill"), 3.5f);		
				_suspendSkillEffect = true;
				
				SequenceManager.ShowTouchPlease(true);
		}
	}


	//-------------------
	// Coroutein methods
	//-------------------
	IEnumerator LoadCharaTexture(string texName)
	{
		Texture2D tex			= null;
		// Checks the bundle cache once per frame and keeps waiting as long as the texture is null.
		do {
			tex					= AssetBundleManager.Get().GetObject(typeof(Texture2D), texName) as Texture2D;
			yield return null;
		} while(tex == null);

		_charaTex.mainTexture	= tex;
		
		_charaTex.enabled		= true;

		// One frame passes with the texture shown before the effect starts.
		yield return null;

		StartEffect();

		yield return null;
	}

}
