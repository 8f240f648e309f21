/*
 * Shows the arena pre-battle panel for one challenger. Init finds the challenge_list entry whose
 * pos matches, fills the opponent and player team lists and names, and hides the map's exit
 * button. EnterBattle checks the attack party, blocks repeat presses, and sends the challenge to
 * the server. On success it builds both parties and card arrays and switches to the PVP sequence;
 * on failure it shows a message, refreshes the lobby and closes. Back destroys _Parent and shows
 * the exit button again. Init must run before EnterBattle, because the server callback reads
 * _challenger and _arenaLobby.
 */
using UnityEngine;

public class PanelArenaBattleEntry : MonoBehaviour {

    [SerializeField]
    ArenaTeamList _opponentTeam;
    [SerializeField]
    ArenaTeamList _playerTeam;
    [SerializeField]
    GameObject _Parent;
    [SerializeField]
    UILabel _playerName;
    [SerializeField]
    UILabel _oppName;

    GameObject _arenaLobby;
    daPlayerInfo _challenger;
    MapTextureManager _texManager;
    /// <summary>
    /// Set true just before the server request and cleared in every callback branch, so further
    /// EnterBattle calls return early while a request is pending.
    /// </summary>
    bool _battleLock = false;
    UIButton _btnExit = null;
    public void Init(int pos, MapTextureManager texManager, GameObject lobby) {
       	SeqMap	sm = GameObject.Find("SeqMap").GetComponent<SeqMap>();
        _btnExit = sm._btnExit;
			_btnExit.gameObject.SetActive(false);
        _texManager = texManager;
        _arenaLobby = lobby;
        if (_Parent.transform.parent == transform) { Destroy(_Parent); _Parent = transform.root.gameObject; }	// the prefab's root, which Back destroys

        // If arenaInfo is null or no entry matches pos, _challenger stays null: the opponent list
        // and name are left unset, and EnterBattle refuses to start.
        _challenger = null;
        if (DataManager.arenaInfo != null) {
            foreach (daPlayerInfo p in DataManager.arenaInfo.challenge_list) {
                if (pos == p.pos) {
                    _challenger = p;
                    DebugUtils.LogError("Challenger main Length: " + _challenger.party.main.Length);
                    break;
                }
            }
        }
        if (_challenger != null) {
            daParty party = new daParty();
            party.Initialize();
            // The copy loops expect the freshly initialized party's main and sub arrays to be at
            // least as long as the challenger's.
            for (int i = 0; i < _challenger.party.main.Length; ++i) {
                party.main[i] = _challenger.party.main[i];
            }
            for (int i = 0; i < _challenger.party.sub.Length; ++i) {
                party.sub[i] = _challenger.party.sub[i];
            }
            if (_opponentTeam != null) {
                _opponentTeam.Init(party, _texManager);
            }
            if (_oppName != null) {
                _oppName.text = _challenger.name;
            }
        }

        _playerTeam.Init(_texManager);
        _playerName.text = DataManager.user.player.name;
    }

	/**
	* @brief	Update
	* @date		2013/11/06 10:54	v1.0
	*/
	void Update()
	{
		// The Android back key closes the panel the same way Back does.
		if( SequenceManager.IsAndroidBack() )
		{
			Back();
		}
	}

    void Back() {
        GameObject.DestroyObject(_Parent);
		if( _btnExit != null )
			_btnExit.gameObject.SetActive(true);
    }

