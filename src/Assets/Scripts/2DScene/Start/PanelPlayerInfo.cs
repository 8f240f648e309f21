/*
 * Shows the player's currencies, owned card count and experience left to the next rank when
 * BringIn is called, and hides them on Dismiss. The values are read again from
 * DataManager.user.player on each BringIn and formatted with thousands separators. Each value
 * label is narrowed horizontally when its text runs past ten characters.
 */
using UnityEngine;

public class PanelPlayerInfo : MonoBehaviour
{
    public GameObject _nullPanel;   //装飾物をまとめたもの

    //アイテム表示
    public UILabel[] _itemNum;

    //編成／所持数
    public UILabel _ownCardNum;

    //ランクアップ
    public UILabel _infoRankUp;
    public UILabel _restExpVal;

    //============================================================

    private Transform _myTrans;
    /// <summary>
    /// The panel is moved to z -1 while shown, and Dismiss puts it back at zero.
    /// </summary>
    private readonly Vector3 _activePos = new Vector3(0f, 0f, -1f);
    private readonly int _maxValTxtNum = 10;
    /// <summary>
    /// This is the normal x scale of a value label, which is reduced for long text.
    /// </summary>
    private readonly float _defValFontSize = 38f;

    private void Awake()
    {
        //初期状態は非表示にしておく．
        _nullPanel.SetActive(false);
        // the labels the scene held
        if (_itemNum.Length == 0)
        {
            // When no labels are assigned, one UILabel is created per ValType entry under the
            // panel root and named, for example, "_itemNum_Stone".
            _itemNum = new UILabel[(int)ValType.Max];
            for (int i = 0; i < _itemNum.Length; i++)
            {
                _itemNum[i] = NGUITools.AddChild<UILabel>(_nullPanel);
                _itemNum[i].name = "_itemNum_" + (ValType)i;
            }
        }

        //メインのトランスフォームを取得しておく
        _myTrans = transform;
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void BringIn()
    {
        SoundManager.GetSePlayer().PlaySE("SE_TOUCH");
        _myTrans.localPosition = _activePos;
        _nullPanel.SetActive(true);

        //アイテム情報を更新

        int stone = DataManager.user.player.soulStone;

        int exp = 0;
        // Each item key is checked first, so a missing entry shows 0 instead of throwing.
        if (DataManager.user.player.item.ContainsKey(10))
        {
            exp = DataManager.user.player.item[10];
        }

        int coin = 0;
        if (DataManager.user.player.item.ContainsKey(11))
        {
            coin = DataManager.user.player.item[11];
        }

        int ring = 0;
        if (DataManager.user.player.item.ContainsKey(13))
        {
            ring = DataManager.user.player.item[13];
        }

        _itemNum[(int)ValType.Stone].text = stone.ToString("#,0");
        _itemNum[(int)ValType.Gold].text = exp.ToString("#,0");
        _itemNum[(int)ValType.ArcanaCoin].text = coin.ToString("#,0");
        _itemNum[(int)ValType.Ring].text = ring.ToString("#,0");
        for (int i = 0; i < (int)ValType.Max; i++)
        {
            Vector3 tmpScale = _itemNum[i].transform.localScale;
            // Long text is squeezed in proportion to its length. For example, "1,234,567,890" has
            // 13 characters and gives 38 * 10 / 13, about 29.2, while ten characters or fewer keep
            // 38.
            if (_itemNum[i].text.Length > _maxValTxtNum)
            {
                tmpScale.x = _defValFontSize * _maxValTxtNum / _itemNum[i].text.Length;
            }
            else
            {
                tmpScale.x = _defValFontSize;
            }
            _itemNum[i].transform.localScale = tmpScale;
        }

        //所持アルカナ数
        int ownNum = DataManager.user.player.card.Length;
        int keepNum = DataManager.user.player.cardMax;
        _ownCardNum.text = ownNum + "/" + keepNum;

        //ランクアップ情報を取得
        if (DataManager.user.player.next_exp < 0)
        {
            _restExpVal.text = Text.Get("PanelDownload_867");
        }
        else
        {
            // The remaining experience is next_exp minus disp_exp. For example, 1500 - 1200 shows
            // 300.
            int restExp = DataManager.user.player.next_exp - DataManager.user.player.disp_exp;
            _restExpVal.text = restExp.ToString();
        }
    }

    public void Dismiss()
    {
        _myTrans.localPosition = Vector3.zero;
        _nullPanel.SetActive(false);

        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
    }
   
    /// <summary>
    /// Tweenイベント
    /// </summary>
    private void TweenEventReceiver()
    {
    }

    private enum PanelTweenState
    {
        In = 0,
        Stay,
        Out,

        Max,
    }

    /// <summary>
    /// Each entry indexes _itemNum, and Max is the number of labels.
    /// </summary>
    private enum ValType
    {
        Stone = 0,
        Gold,
        ArcanaCoin,
        Ring,

        Max,
    }
}
