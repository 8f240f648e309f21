/*
 * Shows the weapon result after compose: the weapon's name, rank icon, skill name and three
 * parameter gauges, along with a rotating 3D model of the weapon. Initialize fills everything from
 * the previous state, decides between evolution (the weapon ID changed) and reinforcement, adds
 * highlight tags for raised parameters and starts the panel animation. ApplyNewWeaponData then
 * enables stepping, and for an evolution it also swaps in the new model, text and info message;
 * Update grows the gauges one unit per 0.1 s toward the new values. StopResult jumps to the final
 * state, and IsEffectDone waits for the animation, the stepping and the info message.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelWeaponEffect : MonoBehaviour
{
    public UIViewport _modelView;
    public GameObject _nullChara3d;
    public Transform _transModel;
    public Transform _nullWeapon;
    public GameObject _nullEvoEffect;
    public UISprite _effectLogo;

    public UILabel _weaponName;
    public UISprite _weaponRank;
    /// <summary>
    /// In every gauge and value array, indexes 0, 1 and 2 are attack, critical and guard.
    /// </summary>
    public Transform[] _gageMax;
    public Transform[] _gageCurrent;
    public Transform[] _gageUp;
    public UILabel[] _gageVal;
    public UILabel _spEffect;
    public GameObject _effectWeaponName;
    /// <summary>
    /// Indexes 0 to 2 receive a highlight when that parameter rises; index 3 receives one when an
    /// evolution changes the skill.
    /// </summary>
    public GameObject[] _nullParaTag;

    private Camera _cam2d;
    private CharaResultInfo _composeResult;
    private GameObject _weaponModelBefore;
    private GameObject _weaponModelAfter;
    private GameObject _objEffect;
    private GameObject _infoMsg;
    private List<GameObject> _paraEffect;

    private int _weaponBefore;
    private int _weaponAfter;
    /// <summary>
    /// Parameter values before compose, the values currently shown while stepping, and the targets;
    /// the Max arrays hold the weapon's caps in the same way.
    /// </summary>
    private int[] _preParaVal;
    private int[] _curParaVal;
    private int[] _upParaVal;
    private int[] _preMaxVal;
    private int[] _curMaxVal;
    private int[] _upMaxVal;
    private string _animName;

    /// <summary>
    /// Each flag stays set while Update still has a unit to step for its set of gauges.
    /// </summary>
    private bool _animatePara;
    private bool _animateMax;
    private bool _isEffectDone;
    /// <summary>
    /// Seconds left until the next gauge step.
    /// </summary>
    private float _counter;
    private bool _playSE;

    /// <summary>
    /// Degrees per frame around the model's forward axis.
    /// </summary>
    private float _rotAngle;
    /// <summary>
    /// A uniform scale given to bow models, replacing the fitted scale.
    /// </summary>
    private const float BOWSIZE = 0.85f;

    private float gagesize = 12;
    /// <summary>
    /// Gauge width per parameter unit: 13 on iPad and 12 otherwise, so a cap of 8 gives an x scale
    /// of 96 on other devices.
    /// </summary>
    public float _gageSize { get { 
        if (Utility.CheckForIPAD())
        {
            gagesize = 13f;
        }
        else
        {
            gagesize = 12f;
        }
        return gagesize;
        } }

    private readonly string _logoEvo = "Reward_gui_WeaponEvo_01";
    private readonly string _logoRein = "Reward_gui_WeaponUp_01";
    /// <summary>
    /// Indexed by weapon rank; ranks 0 and 1 both show the C icon.
    /// </summary>
    private readonly string[] _weaponRankIconName = new string[]
    {
        "main_gui_GradeIcon_C_01",
        "main_gui_GradeIcon_C_01",
        "main_gui_GradeIcon_B_01",
        "main_gui_GradeIcon_A_01",
        "main_gui_GradeIcon_S_01",
    };


    private void Awake()
    {
        // the prefab's three gauges (attack, critical, guard) with their values, and four parameter tags
        if (_gageVal.Length == 0)
        {
            // All five arrays are replaced together when the value labels are empty.
            _gageMax = System.Array.ConvertAll(new int[3], i => NGUITools.AddChild(gameObject).transform);
            _gageCurrent = System.Array.ConvertAll(new int[3], i => NGUITools.AddChild(gameObject).transform);
            _gageUp = System.Array.ConvertAll(new int[3], i => NGUITools.AddChild(gameObject).transform);
            _gageVal = System.Array.ConvertAll(new int[3], i => NGUITools.AddChild<UILabel>(gameObject));
            _nullParaTag = System.Array.ConvertAll(new int[4], i => NGUITools.AddChild(gameObject));
        }
        _composeResult = null;

        _weaponModelBefore = null;
        _weaponModelAfter = null;
        _infoMsg = null;
        // A capacity of four matches the three parameter tags plus the skill tag.
        _paraEffect = new List<GameObject>(4);
        _preParaVal = new int[3];
        _curParaVal = new int[3];
        _upParaVal = new int[3];
        _preMaxVal = new int[3];
        _curMaxVal = new int[3];
        _upMaxVal = new int[3];

        _animatePara = false;
        _animateMax = false;
        _isEffectDone = false;
        _playSE = false;

        _rotAngle = 0.4f;
    }


    private void Update()
    {
        if (_nullChara3d.activeSelf)
        {
            // The model spins only while its holder is active.
            _transModel.Rotate(Vector3.forward, _rotAngle);
        }

        if (_animatePara || _animateMax)
        {
            // Both gauge sets step together whenever the countdown runs out.
            if (_counter <= 0.0f)
            {
                Vector3 scale;
                if (_animatePara)
                {
                    _animatePara = false;
                    // パラメータ値
                    int tmp = 0;
                    for (int i = 0; i < 3; i++)
                    {
                        // A target below the current value snaps the current bar down at once; a
                        // higher target grows the raise bar by one unit and keeps stepping. E.g.
                        // attack going from 3 to 6 widens the raise bar to 48, 60 and then 72 at a
                        // gauge size of 12, each 0.1 s apart.
                        tmp = _upParaVal[i] - _curParaVal[i];
                        if (tmp < 0)
                        {
                            _curParaVal[i] = _upParaVal[i];
                            scale = _gageCurrent[i].localScale;
                            scale.x = _upParaVal[i] * _gageSize;
                            _gageCurrent[i].localScale = scale;
                        }
                        else if (tmp > 0)
                        {
                            _curParaVal[i] += 1;
                            scale = _gageUp[i].localScale;
                            scale.x = _curParaVal[i] * _gageSize;
                            _gageUp[i].localScale = scale;
                            _animatePara = true;
                            _counter = 0.1f;
                        }
                    }
                }

                if (_animateMax)
                {
                    _animateMax = false;

                    // パラメータ最大値
                    int tmp = 0;
                    for (int i = 0; i < 3; i++)
                    {
                        // Caps step in the same way, but only the max bar is resized, in either
                        // direction.
                        tmp = _upMaxVal[i] - _curMaxVal[i];
                        if (tmp < 0)
                        {
                            _curMaxVal[i] = _upMaxVal[i];
                            scale = _gageMax[i].localScale;
                            scale.x = _upMaxVal[i] * _gageSize;
                            _gageMax[i].localScale = scale;
                        }
                        else if (tmp > 0)
                        {
                            _curMaxVal[i] += 1;
                            scale = _gageMax[i].localScale;
                            scale.x = _curMaxVal[i] * _gageSize;
                            _gageMax[i].localScale = scale;
                            _animateMax = true;
                            _counter = 0.1f;
                        }
                    }
                }

                // The sound plays once per step in which something still changed, not after the
                // final one.
                if (_animatePara || _animateMax)
                {
                    SoundManager.GetSePlayer().PlaySE("SE_EXP_UP");
                }
            }
            _counter -= Time.deltaTime;
        }

        if (!_isEffectDone)
        {
            // The flag is latched once the panel's own animation stops playing.
            if (!this.gameObject.animation.isPlaying)
            {
                _isEffectDone = true;
            }
        }
    }


    public void Initialize(Camera cam2d, CharaResultInfo result, bool playSE)
    {
        _modelView.sourceCamera = cam2d;
        _composeResult = result;
        _playSE = playSE;
        CharaLvInfo prev = result.prev;
        CharaLvInfo now = result.now;

        _weaponBefore = prev.weaponid;
        _weaponAfter = now.weaponid;
        weaponParameter weaponBefore = DataManager.weapon.get(prev.weaponid);
        weaponParameter weaponAfter = DataManager.weapon.get(now.weaponid);

        GameObject para = null;
        // Result_LogoResultWeapon00 is the reinforcement clip; an evolution switches to
        // Result_LogoResultWeapon01.
        _animName = "Result_LogoResultWeapon00";

        if (prev.weaponid != now.weaponid)
        {
            // 進化
            _effectLogo.spriteName = _logoEvo;
            if (weaponBefore.skill != weaponAfter.skill)
            {
                para = NGUITools.AddChild(
                    _nullParaTag[3],
                    Resources.Load("2D/Prefab/Compose/eff_square_add") as GameObject
                );
                _paraEffect.Add(para);
            }

            // The item-info message is placed under the parent panel at y -85 and z -1, and kept
            // hidden until ApplyNewWeaponData fills it.
            _infoMsg = NGUITools.AddChild(this.transform.parent.gameObject, 
                Resources.Load("2D/Prefab/Map/Panel_GetItem_Info") as GameObject);
            Vector3 infoPos = _infoMsg.transform.localPosition;
            infoPos.y = -85;
            infoPos.z = -1;
            _infoMsg.transform.localPosition = infoPos;
            _infoMsg.SetActive(false);

            // The evolution effect is created now but only activated by SetWeaponAfter.
            _objEffect = NGUITools.AddChild(
                _nullEvoEffect,
                Resources.Load("2D/Prefab/Common/Panel_WeaponUpEffect") as GameObject
            );
            _objEffect.SetActive(false);

            _animName = "Result_LogoResultWeapon01";
        }
        else
        {
            // 強化
            _effectLogo.spriteName = _logoRein;
            _effectWeaponName.SetActive(false);
            _infoMsg = null;
        }

        _preParaVal[0] = prev.attackOpt;
        _preParaVal[1] = prev.criticalOpt;
        _preParaVal[2] = prev.guardOpt;
        _upParaVal[0] = now.attackOpt;
        _upParaVal[1] = now.criticalOpt;
        _upParaVal[2] = now.guardOpt;

        _preMaxVal[0] = weaponBefore.attackMax;
        _preMaxVal[1] = weaponBefore.criticalMax;
        _preMaxVal[2] = weaponBefore.guardMax;
        _upMaxVal[0] = weaponAfter.attackMax;
        _upMaxVal[1] = weaponAfter.criticalMax;
        _upMaxVal[2] = weaponAfter.guardMax;

        // Stepping starts from the previous values, and a highlight tag is added only for a
        // parameter that rose.
        for (int i = 0; i < 3; i++)
        {
            _curParaVal[i] = _preParaVal[i];
            _curMaxVal[i] = _preMaxVal[i];
            if ((_upParaVal[i] - _preParaVal[i]) > 0)
            {
                para = NGUITools.AddChild(
                    _nullParaTag[i],
                    Resources.Load("2D/Prefab/Compose/eff_square_add") as GameObject
                );
                _paraEffect.Add(para);
            }
        }

        // The panel first shows the pre-compose weapon; the new values arrive through
        // ApplyNewWeaponData.
        SetWeaponData(prev, weaponBefore);

        // The holder is hidden here, and SetWeaponBefore activates it again once the model is
        // placed.
        _nullChara3d.SetActive(false);
        SetWeaponBefore(_weaponBefore);

        this.gameObject.animation.Play(_animName);
    }


    public bool IsEffectDone()
    {
        // Done requires the panel animation to be finished and no steps pending, and for an
        // evolution also the info message's animation to be finished.
        bool result = _isEffectDone && !_animatePara && !_animateMax;

        if (_infoMsg != null && _infoMsg.animation.isPlaying)
        {
            result = false;
        }

        return result;
    }


    public void StopResult()
    {
        _effectWeaponName.SetActive(false);
        foreach (GameObject para in _paraEffect)
        {
            para.SetActive(false);
        }
        // The panel animation is sampled at its end so its final pose shows at once.
        this.gameObject.animation.Stop();
        AnimationClip clip = this.gameObject.animation.GetClip(_animName);
        this.gameObject.SampleAnimation(clip, clip.length);

        // ApplyNewWeaponData sets the stepping flags, so they are cleared at the end of this
        // method; otherwise Update would keep stepping over the final gauges.
        ApplyNewWeaponData();

        if (_infoMsg != null)
        {
            _infoMsg.animation.Stop();
            AnimationClip clip2 = _infoMsg.animation.clip;
            _infoMsg.SampleAnimation(clip2, clip2.length);
        }

        int tmp = 0;
        Vector3 scale;
        // Each bar is set straight to its target, using the same rule as Update's stepping.
        for (int i = 0; i < 3; i++)
        {
            tmp = _upParaVal[i] - _curParaVal[i];
            if (tmp < 0)
            {
                scale = _gageCurrent[i].localScale;
                scale.x = _upParaVal[i] * _gageSize;
                _gageCurrent[i].localScale = scale;
            }
            else if (tmp > 0)
            {
                scale = _gageUp[i].localScale;
                scale.x = _upParaVal[i] * _gageSize;
                _gageUp[i].localScale = scale;
            }

            _curParaVal[i] = _upParaVal[i];
        }

        // The max bars always take the after-compose caps, which equal the old ones for a
        // reinforcement.
        for (int i = 0; i < 3; i++)
        {
            scale = _gageMax[i].localScale;
            scale.x = _upMaxVal[i] * _gageSize;
            _gageMax[i].localScale = scale;
        }

        _animatePara = false;
        _animateMax = false;
        _isEffectDone = true;
    }


    public void HideModel(bool hide)
    {
        _nullChara3d.SetActive(!hide);
    }


    private void SetWeaponData(CharaLvInfo info, weaponParameter weapon)
    {
        _weaponName.text = weapon.name;
        int idx = weapon.rank;
        // The rank must be 0 to 4 to index the icon table.
        _weaponRank.spriteName = _weaponRankIconName[idx];

        Vector3 vec;

        vec = _gageMax[0].localScale;
        vec.x = weapon.attackMax * _gageSize;
        _gageMax[0].localScale = vec;
        _gageVal[0].text = weapon.attackMax.ToString();

        vec = _gageMax[1].localScale;
        vec.x = weapon.criticalMax * _gageSize;
        _gageMax[1].localScale = vec;
        _gageVal[1].text = weapon.criticalMax.ToString();

        vec = _gageMax[2].localScale;
        vec.x = weapon.guardMax * _gageSize;
        _gageMax[2].localScale = vec;
        _gageVal[2].text = weapon.guardMax.ToString();

        vec = _gageCurrent[0].localScale;
        vec.x = info.attackOpt * _gageSize;
        _gageCurrent[0].localScale = vec;

        vec = _gageCurrent[1].localScale;
        vec.x = info.criticalOpt * _gageSize;
        _gageCurrent[1].localScale = vec;

        vec = _gageCurrent[2].localScale;
        vec.x = info.guardOpt * _gageSize;
        _gageCurrent[2].localScale = vec;

        // The raise bars start empty; Update widens them from the current values.
        for (int i = 0; i < 3; i++)
        {
            vec = _gageUp[i].localScale;
            vec.x = 0;
            _gageUp[i].localScale = vec;
        }

        skillParameter skillData = DataManager.skill.get(weapon.skill);

        if (skillData != null)
        {
            // Literal backslash-n sequences are removed from the skill name; names longer than 8
            // characters get a narrower label scale of 26 instead of 30.
            string str = skillData.name.Replace("\\n", string.Empty);
            _spEffect.text = str;
            Vector3 scale = _spEffect.transform.localScale;
            if (str.Length > 8)
            {
                scale.x = 26;
            }
            else
            {
                scale.x = 30;
            }
            _spEffect.transform.localScale = scale;
        }
        else
        {
            _spEffect.text = string.Empty;
        }
    }


    private void ApplyNewWeaponData()
    {
        // Parameter stepping always starts; cap stepping starts only for an evolution, whose caps
        // belong to the new weapon.
        _animateMax = false;
        _animatePara = true;

        if (_composeResult.prev.weaponid != _composeResult.now.weaponid)
        {
            CharaLvInfo now = _composeResult.now;
            weaponParameter weapon = DataManager.weapon.get(now.weaponid);

            _weaponName.text = weapon.name;
            int idx = weapon.rank;
            _weaponRank.spriteName = _weaponRankIconName[idx];

            _gageVal[0].text = weapon.attackMax.ToString();
            _gageVal[1].text = weapon.criticalMax.ToString();
            _gageVal[2].text = weapon.guardMax.ToString();

            skillParameter skillData = DataManager.skill.get(weapon.skill);
            if (skillData != null)
            {
                string str = skillData.name.Replace("\\n", string.Empty);
                _spEffect.text = str;
                Vector3 scale = _spEffect.transform.localScale;
                if (str.Length > 8)
                {
                    scale.x = 26;
                }
                else
                {
                    scale.x = 30;
                }
                _spEffect.transform.localScale = scale;
            }
            else
            {
                _spEffect.text = string.Empty;
            }

            // The first label in the info message, counting inactive ones, gets the localized text
            // around the new weapon's name.
            _infoMsg.SetActive(true);
            UILabel[] labels = _infoMsg.GetComponentsInChildren<UILabel>(true);
            if (labels[0] != null)
            {
                labels[0].text = Text.Get("PanelWeaponEffect_613") + weapon.name + Text.Get("PanelWeaponEffect_614");
            }

            // The old model is hidden, not destroyed, and the new one is placed under the same
            // holder.
            _weaponModelBefore.SetActive(false);
            SetWeaponAfter(_weaponAfter);

            _animateMax = true;
        }
    }


    private void SetWeaponBefore(int weaponId)
    {
        // The model is parented to the holder that Update rotates.
        _weaponModelBefore = CharacterFactory.CreateWeapon(weaponId);
        Transform trans = _weaponModelBefore.transform;
        trans.parent = _nullWeapon;

        // Layerの構造が入る前から直接子要素にMeshFilterとかあったので残しておく
        int layer = LayerMask.NameToLayer("Player");
        SetLayerRecursively(_weaponModelBefore, layer);

        // アニメーションをOFFにする
        _weaponModelBefore.animation.enabled = false;

        Mesh mesh = null;
        MeshFilter filter = _weaponModelBefore.GetComponent<MeshFilter>();
        if (filter == null)
        {
            // Without a MeshFilter on the root, the first one among its children, including
            // inactive ones, supplies the bounds.
            MeshFilter[] filters = _weaponModelBefore.GetComponentsInChildren<MeshFilter>(true);
            if (filters != null && filters.Length > 0)
            {
                mesh = filters[0].mesh;
            }
        }
        else
        {
            mesh = filter.mesh;
        }

        if (mesh != null)
        {
            Bounds bounds = mesh.bounds;

            // モデルの中心を調整
            Vector3 scale = Vector3.one;
            // The model is scaled to a depth of one unit and centred along z. E.g. a depth of 2
            // and a centre of 0.5 give scale 0.5, holder z 0.65 and model z -0.5; depths under
            // about 0.77 hit the 1.3 cap.
            scale *= (1.0f / bounds.size.z);
            Vector3 fixPos = Vector3.zero;
            fixPos.z = bounds.center.z + (0.4f - (bounds.center.z * scale.z));
            _nullWeapon.localPosition = fixPos;

            if (scale.x > 1.3f)
            {
                scale.x = 1.3f;
                scale.y = 1.3f;
                scale.z = 1.3f;
            }

            trans.localScale = scale;

            fixPos = Vector3.zero;
            fixPos.z = -bounds.center.z;
            trans.localPosition = fixPos;
        }
        else
        {
            // Without a mesh the model is hidden, but the holder is still shown.
            DebugUtils.LogError("Weapon MeshFilter == null! weaponId = " + weaponId);
            _weaponModelBefore.SetActive(false);
        }

        weaponParameter weaponExcel = DataManager.weapon.get(weaponId);
        // Bows override the fitted scale with BOWSIZE.
        if (weaponExcel.type == WeaponKind.BOW)
        {
            trans.localScale = new Vector3(BOWSIZE, BOWSIZE, BOWSIZE);
        }

        _nullChara3d.SetActive(true);
    }


    private void SetWeaponAfter(int weaponId)
    {
        // Uses the same placement as SetWeaponBefore; it is only reached for an evolution, so
        // _objEffect already exists.
        _weaponModelAfter = CharacterFactory.CreateWeapon(weaponId);
        Transform trans = _weaponModelAfter.transform;
        trans.parent = _nullWeapon;

        // Layerの構造が入る前から直接子要素にMeshFilterとかあったので残しておく
        int layer = LayerMask.NameToLayer("Player");
        SetLayerRecursively(_weaponModelAfter, layer);

        // アニメーションをOFFにする
        _weaponModelAfter.animation.enabled = false;

        Mesh mesh = null;
        MeshFilter filter = _weaponModelAfter.GetComponent<MeshFilter>();
        if (filter == null)
        {
            MeshFilter[] filters = _weaponModelAfter.GetComponentsInChildren<MeshFilter>(true);
            if (filters != null && filters.Length > 0)
            {
                mesh = filters[0].mesh;
            }
        }
        else
        {
            mesh = filter.mesh;
        }

        if (mesh != null)
        {
            Bounds bounds = mesh.bounds;

            // モデルの中心を調整
            Vector3 scale = Vector3.one;
            scale *= (1.0f / bounds.size.z);
            Vector3 fixPos = Vector3.zero;
            fixPos.z = bounds.center.z + (0.4f - (bounds.center.z * scale.z));
            _nullWeapon.localPosition = fixPos;

            if (scale.x > 1.3f)
            {
                scale.x = 1.3f;
                scale.y = 1.3f;
                scale.z = 1.3f;
            }

            trans.localScale = scale;

            fixPos = Vector3.zero;
            fixPos.z = -bounds.center.z;
            trans.localPosition = fixPos;
        }
        else
        {
            DebugUtils.LogError("Weapon MeshFilter == null! weaponId = " + weaponId);
            _weaponModelAfter.SetActive(false);
        }

        weaponParameter weaponExcel = DataManager.weapon.get(weaponId);
        if (weaponExcel.type == WeaponKind.BOW)
        {
            trans.localScale = new Vector3(BOWSIZE, BOWSIZE, BOWSIZE);
        }

        // Activates the evolution effect created in Initialize.
        _objEffect.SetActive(true);
    }


    private void SetLayerRecursively(GameObject obj, int layer)
    {
        // Sets the layer on the object and on every descendant.
        obj.layer = layer;
        Transform trans = obj.transform;
        Transform child = null;
        for (int i = 0, cnt = trans.childCount; i < cnt; ++i)
        {
            child = trans.GetChild(i);
            child.gameObject.layer = layer;
            if (child.childCount > 0)
            {
                SetLayerRecursively(child.gameObject, layer);
            }
        }
    }


    private void PlaySE()
    {
        // The jingle plays only when Initialize was passed a playSE of true.
        if (_playSE)
        {
            SoundManager.GetSePlayer().PlaySE("JINGLE_LEVEL_UP");
        }
    }

}
