/*
 * Shows the quest title card before a drama. SetTitle picks one type tag and the chapter line from
 * the quest digest, then plays the title animation and a sound. IsTitleDone becomes true half a
 * second after the animation stops. Awake poses the object at the clip's first frame and starts in
 * the done state, so Update is idle until SetTitle runs.
 */
using UnityEngine;
using System;

public class PanelEventTitle : MonoBehaviour {

	public UILabel				_txtChapter;
	public UILabel				_txtDramaTitle;

	/// <summary>
	/// Values match the indices of _questTypeTag, and SetTitle activates one of them.
	/// </summary>
	enum TagType {
		Chara		= 0,
		Champagin	= 1,
		Main		= 2,
		Quest		= 3,
		Event		= 4,
		Side		= 5,
		Max			= 6,
	}

	float						_counter;
	bool						_isDone;

	Animation					_titleAnim;

	public GameObject[]			_questTypeTag;

	//-------------
	// MonoBehaviour methods
	//-------------
	void Awake()
	{
		_isDone					= true;
		// A negative counter means the clip may still be playing; Update starts counting from 0
		// once it stops.
		_counter				= -1.0f;
		_titleAnim				= gameObject.animation;

		gameObject.SampleAnimation(_titleAnim.clip, 0.0f);
	}


	void Update()
	{
		if (_isDone) {
			return;
		}

		// Done is set 0.5 s after the title clip stops, whether it ended or SkipTitle stopped it.
		if (_counter < 0.0f) {
			if (!_titleAnim.isPlaying) {
				_counter		= 0.0f;
			}
		}
		else {
			_counter			+= Time.deltaTime;
			if (_counter > 0.5f) {
				_isDone			= true;
			}
		}
	}


	//----------
	// Api
	//----------
	public void SetTitle(QuestDigest digest)
	{
		QuestType type			= digest.type;

		TagType tagType			= TagType.Quest;
		string chapterName		= String.Empty;
		EpisodeDesc episode		= null;
		switch(type) {
		case QuestType.Chara:
			tagType				= TagType.Chara;
			episode				= DataManager.episode.getEpisodeDesc(digest.quest_id);
			chapterName			= episode.name;
			break;

		case QuestType.Campaign:
			tagType				= TagType.Champagin;
			episode				= DataManager.episode.getEpisodeDesc(digest.quest_id);		
			// step is zero-based, so step 0 shows the prefix followed by 1.
			chapterName			= Text.Get("MainMenuItem_1079") + (episode.step + 1);
			break;

		case QuestType.Main:
			tagType				= TagType.Main;
			episode				= DataManager.episode.getEpisodeDesc(digest.quest_id);	
			chapterName			= Text.Get("MainMenuItem_1079") + (episode.step + 1);
			break;

		case QuestType.Side:
			tagType				= TagType.Side;
			episode				= DataManager.episode.getEpisodeDesc(digest.quest_id);	
			chapterName			= Text.Get("MainMenuItem_1079") + (episode.step + 1);
			break;

		case QuestType.Event:
			// Event quests show the cover name only when it is playable; otherwise the chapter
			// line is empty.
			if (DataManager.cover.isPlayable) {
				chapterName		= DataManager.gameinfo.cover.name;
			}
			tagType				= TagType.Event;
			break;

		default:
			tagType				= TagType.Quest;
			break;
		}

		// Exactly the one matching tag stays active; quest types not listed get the Quest tag.
		for (int idx = 0; idx < _questTypeTag.Length; idx++) {
			if (idx == (int)tagType) {
				_questTypeTag[idx].SetActive(true);
			}
			else {
				_questTypeTag[idx].SetActive(false);
			}
		}

		_txtChapter.text		= chapterName;
		_txtDramaTitle.text		= digest.name;

		_isDone					= false;
		_counter				= -1.0f;
		_titleAnim.Play();

		SoundManager.GetSePlayer().PlaySE("SE_QUEST_TITLE");
	}


	public bool IsTitleDone()
	{
		return _isDone;
	}


	//------------
	// Local Functions
	//------------
	void SkipTitle()
	{
		// Poses the object at the clip's last frame, after which Update starts the 0.5 s
		// countdown.
		_titleAnim.Stop();
		gameObject.SampleAnimation(_titleAnim.clip, _titleAnim.clip.length);
	}

}
