/*
 * Shows a confirmation panel listing the chosen party as BattleEntryButton icons and passes the
 * player's choice back to the sequence object. Initialize builds the icons, pads the list to ten
 * and plays the bring-in tween. Input is turned on only when that tween finishes forward. Decide
 * or Cancel turns input off again and sends a message to the sequence object, and Cancel also
 * plays the tween in reverse so that the panel destroys itself when it ends.
 */
using UnityEngine;
public class PanelGauntletConfirm : MonoBehaviour {

    [SerializeField]
    private UIGrid _gridObject = null;
    [SerializeField]
    private UITweener _tweener = null;
    [SerializeField]
    private UIButton _confirmButton = null;
    [SerializeField]
    private UIButton _cancelButton = null;

    // Private variable
    private GameObject _seqObj;

    // Entry point
    public void Initialize(GameObject seqObj, PartyManager.MemberData[] cardList)
    {
        // Members without card info get an empty button; count includes every member, so more than
        // ten members means no padding.
        int count = 0;
        foreach (PartyManager.MemberData member in cardList)
        {
            GameObject loadObj = (GameObject)NGUITools.AddChild(_gridObject.gameObject, Resources.Load("2D/Prefab/PVP/BattleEntryButton") as GameObject);
            BattleEntryButton button = loadObj.GetComponent<BattleEntryButton>();
            if (button == null) continue;
            if (member._cardInfo != null)
                button.Initialize(member._cardInfo, gameObject, false);
            else
                button.Initialize();
            ++count;
        }
        for (; count < 10; ++count)
        {
            GameObject loadObj = (GameObject)NGUITools.AddChild(_gridObject.gameObject, Resources.Load("2D/Prefab/PVP/BattleEntryButton") as GameObject);
            BattleEntryButton button = loadObj.GetComponent<BattleEntryButton>();
            if (button == null) continue;
            button.Initialize();
        }
        // Buttons stay in whatever state they start in until TweenEventReceiver sees the forward
        // finish and calls EnableInput(true).
        _tweener.Play(true);

        _seqObj = seqObj;
    }

    // Common private function
    private void EnableInput(bool enable)
    {
        _confirmButton.isEnabled = enable;
        _cancelButton.isEnabled = enable;
    }

    // Decide
    private void OnClickDecide()
    {
        SoundManager.GetSePlayer().PlaySE("SE_FIX");
        EnableInput(false);
        // Input stays off, so a second tap can't send ConfirmSetParty again.
        _seqObj.SendMessage("ConfirmSetParty");
    }

    // Cancel
    private void OnClickCancel()
    {
        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
        EnableInput(false);
        _tweener.Play(false);
        _seqObj.SendMessage("SetPartyCancel");
    }

    // command from outside
    private void TweenEventReceiver()
    {
        // Finished on dismiss
        if (_tweener.direction != AnimationOrTween.Direction.Forward)
        {
            // The reverse tween from OnClickCancel has ended, so the panel removes itself.
            Destroy(gameObject);
        }
        else
        {
            EnableInput(true);
        }
    }

}