    void EnterBattle() {
        DebugUtils.Assert(_challenger != null, "Error: No challenger detected");
        // The Assert above only reports; this check is what actually stops a call with no
        // challenger or one made while a request is pending.
        if (_challenger == null || _battleLock) { return; }

        daParty.EPartyValid err =  DataManager.arenaInfo.attack_party.CheckValidTeam();
        // An invalid attack party shows an error and returns before the lock is set, so the player
        // can edit the party and try again.
        if (err == daParty.EPartyValid.eInvalid) {
            SequenceManager.SetErrorWindow(delegate (bool r) { return; }, Text.Get("Arena_Error_9"), "OK", null);
            return;
        }

        _battleLock = true;
        DataManager.arenaInfo.RevengeMode = false;
        SequenceManager.ShowProgressIcon(true);

        DataManager.accessor.ArenaChallenge(delegate (object[] res) {
            DP_RESULT result = (DP_RESULT)res[0];
            SequenceManager.ShowProgressIcon(false);
            if (result == DP_RESULT.SUCCEEDED) {
                //battle start!
                PartyForm p = new PartyForm();
                // Slots start at -1 and hold four main and two sub entries. playerCards packs main
                // into indices 0 to 3 and sub into 4 and 5, so sub[1] lands in playerCards[5].
                p.mainForm = new long[4] { -1, -1, -1, -1 };
                p.subForm = new long[2] { -1, -1 };
                CardInfo[] playerCards = new CardInfo[6];
                for (int i = 0; i < p.mainForm.Length; ++i) {
                    p.mainForm[i] = DataManager.arenaInfo.attack_party.main[i];
                    playerCards[i] = DataManager.user.player.GetCardInfoByIndex(p.mainForm[i]);
                }
                for (int i = 0; i < p.subForm.Length; ++i) {
                    p.subForm[i] = DataManager.arenaInfo.attack_party.sub[i];
                    playerCards[i + 4] = DataManager.user.player.GetCardInfoByIndex(p.subForm[i]);
                }
                PartyForm opp = new PartyForm();
                opp.mainForm = new long[4] { -1, -1, -1, -1 };
                opp.subForm = new long[2] { -1, -1 };
                // Null opponent cards leave their slot at -1. The challenger's arrays must fit
                // into four main and two sub slots.
                for (int i = 0; i < _challenger.party.main.Length; ++i) {
                    if (_challenger.party.main[i] != null) {
                        opp.mainForm[i] = _challenger.party.main[i].card_idx;
                    }
                }
                for (int i = 0; i < _challenger.party.sub.Length; ++i) {
                    if (_challenger.party.sub[i] != null) {
                        opp.subForm[i] = _challenger.party.sub[i].card_idx;
                    }
                }

                // Opponent cards are taken from Current_Opponent rather than _challenger. They are
                // copied at offsets 0 and 4 to match the playerCards layout, which only fits if
                // main has at most four entries.
                CardInfo[] oppCards = new CardInfo[6];
                DataManager.arenaInfo.Current_Opponent.party.main.CopyTo(oppCards, 0);
                DataManager.arenaInfo.Current_Opponent.party.sub.CopyTo(oppCards, 4);

                DataManager.pvpBattle = new daPVPBattle();
                DataManager.pvpBattle.Initialize(p, opp, playerCards, oppCards, daPVPBattle.BattleType.Arena, 0);
                _battleLock = false;
                SequenceManager.ChangeSequence("PVPTest", TransitionType.Fade);
            } else if(result == DP_RESULT.ERR_CODE_ARENA_CHALLENGE || result == DP_RESULT.ERR_CODE_ARENA_INVALID_RANK) {
                // Both of these known errors refresh only one lobby row, passing res[1] as an int
                // to RefreshSingle. Any other failure refreshes the whole lobby instead.
                string errorText = (result == DP_RESULT.ERR_CODE_ARENA_CHALLENGE) ? Text.Get("Arena_Error_6") : Text.Get("Arena_Error_5");
                SequenceManager.SetErrorWindow(delegate (bool r) {
                    _battleLock = false;
                    if(_arenaLobby != null) _arenaLobby.SendMessage("RefreshSingle", (int)res[1]);
                    Back();
                    return;
                }, errorText, "OK", null);
            } else {
                //signal error
                string errorText = Text.Get("Arena_Error_7");
                SequenceManager.SetErrorWindow(delegate (bool r) {
                    _battleLock = false;
                    if (_arenaLobby != null) _arenaLobby.SendMessage("RefreshAll");
                    Back();
                    return;
                }, errorText, "OK", null);
            }
            return;
            }, _challenger.party, _challenger.id, 0, _challenger.pos);
    }

    void EditAttackTeam() {
        // Marks the party selection as the attack team before the Arena sequence is loaded.
        DataManager.arenaInfo.partySelecttype = daArena.PARTYSELECT.ATTACK;
        SequenceManager.ChangeSequence("Arena", TransitionType.Fade);
    }
}
