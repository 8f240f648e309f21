/*
 * Fills and sizes a skill info popup and drives the tween that shows and hides it.
 * InitAbilityDetail writes the skill title, then either the skill description (active) or the
 * quest that unlocks it (inactive), and stretches _base vertically to fit the text. Toggle,
 * IsWindowOpen and TweenEnd share the tweener: Toggle reactivates its object, and TweenEnd
 * deactivates it after a reverse play. _currentSkillID and _isActive record the last content
 * shown, so repeated calls for the same active skill skip the rebuild.
 */
using UnityEngine;

public class CharaInfoSub : MonoBehaviour
{
    public UITweener _tweener;
    public Transform _base;
    public UILabel _txtInfoTitle;
    public UILabel _txtInfoTop;

    int _currentSkillID;
    bool _isActive;

    	readonly float _windowHeightS = 195;

    void Awake()
    {
        // Playing in reverse first leaves the tween direction not Forward, so IsWindowOpen reports
        // closed until Toggle runs.
        _tweener.Play(false);
        // -1 marks that no skill has been shown yet.
        _currentSkillID = -1;
        _isActive = false;
    }

    void Update()
    {

    }

    public void InitAbilityDetail(skillParameter skill, QuestDigest requirement, bool isActive)
    {
        gameObject.SetActive(true);

        // Skips the rebuild only when the skill is active now, was active last time and has the
        // same id; inactive views always rebuild.
        if (isActive && _isActive && _currentSkillID == skill.skillid)
            return;

        // Removes literal backslash-n sequences so the title fits one shrink-to-fit line.
        string tmpText = skill.name.Replace("\\n", string.Empty);
        _txtInfoTitle.text = tmpText;
        _txtInfoTitle.multiLine = false;
        _txtInfoTitle.shrinkToFit = true;
        Vector3 localpos = _txtInfoTitle.transform.localPosition;
        localpos.z = -100;
        _txtInfoTitle.transform.localPosition = localpos;

        Vector3 currentScale = _base.localScale;

        if (!isActive)
        {
            tmpText = string.Empty;
            // With no requirement or no matching episode, the text stays empty.
            if (requirement != null)
            {
                EpisodeDesc epDesc = null;
                if (DataManager.episode != null)
                    epDesc = DataManager.episode.getEpisodeDesc(requirement.quest_id);

                if (epDesc != null)
                {
                    tmpText = epDesc.name + ": " + NGUIFontColorTag.green + requirement.name + "[-]\n";
                    tmpText += Text.Get("CharaInfoSub_998");
                }
            }

            _txtInfoTop.text = tmpText;
            localpos = _txtInfoTop.transform.localPosition;
            localpos.z = -100;
            _txtInfoTop.transform.localPosition = localpos;
            currentScale.y = _windowHeightS;
        }
        else
        {
            _txtInfoTop.lineWidth = 360;
            tmpText = skill.text.Replace("\\n", "\n");
            _txtInfoTop.text = tmpText;
            string procText = _txtInfoTop.processedText;
            procText = StringExtensions.ReProcessText(procText);

            // If reprocessing changed the wrapped text, the label is widened by 0.7 of its x
            // scale, so an x scale of 20 gives 374, before the reprocessed text is shown.
            if(_txtInfoTop.processedText != procText)
            {
                _txtInfoTop.lineWidth += (int)(_txtInfoTop.transform.localScale.x * 0.7f);
                _txtInfoTop.text = procText;
            }
            string[] strings = procText.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            // Five non-empty lines with a y scale of 30 give 30 * 4 + 135 = 255; three or fewer
            // lines keep 195.
            if (strings.Length > 3)
            {
                // 3行越えたら、行数 * 1行の高さ
                currentScale.y = _txtInfoTop.transform.localScale.y * (strings.Length - 1) + 135f;
            }
            else
                currentScale.y = _windowHeightS;
        }

        _base.localScale = currentScale;

        // Stored after sizing, so the early return compares against the last finished layout.
        _currentSkillID = skill.skillid;
        _isActive = isActive;
    }

    public int GetCurrentSkillID()
    {
        return _currentSkillID;
    }

    public void Toggle()
    {
        if(!_tweener.gameObject.activeSelf)
        {
            _tweener.gameObject.SetActive(true);
        }

        _tweener.Toggle();
    }

    public bool IsWindowOpen()
    {
        // Counts as open only while the object is active and the tween is playing forward.
        return _tweener.gameObject.activeSelf && _tweener.direction == AnimationOrTween.Direction.Forward;
    }

    void TweenEnd()
    {
        if (_tweener.direction == AnimationOrTween.Direction.Forward)
        {
            // 開いた時の処理
        }
        else
        {
            // Hiding the object here is why Toggle has to reactivate it before playing.
            _tweener.gameObject.SetActive(false);
            // 閉じた時の処理
        }
    }
}
