/*
 * Shows a revenge challenge, placing the opponent's party beside the player's attack team, and
 * starts an arena battle against that opponent. Init copies the opponent into a fresh daParty for
 * display and records it in DataManager.arenaInfo. It also hides the map's exit button, which Back
 * restores when it destroys the panel. EnterBattle sends the challenge and, on success, builds
 * both PartyForms and card arrays for daPVPBattle before switching to the PVPTest sequence. Each
 * error path shows a message, asks the lobby to refresh and closes. EditAttackTeam leaves for the
 * Arena sequence in revenge mode.
 */
using UnityEngine;

public class PanelArenaRevenge : MonoBehaviour {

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

    /// <summary>
    /// Receives RefreshSingle or RefreshAll after a failed challenge; it may be null.
    /// </summary>
    GameObject _arenaLobby;

    int _id;

    daParty _party;
    MapTextureManager _texManager;

    /// <summary>
    /// Set while a challenge request is pending and cleared in every branch of its callback.
    /// </summary>
    bool _battleLock = false;

    private UIButton _btnExit = null;

	// Use this for initialization
	public void Init (daParty party, int id, string name, MapTextureManager texManager, GameObject lobby) {
        // Requires an object named SeqMap in the scene. Its exit button stays hidden while this
        // panel is open.
        SeqMap map = GameObject.Find("SeqMap").GetComponent<SeqMap>();
        _btnExit = map._btnExit;
        _btnExit.gameObject.SetActive(false);

        _texManager = texManager;
        _arenaLobby = lobby;
        if (_Parent.transform.parent == transform) { Destroy(_Parent); _Parent = transform.root.gameObject; }	// the prefab's root, which Back destroys
        _party = party;
        // A separate daParty is filled slot by slot for the team list. The new party's arrays must
        // be at least as long as the source's.
        daParty opponent = new daParty();
        opponent.Initialize();
        for (int i = 0; i < party.main.Length; i++)
        {
            opponent.main[i] = party.main[i];
        }
        for (int i = 0; i < party.sub.Length; i++)
        {
            opponent.sub[i] = party.sub[i];
        }
        _id = id;
        if(_opponentTeam != null)
        {
            _opponentTeam.Init(opponent, _texManager);
        }
        if (_oppName != null)
        {
            _oppName.text = name;
        }
        // The current opponent's party, id and name are stored for code that runs after this
        // panel.
        DataManager.arenaInfo.cur_opp = party;
        DataManager.arenaInfo.cur_oppID = id;
        DataManager.arenaInfo.cur_oppName = name;

        _playerTeam.Init(_texManager);
        _playerName.text = DataManager.user.player.name;
	}
	
	// Update is called once per frame
	void Update () {
        if (SequenceManager.IsAndroidBack())
        {
            Back();
        }
	}

    void Back()
    {
        
        // Unity defers the destroy to the end of the frame, so the exit button is still restored
        // below.
        DestroyObject(_Parent);
        if (_btnExit != null)
        {
            _btnExit.gameObject.SetActive(true);
        }
    }

