/*
 * Turns touches on the battle field into orders for player characters. Tapping a character selects
 * it. Dragging from it draws a line and snaps a square marker to the grid cell under the finger.
 * Releasing sends a move, an enemy target or a place swap. The FingerGestures listeners are
 * attached one battle Update after enabling, and each handler lazily initialises cached managers
 * and ignores input outside the Battle sequence. A horizontal flick that starts on the UI collider
 * "FlickCollider" instead moves the selection, wrapping around, to another living player member.
 * Update and the handlers share the selection, the drag mode and the marker objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class DragMarker : MonoBehaviour
{
    public LineRenderer _lineRendererPrefab;
    public GameObject _objTargetSquare;
    public GameObject _objTargetCircle;
	public GameObject _objTargetCursor;
    public GameObject _objTargetCursor2;
    public Collider _ground;
	private LineRenderer _lineRenderer;
	private int _spriteIdRed, _spriteIdBlue;
	/// <summary>
	/// Destination markers placed on release, kept index-parallel with _activeChara: entry i marks
	/// where _activeChara[i] was sent. Every add and removal in this class touches both lists
	/// together, at the same index.
	/// </summary>
	private List<GameObject> _targetPt;
	/// <summary>
	/// Characters that currently own a destination marker; Update drops an entry, and its marker at
	/// the same index, once the character's state is no longer Live.
	/// </summary>
	private List<CharaBehavior> _activeChara;
	/// <summary>
	/// Square marker that follows the grid cell under a dragging finger; destroyed on release, when
	/// the drag leaves all colliders and on deselection.
	/// </summary>
	private GameObject _TargetField;
    /// <summary>
    /// Cursor placed over the sub target, parented to that character; reused while it exists and
    /// destroyed, optionally after a delay, when the main selection ends.
    /// </summary>
    private GameObject _TargetCursor;
	/// <summary>
	/// Player character that receives the order; _targetCharaSub is the enemy or ally the finger is
	/// currently over.
	/// </summary>
	private CharaBehavior _targetChara;
	private CharaBehavior _targetCharaSub;
	/// <summary>
	/// Seconds left before the selected character's job range is shown at its own position; set to
	/// 0.3 on selection and zeroed by SelectGround so the delayed display cannot fire once a drag
	/// has reached a cell.
	/// </summary>
	private float _targetCount;
    /// <summary>
    /// Collider transform hit when the character was picked by tapping it; it stays null after a
    /// flick selection, and correctionTach then does nothing.
    /// </summary>
    private Transform _targetCollisionNode;

	private enum DragMode
	{
		None,
		PlayerSelect,
		PlayerDrag,
        PlayerReSelect,

        /// <summary>
        /// Entered only through DispSkillRange, from None or PlayerSelect; finger moves are ignored
        /// in this mode and the next release leaves it.
        /// </summary>
        SkillRange = 4,
    };

    /// <summary>
    /// The command value is also handed to the battle GUI's StartCharaSelectPanel for the
    /// double-click case.
    /// </summary>
    public enum eFaceFlickCommand
    {
        kRight,
        kLeft,
        kDown,
        kUp,

        kDoubleClick
    };

    private enum eFaceFlickMode
    {
        kNone,

        kNextArcana,
        kNextSameType,
        kNextOtherType,
        kNext_WARRIOR,
        kNext_SHIELD,
        kNext_WIZARD,
        kNext_ARCHERY,
        kNext_HEALER,

        kPrevArcana,
        kPrevSameType,
        kPrevOtherType,
        kPrev_WARRIOR,
        kPrev_SHIELD,
        kPrev_WIZARD,
        kPrev_ARCHERY,
        kPrev_HEALER,

        kSelectArcana
    };

    private DragMode _dragMode;
	/// <summary>
	/// Set once a drag has reached the ground, another character or empty space; from then on the
	/// selected character's own collider is switched off for drag and release raycasts so the
	/// finger can pass over it.
	/// </summary>
	private bool _isDragging;
	private int _dragFingerIndex;
	private Vector2 _dragFingerPos;

	/// <summary>
	/// Screen position where the current flick measurement began; moved to the finger after each
	/// recognised flick.
	/// </summary>
	private Vector2 _PlayerFlickStartPos = Vector2.zero;
    /// <summary>
    /// Point half a unit above the tapped collider; its height defines the plane used by
    /// correctionTach.
    /// </summary>
    private Vector3 _CharaSelectPos;
	/// <summary>
	/// Update calls left before the gesture listeners are attached; zero means nothing is pending.
	/// </summary>
	private int _nReqEnableDrag;
    /// <summary>
    /// True while a flick is still being measured; cleared after one left or right command, so one
    /// gesture yields one command.
    /// </summary>
    private bool _bPlayerFlickStart;
    /// <summary>
    /// True from a touch on the flick area until the finger lifts; while set, drag handling and
    /// release handling are skipped.
    /// </summary>
    private bool _bPlayerFlicking;

    // 初期化済みかを判定する為のフラグ
    private bool _bStartInit;

    // キャッシュ用
    private Camera              _BattleCamera;
    private SePlayer            _SoundSEPlayer;
    private GroundManager       _groundManager;
    private InterfaceManager    _interfaceManager;
    private BattleManager       _battleManager;
    


	/// <summary>
	/// Lists start with room for four entries; the selection is empty and the drag mode is None.
	/// </summary>
	public void Awake()
	{
		_targetPt = new List<GameObject>(4);
		_activeChara = new List<CharaBehavior>(4);
		_lineRenderer = null;
		_TargetField = null;
		_TargetCursor = null;
		_targetChara = null;
		_targetCharaSub = null;
		_targetCount = 0;
		_dragMode = DragMode.None;
		_isDragging = false;
	}

    //! 削除された時にnull化
    public void OnDestroy()
    {
        _lineRenderer = null;
        _targetPt = null;
        _activeChara = null;
        _TargetField = null;
        _TargetCursor = null;
        _targetChara = null;
        _targetCharaSub = null;
        _targetCollisionNode = null;
        _BattleCamera = null;
        _SoundSEPlayer = null;
        _groundManager = null;
        _interfaceManager = null;
        _battleManager = null;
    }
    // マーカー類をリセット
    public void resetMarker()
    {
        if (_TargetField != null)
        {
            Destroy(_TargetField);
            _TargetField = null;
        }

        if (_TargetCursor != null)
        {
            Destroy(_TargetCursor);
            _TargetCursor = null;
        }

        if (_targetPt != null)
        {
            foreach (var target in _targetPt)
            {
                if (target != null)
                {
                    Destroy(target);
                }
            }
            // Cleared after destroying so the list holds no destroyed objects.
            _targetPt.Clear();
        }

        _targetChara = null;
        _targetCharaSub = null;
        _targetCollisionNode = null;
    }

    // 初期化処理
    public void initializeDragMarker()
    {
        _interfaceManager   = InterfaceManager.Get();
        _BattleCamera       = CameraManager.Get().GetCamera();
        _SoundSEPlayer      = SoundManager.GetSePlayer();
        _groundManager      = GroundManager.Get();
        _battleManager      = BattleManager.Get();
        // the scene's field
        _ground.tag = "Ground";
        _ground.transform.parent = null;
        _ground.transform.position = new Vector3(4.5f, 0f, 2.25f);
        _ground.transform.localScale = new Vector3(9f, 0f, 4.5f);

        _bStartInit         = true;
    }

    public void Update()
    {
        // Initialise on the first Battle frame, and do nothing outside Battle, so deferred
        // registration and marker updates also wait for the battle.
        BattleManager.eBattleSeq seq = BattleManager.Get().GetBattleSequence();
        
        if( !_bStartInit && seq == BattleManager.eBattleSeq.Battle)
        {
            initializeDragMarker();
        }

        if(!_bStartInit  || seq != BattleManager.eBattleSeq.Battle)
        {
            return;
        }

		// OnEnable sets this to 1, so the listeners are attached on the first battle Update after
		// enabling rather than inside OnEnable itself.
		if (_nReqEnableDrag > 0)
		{
			--_nReqEnableDrag;
			if (_nReqEnableDrag <= 0)
			{
				_nReqEnableDrag = 0;
				OnEnable_callback();
			}
		}

		// At most one dead entry is removed per frame: the break stops the index loop right after
		// the list shrinks, and any further dead entries are removed in later frames, each with
		// the marker at the same index.
		for (int i = 0; i < _activeChara.Count; ++i)
		{
			CharaBehavior chara = _activeChara[i];
			eCharaState state = chara.GetState();
			if (state != eCharaState.Live)
			{
				_activeChara.RemoveAt(i);
				DestroyTargetMarker(i);
				break;
			}
		}

		if (_targetChara != null)
		{
			// Example: selection sets 0.3; at 60 frames per second the value reaches zero after
			// about 18 frames and the job range is drawn once at the character, with false and
			// 1.0f where SelectGround passes true and 0.0f.
			if (_targetCount > 0)
			{
				_targetCount -= Time.deltaTime;
				if (_targetCount <= 0)
				{
                    _targetChara._marker.DispJobRange( _targetChara._transform.position, _objTargetSquare, _objTargetCircle, false, 1.0f);
                }
			}
            
			// キャラ選択中に選択キャラが死んだとき、非アクティブになった時、ポーズ中の時に選択を外す
			if( !_targetChara.IsAlive() || !_targetChara._isActive || BattleManager.Get().IsPause())
			{
				UnselectCharacter();
			}
			else if (_lineRenderer != null)
			{
				// The line start follows the character every frame at 0.4 above its position, the
				// same height used when the line is created.
				Vector3 pos = _targetChara._transform.position;
				pos.y += 0.4f;
                _lineRenderer.SetPosition(0, pos);
			}
		}

		if (_targetCharaSub != null)
		{
			// A dead sub target loses its blink and the reference, so later handlers never act on
			// it.
			if (!_targetCharaSub.IsAlive())
			{
				UnselectCharacterSub();
			}
		}

		// Replays the move handler with the last stored finger position, so the line end and cell
		// marker are recomputed every frame even when no new move event arrives.
		if (_dragMode == DragMode.PlayerDrag)
		{
			Vector2 fingerPos = _dragFingerPos;
			DragMarker_OnFingerMove(_dragFingerIndex, fingerPos);
		}
        else if (_dragMode == DragMode.SkillRange)
        {
            // 射程範囲表示更新
            CharaBehavior currentChara = _interfaceManager.GetCharaInfo().GetCurrentChara();
            // Nothing is updated when the info panel has no current character.
            if (currentChara != null)
            {
                // 直線距離の範囲表示更新
                currentChara._marker.DispSkillRange_Update( _objTargetSquare, _objTargetCircle);
            }
        }
	}

    // キャラ選択状態であれば、選択を解除する
    public void ResetDrag()
    {
        // Before initialisation _groundManager is still null, so nothing is reset.
        if (!_bStartInit)return;

        if (_dragMode == DragMode.SkillRange)
        {
            _groundManager.ResetBGColor();
        }
		UnselectCharacter();
	}

	public void OnEnable()
	{
		// Only requests registration; Update counts this down and then calls OnEnable_callback.
		_nReqEnableDrag = 1;
	}

    // リスナー登録
	void OnEnable_callback()
	{
		// Each handler added here is removed in OnDisable.
		FingerGestures.OnFingerDown += DragMarker_OnFingerDown;
		FingerGestures.OnFingerUp += DragMarker_OnFingerUp;
		FingerGestures.OnFingerMoveBegin += DragMarker_OnFingerMoveBegin;
		FingerGestures.OnFingerMove += DragMarker_OnFingerMove;
    }

    //! リスナー解除
    public void OnDisable()
	{
		FingerGestures.OnFingerDown -= DragMarker_OnFingerDown;
		FingerGestures.OnFingerUp -= DragMarker_OnFingerUp;
		FingerGestures.OnFingerMoveBegin -= DragMarker_OnFingerMoveBegin;
		FingerGestures.OnFingerMove -= DragMarker_OnFingerMove;
		// Cancels a registration that is still pending, so a disabled component is not subscribed
		// later by Update.
		_nReqEnableDrag = 0;
        
	}

    //! 指を画面に当てた
    private void DragMarker_OnFingerDown(int fingerIndex, Vector2 fingerPos)
    {
        BattleManager.eBattleSeq seq = BattleManager.Get().GetBattleSequence();
        if (!_bStartInit && seq == BattleManager.eBattleSeq.Battle)
        {
            initializeDragMarker();
        }
        if (!_bStartInit || seq != BattleManager.eBattleSeq.Battle)
        {
            return;
        }
        
        // Each touch starts with no flick measurement; it begins only if the touch lands on the
        // flick area.
        _bPlayerFlickStart = false;
        // The last UI raycast hit tells whether the touch began on the flick area; if the info
        // panel is closed, the first member of the player list is selected so a flick has a
        // character to start from.
        RaycastHit h = UICamera.lastHit;
        if (h.collider != null && h.collider.name == "FlickCollider")
        {
            ResetDoubleTap();
            _bPlayerFlickStart = true;
            _bPlayerFlicking = true;
            _PlayerFlickStartPos = fingerPos;
            PanelCharaInfo panel = _interfaceManager.GetCharaInfo();
            bool panelIN = panel.IsPanelIn();
            if (!panelIN)
            {
                List<CharaBehavior> player_list = _battleManager.GetMemberList(eCharaType.PLAYER, true);
                if (player_list.Count > 0)
                {
                    SelectCharacter(player_list[0]);
                }
            }
        }
        // Separately, a world ray against the Player layer alone picks a character: tapping the
        // current selection enters PlayerReSelect, whose release on the same character deselects
        // it, while any other live player is selected and its collider kept for touch correction.
        Ray ray = _BattleCamera.ScreenPointToRay(fingerPos);
        RaycastHit hit;
        int layer_mask = 1 << LayerMask.NameToLayer("Player");
        if (Physics.Raycast(ray, out hit, float.MaxValue, layer_mask))
        {
            if (hit.collider.tag == "Character")
            {
                Transform selected_node = hit.collider.transform;
                CharaBehavior selected_chara = selected_node.parent.GetComponent<CharaBehavior>();
                if (selected_chara != null && selected_chara.IsAlive() && selected_chara._type == eCharaType.PLAYER)
                {
                    if (_targetChara == selected_chara)
                    {
                        _dragMode = DragMode.PlayerReSelect;
                    }
                    else
                    {
                        SelectCharacter(selected_chara);
                        _targetCollisionNode = hit.collider.transform;
                        _CharaSelectPos = _targetCollisionNode.position;
                        _CharaSelectPos.y += 0.5f;
                    }
                    // A fresh tap starts undragged, so the selected character's collider can still
                    // be hit on the first move.
                    _isDragging = false;
                }
            }
        }
    }

    //! 指を動かし始めた
    private void DragMarker_OnFingerMoveBegin(int fingerIndex, Vector2 fingerPos)
    {
        BattleManager.eBattleSeq seq = BattleManager.Get().GetBattleSequence();
        if (!_bStartInit && seq == BattleManager.eBattleSeq.Battle)
        {
            initializeDragMarker();
        }
        if (!_bStartInit || seq != BattleManager.eBattleSeq.Battle)
        {
            return;
        }
        
        // A flick can also begin when movement starts over the flick area, not only at finger
        // down.
        if (!_bPlayerFlickStart)
        {
            RaycastHit h = UICamera.lastHit;
            if (h.collider != null && h.collider.name == "FlickCollider")
            {
                ResetDoubleTap();
                _bPlayerFlickStart = true;
                _bPlayerFlicking = true;
                _PlayerFlickStartPos = fingerPos;
            }
        }
    }

    /// <summary>
    /// When the drag ray hits nothing, searches around the point where that ray crosses the plane
    /// half a unit above the tapped character. One ray goes from there toward the character and one
    /// away from it; the forward hit counts if it is no farther than the character and within 2.5,
    /// the rear hit only if the point is at least 0.5 from the character and the hit within 2.0.
    /// The nearer accepted hit overwrites hit. The character's collider is off during both rays and
    /// is restored afterwards.
    /// </summary>
    private bool correctionTach(ref RaycastHit hit, ref Ray ray, Collider target_collider)
    {
        if (_targetCollisionNode == null)
        {
            return false;
        }
        bool bRet = false;

        _CharaSelectPos = _targetCollisionNode.position;
        _CharaSelectPos.y += 0.5f;

        bool bEnable = target_collider.enabled;
        target_collider.enabled = false;

        // 始点-選択キャラ高さ平面までの距離
        Vector3 StartPos; StartPos = new Vector3();
        // Worked: ray origin y 10, direction y -0.5, plane y 1.5 gives divide (1.5 - 10) / -0.5 =
        // 17, so StartPos is the origin plus 17 times the direction in x and z, at height 1.5.
        float divide = (_CharaSelectPos.y - ray.origin.y) / ray.direction.y;
        StartPos.x = ray.origin.x + divide * ray.direction.x;
        StartPos.y = _CharaSelectPos.y;
        StartPos.z = ray.origin.z + divide * ray.direction.z;

        Vector3 vec = _CharaSelectPos - StartPos;
        // Limits are compared squared to match this value, e.g. 2.5 becomes 6.25 and 0.5 becomes
        // 0.25.
        float sqrLength = vec.sqrMagnitude;

        RaycastHit shitF, shitR;
        shitR = new RaycastHit();
        // 選択キャラの奥方向へのタッチ補正参照用レイ
        Ray ForwardRay = new Ray(StartPos, vec);
        bool bRayHitF = Physics.Raycast(ForwardRay, out shitF);

        float sqrLengthF = shitF.distance * shitF.distance;
        if (bRayHitF)
        {
            if (sqrLengthF > sqrLength || sqrLengthF > (2.5f * 2.5f))
            {
                bRayHitF = false;
            }
        }

        // 選択キャラの手前方向へのタッチ補正参照用レイ
        Ray RearRay = new Ray(StartPos, -vec);
        bool bRayHitR = false;
        float sqrLengthR = 0.0f;
        // The rear ray is skipped when the plane point lies within 0.5 of the character.
        if (sqrLength >= (0.5f * 0.5f))
        {
            bRayHitR = Physics.Raycast(RearRay, out shitR);
            sqrLengthR = shitR.distance * shitR.distance;
            if (bRayHitR && sqrLengthR > (2.0f * 2.0f))
            {
                bRayHitR = false;
            }
        }

        if (bRayHitF || bRayHitR)
        {
            bRet = true;
            if (bRayHitF && !bRayHitR)
            {
                hit = shitF;
            }
            else if (!bRayHitF && bRayHitR)
            {
                hit = shitR;
            }
            else if (sqrLengthF <= sqrLengthR)
            {
                hit = shitF;
            }
            else
            {
                hit = shitR;
            }
        }

        // Restores the enabled state the collider had on entry.
        target_collider.enabled = bEnable;

        return bRet;
    }
    
    //! 指を動かしてる時
    private void DragMarker_OnFingerMove(int fingerIndex, Vector2 fingerPos)
    {
        BattleManager.eBattleSeq seq = BattleManager.Get().GetBattleSequence();
        if (!_bStartInit && seq == BattleManager.eBattleSeq.Battle)
        {
            initializeDragMarker();
        }
        if (!_bStartInit || seq != BattleManager.eBattleSeq.Battle)
        {
            return;
        }


        if (_dragMode == DragMode.SkillRange)
        {
            return;
        }
        // Worked: a flick started at x 100 that reaches x 140 gives +40, past the 35-pixel
        // threshold, so kRight fires once; the start is moved to the finger and measuring stops.
        if (_bPlayerFlickStart)
        {
            const float move = 35.0f;
            Vector2 fPos = fingerPos - _PlayerFlickStartPos;
            if (fPos.x > move || fPos.x < -move)
            {
                if (fPos.x > move)
                {
                    faceFlickCommand(eFaceFlickCommand.kRight);
                }
                else
                {
                    faceFlickCommand(eFaceFlickCommand.kLeft);
                }
                _bPlayerFlickStart = false;
                _PlayerFlickStartPos = fingerPos;
            }
            ResetDoubleTap();
            return;
        }
        // After its command, a flick gesture keeps blocking drag handling until the finger lifts.
        if (_bPlayerFlicking)
        {
            return;
        }

        if (_targetChara == null)
        {
            return;
        }
        // Any move with a selection becomes a drag; the finger index and position are stored so
        // Update can replay this handler.
        _dragMode = DragMode.PlayerDrag;
        _dragFingerIndex = fingerIndex;
        _dragFingerPos = fingerPos;
		bool IsAlreadySelect = false;
        
        if (_targetChara.IsAlive())
        {
            // The line is created on the first drag move and destroyed on release or deselection.
            if (_lineRenderer == null)
			{
                _lineRenderer = Instantiate(_lineRendererPrefab) as LineRenderer;
                Vector3 pos = _targetChara._transform.position;
                pos.y += 0.4f;
                _lineRenderer.SetPosition(0, pos);
            }
            Ray ray = _BattleCamera.ScreenPointToRay(fingerPos);
            RaycastHit hit;
            Collider target_collider = _targetChara._bodyTransform.collider;
            // Before the drag has left the character, its own collider can be hit, which keeps the
            // cell marker on the character's own cell; after that the collider is off, so the ray
            // reaches whatever lies beneath.
            target_collider.enabled = !_isDragging;
            bool bHit = Physics.Raycast(ray, out hit);
            if (!bHit)
            {
                bHit = correctionTach(ref hit, ref ray, target_collider);
            }
            // Re-enabled whichever path ran, so other raycasts still see the character.
            target_collider.enabled = true;
            
            if (bHit)
            {
                // draw line
                _lineRenderer.SetPosition(1, hit.point);

                // 対象のオブジェクトによって処理を分ける
                if (hit.collider.tag == "Character")
                {
                    CharaBehavior selected = hit.collider.transform.parent.GetComponent<CharaBehavior>();
                    if (_targetChara == selected)
                    {
                        // 現在選択キャラ
                        SelectGround(selected._transform.position);
                    }
                    else if (_targetChara != selected)
                    {
                        // 指定キャラ
                        if( selected != null && selected.IsAlive())
                        {
                            // Records that a sub target was set on this move, so the final step
                            // keeps it.
                            IsAlreadySelect = true;
                            SelectCharacterSub(selected);
                            _isDragging = true;
                            
                        }
                    }
                }
                else if (hit.collider.tag == "Ground")
                {
                    // 目的地
                    SelectGround(hit.point);
                    _isDragging = true;
                }
            }
            else
            {
                // draw line
                _lineRenderer.SetPosition(1, _BattleCamera.ScreenToWorldPoint(new Vector3(fingerPos.x, fingerPos.y, 50f)));

                Destroy(_TargetField);
                _TargetField = null;
				if (_TargetCursor != null)
				{
					_TargetCursor.SetActive(false);
				}
                CharaMarker.ClearRangeMark();
                _isDragging = true;
            }
        }
        else
        {
            UnselectCharacter();
        }
		// The sub target survives only while the finger is over another live character; any other
		// outcome clears it.
		if (!IsAlreadySelect)
		{
        	UnselectCharacterSub();
		}
    }

    //! 指が画面から離れた
    private void DragMarker_OnFingerUp(int fingerIndex, Vector2 fingerPos, float timeHeldDown)
    {
        BattleManager.eBattleSeq seq = BattleManager.Get().GetBattleSequence();
        if (!_bStartInit && seq == BattleManager.eBattleSeq.Battle)
        {
            initializeDragMarker();
        }
        if (!_bStartInit || seq != BattleManager.eBattleSeq.Battle)
        {
            return;
        }
        
        // The release that ends a flick gesture only clears the flag and issues no order.
        if (_bPlayerFlicking)
        {
            _bPlayerFlicking = false;
            return;
        }

        Ray ray = _BattleCamera.ScreenPointToRay(fingerPos);
        RaycastHit hit;
		bool bChara = false;
		bool bHit = false;
        switch (_dragMode)
        {
            case DragMode.PlayerSelect:
            case DragMode.PlayerDrag:
            case DragMode.PlayerReSelect:

                
                
                Collider target_collider = _targetChara._bodyTransform.collider;
                target_collider.enabled = !_isDragging;
                bHit = Physics.Raycast(ray, out hit);
                if (!bHit)
                {
                    bHit = correctionTach(ref hit, ref ray, target_collider);
                }
                target_collider.enabled = true;
                
                if (bHit && _targetChara.IsAlive())
                {
                    
                    // 対象のオブジェクトによって処理を分ける
                    if (hit.collider.tag == "Character")
                    {
                        CharaBehavior selected = hit.collider.transform.parent.GetComponent<CharaBehavior>();

						Vector3 cpos = Vector3.zero;
                        
                        // Releasing on a live enemy sets it as the target, removes the selected
                        // character's old destination marker and places no new one.
                        if (selected._type == eCharaType.ENEMY && selected.IsAlive())
                        {
							bool bAlwaysRun = false;
                            SelectCharacterSub(selected);
                            _targetChara.RequestEnemyTarget(selected,true,bAlwaysRun);
                            CheckExistingTargetMarker(_targetChara);

                            // 選択音を鳴らす
                            _SoundSEPlayer.PlaySE("SE_CHARA_MOVE_OK", selected._transform.position);
                            bChara = true;
                        }
                        else if (_targetChara == selected)
						{
							// Releasing on the character that was tapped while already selected
							// toggles the selection off; a drag that comes back to the character
							// keeps it selected.
							if (_dragMode == DragMode.PlayerReSelect)
							{
								UnselectCharacter();
							}
						}
						else if( selected._type == eCharaType.PLAYER && selected._isMoveReq == false && selected.IsAlive())
                        {
                            // 味方キャラかつ、移動先のキャラが行動中でない場合
                            // ドラッグで移動先選択キャラの場所まで直に来る場合は、マスにスナップするようにしている。
                            if (_dragMode == DragMode.PlayerDrag)
							{
                                bool bAlwaysRun = false;
                                SelectCharacterSub(selected);

                                // 相手キャラの現地点をグランド上の座標に変更して行動座標を設定。
                                cpos = selected.transform.position;
                                // Each destination is snapped to the ground grid; the two
                                // characters are sent to each other's snapped positions.
                                cpos = GroundManager.GetGroundPos(cpos);

                                _targetChara.RequestMoveTarget(cpos, true, bAlwaysRun);

                                // 現在選択中のキャラの現地点をグランド上の座標に変更して行動座標を設定。
                                cpos = _targetChara._transform.position;
                                cpos = GroundManager.GetGroundPos(cpos);
                                selected.RequestMoveTarget(cpos, true);
                                    
                                    
                                // Both characters' old destination markers are removed; a swap
                                // creates no new markers.
                                CheckExistingTargetMarker(selected);
                                CheckExistingTargetMarker(_targetChara);
                                
                                // 選択音を鳴らす
                                _SoundSEPlayer.PlaySE("SE_CHARA_MOVE_OK", selected._transform.position);
                                bChara = true;

                            }
                        }
                        else if (_ground.Raycast(ray, out hit, float.MaxValue))
						{
                            bool bAlwaysRun = false;

                            cpos = hit.point;
                            cpos = GroundManager.GetGroundPos(cpos);

                            _targetChara.RequestMoveTarget(cpos, true, bAlwaysRun);
                            CheckExistingTargetMarker(_targetChara);
                        	CreateTargetMarker(cpos);
                        	_activeChara.Add(_targetChara);
                            // 選択音を鳴らす
                            _SoundSEPlayer.PlaySE("SE_CHARA_MOVE_OK", cpos);
                            bChara = true;
						}
                    }
                    else if (hit.collider.tag == "Ground")
					{
                        // EndLine is tagged Ground but is refused as a destination, so the release
                        // counts as no order.
                        if (hit.collider.name == "EndLine")
                        {
                            //! 場外は移動対象外
                        }
                        else
                        {
                            bool bAlwaysRun = false;

                            Vector3 cpos = hit.point;
                            cpos = GroundManager.GetGroundPos(cpos);

                            _targetChara.RequestMoveTarget(cpos, true, bAlwaysRun);


                            CheckExistingTargetMarker(_targetChara);
                            CreateTargetMarker(cpos);
                            _activeChara.Add(_targetChara);
                            // 選択音を鳴らす
                            _SoundSEPlayer.PlaySE("SE_CHARA_MOVE_OK", cpos);
                            bChara = true;
                        }
                    }
                }
                break;
            case DragMode.SkillRange:

                // Releasing ends the skill range display: the grid colours and range marks are
                // reset, and the mode returns to PlayerSelect if a character is still selected,
                // otherwise to None.
                _groundManager.ResetBGColor();
                CharaMarker.ClearRangeMark();
                if (_targetChara != null)
                {
                    _dragMode = DragMode.PlayerSelect;
                }
                else
                {
                    _dragMode = DragMode.None;
                }
                break;

        }

        // After an order, everything is deselected and the cursor is destroyed after 0.5 seconds;
        // otherwise the main selection stays, the drag visuals go and a drag falls back to
        // PlayerSelect.
        if (bChara)
        {
            UnselectCharacter(0.5f);
        }
        else
        {
            // 選択は解除しない
			UnselectCharacterSub ();
            if (_lineRenderer != null)
			{
                Destroy(_lineRenderer.gameObject);
                _lineRenderer = null;
            }
            Destroy(_TargetField);
            _TargetField = null;
            CharaMarker.ClearRangeMark();
            Destroy(_TargetCursor, 0.5f);
            _TargetCursor = null;
			if (_dragMode == DragMode.PlayerDrag)
			{
				_dragMode = DragMode.PlayerSelect;
			}
        }
    }
	
    //! タップ座標のマーカー生成
    private void CreateTargetMarker(Vector3 position)
	{
        // The marker sits at ground level y 0; callers add the character to _activeChara right
        // after, so the indexes of the two lists stay paired.
        GameObject obj = Instantiate(_objTargetSquare) as GameObject;
        
		position.y = 0;
        position.z = position.z;
        obj.transform.position = position;
        
		obj.renderer.material.color = new Color( 0.54f, 0.08f, 0.08f, 1f);

        _targetPt.Add(obj);
    }

    //! タップ座標のマーカー削除
    private void DestroyTargetMarker(int index)
	{
        // An out-of-range index is ignored.
        if (index < 0 || index >= _targetPt.Count)
		{
            return;
        }

        GameObject obj = _targetPt[index];
        _targetPt.RemoveAt(index);
        Destroy(obj);
    }

    //! ダブってるタップ座標のマーカーを削除
    private void CheckExistingTargetMarker(CharaBehavior chara)
	{
        int i = 0;
        foreach (CharaBehavior chara2 in _activeChara)
		{
            if (chara2.name == chara.name )
			{
                _activeChara.Remove(chara2);
                DestroyTargetMarker(i);
                
                break;
            }
            i++;
        }
    }

    //! キャラ選択
    private void SelectCharacter(CharaBehavior chara)
	{
        // Clearing first releases the old selection's blink, line and markers before the new
        // character starts blinking.
        UnselectCharacter();

        _targetChara = chara;
        _targetCount = 0.3f;
        _dragMode = DragMode.PlayerSelect;
        _targetChara.SetMarkerBlink(true);
        _targetChara.SetCharaBlink(true);

        // 選択音を鳴らす
        _SoundSEPlayer.PlaySE("SE_CHARA_SELECT", chara._transform.position);

        _interfaceManager.GetCharaInfo().BringPanelIn(_targetChara);
    }
    //! キャラ選択
    public void SelectPlayerCharacter(CharaBehavior chara)
    {
        UnselectCharacter();

        _targetChara = chara;
        _dragMode = DragMode.PlayerSelect;

        // 選択音を鳴らす
        _SoundSEPlayer.PlaySE("SE_CHARA_SELECT", chara._transform.position);

        _interfaceManager.GetCharaInfo().BringPanelIn(_targetChara);
        _targetCount = 0.3f;
        _targetChara.SetMarkerBlink(true);
        _targetChara.SetCharaBlink(true);
    }
    //! キャラ選択アニメーション付き
    private void SelectPlayerCharacter(CharaBehavior now_chara, CharaBehavior next_chara, PanelCharaInfo.eAnimDir dir)
    {
        // With no next character, the current selection stays and the panel still runs its change
        // animation with a null target.
        if (next_chara != null)
        {
            UnselectCharacter();

            _targetChara = next_chara;
            _dragMode = DragMode.PlayerSelect;

            // 選択音を鳴らす
            _SoundSEPlayer.PlaySE("SE_CHARA_SELECT", next_chara._transform.position);

            _targetCount = 0.3f;
            _targetChara.SetMarkerBlink(true);
            _targetChara.SetCharaBlink(true);
        }
        PanelCharaInfo panel = _interfaceManager.GetCharaInfo();
        panel.BringPanelIn(_targetChara);
        panel.setChangeAnimation(now_chara, next_chara, dir);
    }

    //! キャラ選択解除
    private void UnselectCharacter()
	{
		// Zero delay destroys the cursor at once.
		UnselectCharacter (0.0f); 
	}
	
    //! 選択キャラ選択解除
    private void UnselectCharacter(float time)
	{
        UnselectCharacterSub();
        if (_targetChara != null)
		{
            _targetChara.SetMarkerBlink(false);
            _targetChara.SetCharaBlink(false);
        }

        // Leaving SkillRange this way also restores the grid colours.
        if (_dragMode == DragMode.SkillRange)
        {
            _groundManager.ResetBGColor();
        }

        _targetChara = null;
        _targetCollisionNode = null;
        _dragMode = DragMode.None;

        if (_lineRenderer != null)
		{
            Destroy(_lineRenderer.gameObject);
            _lineRenderer = null;
        }
        Destroy(_TargetField);
        _TargetField = null;

        CharaMarker.ClearRangeMark();
        // The delay applies only to the cursor; the line and cell marker go at once.
        Destroy(_TargetCursor, time);
        _TargetCursor = null;
    }

    //! サブ対象キャラ選択
    private void SelectCharacterSub(CharaBehavior chara)
	{
        // Picking the same sub target again skips the sound and the cursor rebuild; the cell
        // marker and range marks are cleared in either case.
        if (_targetCharaSub != chara)
		{
            _SoundSEPlayer.PlaySE("SE_CHARA_CURSOR", chara._transform.position);

            UnselectCharacterSub();
            _targetCharaSub = chara;
            _targetCharaSub.SetMarkerBlink(true);
            _targetCharaSub.SetCharaBlink(true);

            if (_targetCharaSub != null)
            {
                if (_TargetCursor == null)
                {
                    _TargetCursor = Instantiate(_objTargetCursor) as GameObject;
                }

                _TargetCursor.SetActive(true);

                Vector3 pos;
                pos = GroundManager.GetOffsetMarker();
                // キャラのバウンドサイズの半径幅と文字マーカーのオフセットで決める
                pos.y += _targetCharaSub._charaMat.GetBoundsRadius() - 0.5f;


                // The world rotation is reset first, so the turn of 180 degrees about Y and the
                // -45 degree tilt about X do not depend on the character's facing.
                Transform tr = _TargetCursor.transform;
                tr.parent = _targetCharaSub._transform;
                tr.localPosition = pos;
                tr.rotation = Quaternion.identity;
                tr.Rotate(new Vector3(0, 180f, 0));
                tr.Rotate(new Vector3(-45f, 0, 0));

                // The intro clip plays, then the looping clip is queued after it.
                Animation anim = _TargetCursor.animation;
                anim.Play("target_in");
                anim.PlayQueued("target_loop");


                // White over an ally, red over any other type.
                _TargetCursor.renderer.material.color = chara._type == eCharaType.PLAYER ? Color.white : Color.red;
            }
        }
        Destroy(_TargetField);
        _TargetField = null;

        CharaMarker.ClearRangeMark();
    }

    //! サブ対象キャラ選択解除
    private void UnselectCharacterSub()
	{
        if (_targetCharaSub != null)
		{
            _targetCharaSub.SetMarkerBlink(false);
            _targetCharaSub.SetCharaBlink(false);
        }
        _targetCharaSub = null;
    }

    //! 移動目的地選択
    private void SelectGround(Vector3 pos)
	{
        //位置から何マス目か計算
        int dragX = GroundManager.GetGroundX(pos.x);
        // The drag point is turned into cell indices, and the marker is moved to the fixed
        // position of that cell, so it snaps rather than follows the finger exactly.
        int dragZ = GroundManager.GetGroundZ(pos.z);

        // -1 stands for no previous cell, so the first placement always counts as a change.
        int prevX = -1;
        int prevZ = -1;

        // 固定マスのポジの取得
        Vector3 groundPos = GroundManager.GetPos(dragX, dragZ);

        //初回生成されてない
        if (_TargetField == null)
        {
            _TargetField = Instantiate(_objTargetSquare) as GameObject;
            _TargetField.renderer.material.color = new Color( 0.54f, 0.08f, 0.08f, 1f);
        }
        else
        {
            //前にタッチしてたポジ
            Vector3 prev = _TargetField.transform.position;
            prevX = GroundManager.GetGroundX(prev.x);
            prevZ = GroundManager.GetGroundZ(prev.z);
        }

        //新規のポジの割当（オブジェクトの）
        _TargetField.transform.position = groundPos;

        //新ポジ＝前回ポジ外の時、選択中な音を鳴らす。

        if (prevX != dragX || prevZ != dragZ)
        {
            //指定マスに音
            _SoundSEPlayer.PlaySE("SE_CHARA_CURSOR", pos);
            // Sound and job range are redrawn only when the cell changes, so dragging inside one
            // cell stays quiet; zeroing _targetCount cancels the delayed range display from
            // selection.
            _targetCount = 0.0f;
            _targetChara._marker.DispJobRange( pos, _objTargetSquare, _objTargetCircle, true, 0.0f);
        }

        if (_TargetCursor != null)
		{
            _TargetCursor.SetActive(false);
        }
    }

    //! スキル射程範囲表示関連
    public void DispSkillRange()
	{
        
        CharaBehavior currentChara = _interfaceManager.GetCharaInfo().GetCurrentChara();
        if (currentChara != null)
		{
            // Only starts from None or PlayerSelect, so it cannot begin during a drag; Update then
            // calls DispSkillRange_Update every frame until a release ends the mode.
            if (_dragMode == DragMode.PlayerSelect || _dragMode == DragMode.None)
            {
                // マス目の色表示更新
                Color black = new Color(0.1f, 0.1f, 0.1f, 1);
                Color grey = new Color(0.4f, 0.4f, 0.4f, 1);

                _groundManager.SetColorMode(GroundManager.eBgColorMode.SkillDisp, black, grey, 0.0f,currentChara);

                _dragMode = DragMode.SkillRange;
                                
                

                // 射程範囲表示更新
                currentChara._marker.DispSkillRange(_objTargetSquare, _objTargetCircle);


            }
        }
    }

    //! フリック入力コマンド処理
    private void faceFlickCommand(eFaceFlickCommand com)
	{
        // Maps the gesture to a search mode and a panel animation direction: right and up search
        // forward, left and down backward, double-click opens the selection panel. This class
        // issues only left and right.
        List<CharaBehavior> player_list = BattleManager.Get().GetMemberList(eCharaType.PLAYER,true);
        if (player_list.Count <= 0)
        {
            return;
        }

        CharaBehavior now_chara = _interfaceManager.GetCharaInfo().GetCurrentChara();
        if (now_chara == null)
        {
            return;
        }

        PanelCharaInfo.eAnimDir Dir = PanelCharaInfo.eAnimDir.kDIR_NONE;

        eFaceFlickMode mode = eFaceFlickMode.kNone;
        switch (com)
        {
            case eFaceFlickCommand.kRight: mode = eFaceFlickMode.kNextArcana; Dir = PanelCharaInfo.eAnimDir.kDIR_RIGHT; break;
            case eFaceFlickCommand.kLeft: mode = eFaceFlickMode.kPrevArcana; Dir = PanelCharaInfo.eAnimDir.kDIR_LEFT; break;
            case eFaceFlickCommand.kUp: mode = eFaceFlickMode.kNextArcana; Dir = PanelCharaInfo.eAnimDir.kDIR_UP; break;
            case eFaceFlickCommand.kDown: mode = eFaceFlickMode.kPrevArcana; Dir = PanelCharaInfo.eAnimDir.kDIR_DOWN; break;

			case eFaceFlickCommand.kDoubleClick: mode = eFaceFlickMode.kSelectArcana; Dir = PanelCharaInfo.eAnimDir.kDIR_NONE; break;
        }

        CharaBehavior chara = faceFlickMode(com, mode, player_list, now_chara);

        // For a double-click no character is selected here; the flick flag is cleared.
        if (mode != eFaceFlickMode.kSelectArcana)
        {
			SelectPlayerCharacter(now_chara, chara, Dir);


        }
        else
        {
            _bPlayerFlicking = false; // フリック呼び出しタイミングによって false にならない事があるので解除を追加
        }
    }

    //! フリックによる切り替えアルカナ選択
    private CharaBehavior faceFlickMode(eFaceFlickCommand com, eFaceFlickMode mode, List<CharaBehavior> player_list, CharaBehavior now_chara)
    {
        CharaBehavior chara = null;

        // The current character is located by matching _index; if no entry matches, the result is
        // null.
        int charaID = now_chara._index;
        int list_id = -1;
        for (int i = 0; i < player_list.Count; i++)
        {

            CharaBehavior _t = player_list[i];
            if (_t == null)
            {
                continue;
            }
            if (_t._index == charaID)
            {
                list_id = i;
                break;
            }
        }
        if (list_id < 0) 
        { 
            return null; 
        }


        switch (mode)
        {
            case eFaceFlickMode.kNone: break;

            case eFaceFlickMode.kNextArcana:
                {

                    //生存者がいないと無限ループするためフレームの関係上
					//一回ループしたらAlive(メンバー)関係なくブレイク
					//(全滅したらリザルトになるので代入はしているものの実害はないはず)
					
                    	
					//次のキャラクター選択
                    int loopCnt = 0;
					// Worked: with four members and the current one at index 3, the search checks
					// 0, 1, 2 and then 3; it returns the first live member found.
					int num = list_id + 1;
					while(loopCnt < player_list.Count)
                    {
                        if (num >= player_list.Count)
                        {
                            num = 0;
                        }

                        CharaBehavior _t = player_list[num];
                        if (_t != null)
                        {
                            if (_t.IsAlive())
                            {
                                chara = _t;
                                break;
                            }

                        }
						
						++num;
						

                        ++loopCnt;
                    };
                }

                break;

            case eFaceFlickMode.kNextOtherType:
                {

                    // Distinct job types in list order; example [WARRIOR, WIZARD, HEALER] with
                    // current HEALER wraps to WARRIOR. With a single job type nothing is chosen.
                    List<JOB_TYPE> jobList = new List<JOB_TYPE>(6);
                    for (int i = 0; i < player_list.Count; ++i)
                    {
                        CharaBehavior _t = player_list[i];
                        if (_t != null)
                        {
                            JOB_TYPE b = _t._param.jobType;
                            if (!jobList.Contains(b))
                            {
                                jobList.Add(b);
                            }
                        }
                    }
                    if (jobList.Count > 1)
                    {
                        JOB_TYPE sJob = now_chara._param.jobType;
                        JOB_TYPE nJob = sJob;
                        for (int i = 0; i < jobList.Count; ++i)
                        {
                            if (sJob == jobList[i])
                            {
                                int n = i + 1;
                                if (n >= jobList.Count)
                                {
                                    n = 0;
                                }
                                nJob = jobList[n];
                            }
                        }
                        chara = nextJobChara(nJob, list_id, player_list);
                    }
                }
                break;


            case eFaceFlickMode.kNextSameType:
                {
                    JOB_TYPE sJob = now_chara._param.jobType;
                    chara = nextJobChara(sJob, list_id,player_list);

                }
                break;
            case eFaceFlickMode.kNext_WARRIOR:
                {
                    JOB_TYPE sJob = JOB_TYPE.WARRIOR;
                    chara = nextJobChara(sJob, list_id, player_list);
                }
                break;
            case eFaceFlickMode.kNext_SHIELD:
                {
                    JOB_TYPE sJob = JOB_TYPE.SHIELD;
                    chara = nextJobChara(sJob, list_id, player_list);
                }
                break;
            case eFaceFlickMode.kNext_WIZARD:
                {
                    JOB_TYPE sJob = JOB_TYPE.WIZARD;
                    chara = nextJobChara(sJob, list_id, player_list);
                }
                break;
            case eFaceFlickMode.kNext_ARCHERY:
                {
                    JOB_TYPE sJob = JOB_TYPE.ARCHERY;
                    chara = nextJobChara(sJob, list_id, player_list);
                }
                break;
            case eFaceFlickMode.kNext_HEALER:
                {
                    JOB_TYPE sJob = JOB_TYPE.HEALER;
                    chara = nextJobChara(sJob, list_id, player_list);
                }
                break;


            case eFaceFlickMode.kPrevArcana:
                {

					//前のキャラクター選択
					

                    //生存者がいないと無限ループするためフレームの関係上
					//一回ループしたらAlive(メンバー)関係なくブレイク
					//(全滅したらリザルトになるので代入はしているものの実害はないはず)
                    int loopCnt = 0;
					// Unlike the forward search, chara is assigned at every step; if no other
					// member is alive, the last step lands on the current character's own entry,
					// which the check at the end turns into null.
					int num = list_id - 1;

					while(loopCnt < player_list.Count)
                    {
                        if (num < 0)
                        {
                            num = player_list.Count - 1;
                        }

                        chara= player_list[num];
                        if (chara != null)
                        {
                            if (chara.IsAlive())
                            {
                                break;
                            }
                        }
                        
                        
						--num;

                        ++loopCnt;
                    };


                }
                break;
            case eFaceFlickMode.kPrevOtherType:
                {

                    List<JOB_TYPE> jobList = new List<JOB_TYPE>(6);
                    for (int i = 0; i < player_list.Count; ++i)
                    {
                        CharaBehavior _t = player_list[i];
                        if (_t != null)
                        {
                            JOB_TYPE b = _t._param.jobType;
                            if (!jobList.Contains(b))
                            {
                                jobList.Add(b);
                            }
                        }
                    }
                    if (jobList.Count > 1)
                    {
                        JOB_TYPE sJob = now_chara._param.jobType;
                        JOB_TYPE nJob = sJob;
                        for (int i = 0; i < jobList.Count; ++i)
                        {
                            if (sJob == jobList[i])
                            {
                                // Mirror of the next-type step: the previous distinct job type,
                                // wrapping from the first to the last.
                                int n = i - 1;
                                if (n < 0)
                                {
                                    n = jobList.Count - 1;
                                }
                                nJob = jobList[n];
                            }
                        }
                        chara = nextJobChara(nJob, list_id, player_list);
                    }

                }
                break;

            case eFaceFlickMode.kPrevSameType:
                {
                    JOB_TYPE sJob = now_chara._param.jobType;
                    chara = nextJobChara(sJob, list_id, player_list);
                }
                break;
            case eFaceFlickMode.kPrev_WARRIOR:
                {
                    JOB_TYPE sJob = JOB_TYPE.WARRIOR;
                    chara = prevJobChara(sJob, list_id, player_list);
                }
                break;
            case eFaceFlickMode.kPrev_SHIELD:
                {
                    JOB_TYPE sJob = JOB_TYPE.SHIELD;
                    chara = prevJobChara(sJob, list_id, player_list);
                }
                break;
            case eFaceFlickMode.kPrev_WIZARD:
                {
                    JOB_TYPE sJob = JOB_TYPE.WIZARD;
                    chara = prevJobChara(sJob, list_id, player_list);
                }
                break;
            case eFaceFlickMode.kPrev_ARCHERY:
                {
                    JOB_TYPE sJob = JOB_TYPE.ARCHERY;
                    chara = prevJobChara(sJob, list_id, player_list);
                }
                break;
            case eFaceFlickMode.kPrev_HEALER:
                {
                    JOB_TYPE sJob = JOB_TYPE.HEALER;
                    chara = prevJobChara(sJob, list_id, player_list);
                }
                break;

            case eFaceFlickMode.kSelectArcana:
                {
                    _interfaceManager.GetBattleGUI().StartCharaSelectPanel(com);
                }break;
        }
        
        // A result equal to the current character becomes null, so no reselect happens and only
        // the panel animation runs.
        if (now_chara == chara)
        {
            chara = null;
        }


        return chara;
    }

    /// <summary>
    /// Forward circular search that starts at the entry after the given index and returns the first
    /// live member with the given job. At most Count entries are checked, the current index last;
    /// null if none matches.
    /// </summary>
    private CharaBehavior nextJobChara(JOB_TYPE now_job, int now_chara_index, List<CharaBehavior> player_list)
    {

        CharaBehavior chara = null;

        //生存者がいないと無限ループするためフレームの関係上
		//一回ループしたらAlive(メンバー)関係なくブレイク
		//(全滅したらリザルトになるので代入はしているものの実害はないはず)
        int loopCnt = 0;
		int num = now_chara_index + 1;
		while(loopCnt < player_list.Count)
        {
            if (num >= player_list.Count)
            {
                num = 0;
            }
            CharaBehavior _t = player_list[num];
            if (_t != null)
            {
                if (_t._param.jobType == now_job)
                {
                    if (_t.IsAlive())
                    {
                        chara = _t;
                        break;
                    }
                }

            }
			
			++num;
			

            ++loopCnt;
        };
        return chara;
    }
    /// <summary>
    /// Backward counterpart of nextJobChara: starts before the given index, wraps from 0 to the
    /// last entry, checks at most Count entries and returns null if no live member has the job.
    /// </summary>
    private CharaBehavior prevJobChara(JOB_TYPE now_job, int now_chara_index, List<CharaBehavior> player_list)
    {

        CharaBehavior chara = null;

        //生存者がいないと無限ループするためフレームの関係上
		//一回ループしたらAlive(メンバー)関係なくブレイク
		//(全滅したらリザルトになるので代入はしているものの実害はないはず)
        int loopCnt = 0;
        int num = now_chara_index - 1;
		while(loopCnt < player_list.Count)
        {
            if (num < 0)
            {
                num = player_list.Count - 1;
            }
            CharaBehavior _t = player_list[num];
            if (_t != null)
            {
                if (_t._param.jobType == now_job)
                {
                    if (_t.IsAlive())
                    {
                        chara = _t;
                        break;
                    }
                }

            }
			
			--num;
			

            ++loopCnt;
        };
        return chara;
    }

    //! ダブルタップフラグを初期化
    public void ResetDoubleTap()
    {
    }

}