    void EnterBattle()
    {
        daArena.PARTYSELECT_ERROR result = DataManager.arenaInfo.attack_party.CheckValidTeam();
        if (result == daArena.PARTYSELECT_ERROR.NONE)
        {
            SequenceManager.SetErrorWindow(delegate(bool r) { return; }, Text.Get("Arena_Error_9"), "OK");
            return;
        }
        _battleLock = true;
        DataManager.arenaInfo.RevengeMode = false;
        SequenceManager.ShowProgressIcon(true);
        // The request carries the opponent party, its id, Revenge mode and the ATTACK selection.
        // res[0] holds the result code, and on the two arena-specific errors res[1] is read as an
        // int for RefreshSingle.
        DataManager.accessor.ArenaChallenge(delegate(object[] res)
        {
            DP_RESULT response = (DP_RESULT)((int)res[0]);
            SequenceManager.ShowProgressIcon(false);
            if (response == DP_RESULT.NONE)
            {
                // Attacker form: slots start at -1 and are overwritten from attack_party. cards
                // holds main cards at 0–3 and sub cards at 4–5.
                PartyForm fetchedParty = new PartyForm();
                fetchedParty.mainForm = new long[4] { -1, -1, -1, -1 };
                fetchedParty.subForm = new long[2] { -1, -1 };
                CardInfo[] cards = new CardInfo[6];
                for (int i = 0; i < fetchedParty.mainForm.Length; i++)
                {
                    fetchedParty.mainForm[i] = DataManager.arenaInfo.attack_party.main[i];
                    cards[i] = DataManager.user.player.GetCardInfoByIndex(fetchedParty.mainForm[i]);
                }
                for (int i = 0; i < fetchedParty.subForm.Length; i++)
                {
                    fetchedParty.subForm[i] = DataManager.arenaInfo.attack_party.sub[i];
                    cards[i + 4] = DataManager.user.player.GetCardInfoByIndex(fetchedParty.subForm[i]);
                }

                // Opponent form: null members keep -1, and the others contribute their card_idx.
                PartyForm casterParty = new PartyForm();
                casterParty.mainForm = new long[4] { -1, -1, -1, -1 };
                casterParty.subForm = new long[2] { -1, -1 };
                for (int i = 0; i < _party.main.Length; i++)
                {
                    if (_party.main[i] != null)
                    {
                        casterParty.mainForm[i] = _party.main[i].card_idx;
                    }
                }
                for (int i = 0; i < _party.sub.Length; i++)
                {
                    if (_party.sub[i] != null)
                    {
                        casterParty.subForm[i] = _party.sub[i].card_idx;
                    }
                }
                // Opponent cards come from Current_Opponent, main at 0 and sub at 4, in the same
                // layout as cards.
                CardInfo[] no_cards = new CardInfo[6];
                DataManager.arenaInfo.Current_Opponent.party.main.CopyTo(no_cards, 0);
                DataManager.arenaInfo.Current_Opponent.party.sub.CopyTo(no_cards, 4);

                
                DataManager.pvpBattle = new daPVPBattle();
                DataManager.pvpBattle.Initialize(fetchedParty, casterParty, cards, no_cards, daPVPBattle.BattleType.Arena, 1);
                _battleLock = false;
                SequenceManager.ChangeSequence("PVPTest", TransitionType.Fade);
            }
            else if (response == DP_RESULT.ERR_CODE_ARENA_CHALLENGE)
            {
                string error = Text.Get("Arena_Error_6");
                SequenceManager.SetErrorWindow(delegate(bool r){
                    _battleLock = false;
                    if (_arenaLobby != null)
                    {
                        _arenaLobby.SendMessage("RefreshSingle", (int)res[1]);
                    }

                    Back();

                }, error, "OK");
            }
            else if (response == DP_RESULT.ERR_CODE_ARENA_INVALID_RANK)
            {
                string error = Text.Get("Arena_Error_5");
                SequenceManager.SetErrorWindow(delegate(bool r){
                    _battleLock = false;
                    if (_arenaLobby != null)
                    {
                        _arenaLobby.SendMessage("RefreshSingle", (int)res[1]);
                    }

                    Back();

                }, error, "OK");
            }
            else
            {
                // Any other failure refreshes the whole lobby rather than one entry.
                string error = Text.Get("Arena_Error_7");
                SequenceManager.SetErrorWindow(delegate(bool r)
                {
                    _battleLock = false;
                    if (_arenaLobby != null)
                    {
                        _arenaLobby.SendMessage("RefreshAll");
                    }

                    Back();

                }, error, "OK");
            }
        }, _party, _id, (int)daArena.ArenaMode.Revenge, (int)daArena.PARTYSELECT.ATTACK);
    }

    void EditAttackTeam()
    {
        DataManager.arenaInfo.partySelecttype = daArena.PARTYSELECT.ATTACK;
        DataManager.arenaInfo.RevengeMode = true;
        SequenceManager.ChangeSequence("Arena", TransitionType.Fade);
    }
}
