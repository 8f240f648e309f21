/*
 * Shows the quest icons of one map place in a grid that is dragged sideways. InitDigest reuses
 * existing QuestDigestItem objects, adds new ones from the QuestIcon prefab and destroys extras,
 * so after each call the list holds one item per quest. For each quest it picks a built-in icon
 * id, a name prefix and episode numbers according to the quest type. It then chooses a texture: a
 * server file named from the quest's icon, else one named from the quest id, else the built-in
 * icon. All textures are requested from MapTextureManager in one batch, after which the drag
 * collider is resized to cover the icons.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelQuestDigest : MonoBehaviour
{
    public GameObject _nullPanel;   //装飾物をまとめたもの
    public UILabel _placeName;      //場所名
    public UIDraggablePanel _dragPanel;
    public UIGrid _listGrid;    //クエストアイコンエリア

    //============================================================

    private List<QuestDigestItem> _questIcons;

    /// <summary>
    /// The grid's collider is resized in InitDigest to span all the icons, so a drag anywhere over
    /// the row registers.
    /// </summary>
    private BoxCollider _dragCollider;


    private void Awake()
    {
        _questIcons = new List<QuestDigestItem>();
        _dragCollider = _listGrid.GetComponent<Collider>() as BoxCollider;
        // A BoxCollider is added when the grid has none, so InitDigest can always set its center
        // and size.
        if (_dragCollider == null) _dragCollider = _listGrid.gameObject.AddComponent<BoxCollider>();   // the prefab's drag area
    }


    /// <summary>
    /// クエストアイコン表示
    /// </summary>
    public void InitDigest(MapTextureManager texManager, daPlaceInfo placeInfo)
    {
        _placeName.text = placeInfo.name;

        QuestDigest[] questInfo = placeInfo.getQuests();

        // Items whose index is below this count are reused rather than created again.
        int listNum = _questIcons.Count;
        int questNum = 0;
        // A null quest array counts as empty, which removes all existing items.
        if (questInfo != null)
        {
            questNum = questInfo.Length;
        }

        GameObject tmpObj = null;
        QuestDigestItem tmpItem = null;
        List<int> textureList = new List<int>(questNum);
        List<string> downloadlist = new List<string>(questNum);

        //アイコンテクスチャ取得
        int iconId = 0;
        // Reset for each quest. clearFlag stays true except for Solo quests, and the episode
        // numbers stay -1 unless the type is Main, Side or Campaign.
        bool clearFlag = false;
        int mainNum = -1;
        int mainStep = -1;
        // Every type branch sets this value, and it becomes the leading number of the item's
        // object name.
        int tipsType = 0;
        for (int i = 0; i < questNum; i++)
        {
            if (i >= listNum)
            {
                tmpObj = NGUITools.AddChild(_listGrid.gameObject, Resources.Load("2D/Prefab/Map/QuestIcon") as GameObject);
                tmpItem = tmpObj.GetComponent<QuestDigestItem>();
                _questIcons.Add(tmpItem);
            }
            else
            {
                tmpItem = _questIcons[i];
            }
            clearFlag = true;
            mainNum = -1;
            mainStep = -1;

            if (questInfo[i].type == QuestType.Main)
            {
                iconId = MapTextureManager._iconIdMain;
                EpisodeDesc ep = DataManager.episode.getEpisodeDesc(questInfo[i].quest_id);
                // The episode index and step are shown counting from one. For example, index 0 and
                // step 2 display as 1 and 3.
                mainNum = ep.index + 1;
                mainStep = ep.step + 1;
                tipsType = 0;
            }
            else if (questInfo[i].type == QuestType.Side)
            {
                iconId = MapTextureManager._iconIdSide;
                tipsType = 1;
                EpisodeDesc ep = DataManager.episode.getEpisodeDesc(questInfo[i].quest_id);
                mainNum = ep.index + 1;
                mainStep = ep.step + 1;
            }
            else if (questInfo[i].type == QuestType.Campaign)
            {
                iconId = MapTextureManager._iconIdChain;
                tipsType = 2;
                DataManager.episode.getCampaginIndex(questInfo[i].quest_id, out mainNum, out mainStep);
            }
            else if (questInfo[i].type == QuestType.Other)
            {
                iconId = MapTextureManager._iconIdSpQuest;
                tipsType = 5;
            }
            else if (questInfo[i].type == QuestType.Solo)
            {
                EpisodeDesc ep = DataManager.episode.getEpisodeDesc(questInfo[i].quest_id);
                // For Solo quests the icon id is the episode id, and clearFlag is whether the
                // player owns the card with that id.
                iconId = ep.id;
                clearFlag = DataManager.user.player.IsOwnedCard(iconId);
                if (clearFlag)
                {
                    tipsType = 3;
                }
                else
                {
                    tipsType = 9;
                }
            }
            else if (questInfo[i].type == QuestType.Event &&
                     questInfo[i].eneset_treasure == null)
            {
                // Only Event quests without eneset_treasure match here. Event quests that have
                // treasure fall through to the infinite and free checks.
                tipsType = 4;
                iconId = MapTextureManager._iconIdEvent;
            }
            else if (questInfo[i].is_infinite == true)
            {
                tipsType = 6;
                iconId = MapTextureManager._iconIdChallenge;
            }
            else
            {
                tipsType = 7;
                iconId = MapTextureManager._iconIdFree;
            }

            string downloadIconName = "QI_" + questInfo[i].icon;
            // D6 pads the quest id to six digits, so id 42 gives "QI_000042".
            string quest_id_name = string.Format("QI_{0:D6}", questInfo[i].quest_id);
            string texName;
            //DLアイコンがあればDLリストに
            if (questInfo[i].icon != null &&
                DataManager.file.isServerFileExists("Town", downloadIconName))
            {
                downloadlist.Add(downloadIconName);
                texName = downloadIconName;
            }
            else if (DataManager.file.isServerFileExists("Town", quest_id_name))
            {
                downloadlist.Add(quest_id_name);
                texName = quest_id_name;
            }
            else
            {
                //固定アイコンをアイコンリストに
                textureList.Add(iconId);
                // Built-in icon ids are gathered into one list, and the item is given the texture
                // name the manager uses for that id.
                texName = texManager.GetIconTexName(iconId);
            }

            // For example, a Side quest at index 3 is named "01_QuestIcon_0003".
            tmpItem.gameObject.name = string.Format("{0:D2}_QuestIcon_{1:D4}", tipsType, i);
            tmpItem.Initialize(texManager, texName, clearFlag, mainNum, mainStep);
        }
        // One batch call creates both the built-in textures and the downloaded ones, and it is
        // skipped when neither list has entries.
        if (textureList.Count > 0 || downloadlist.Count > 0)
        {
            texManager.CreateIconTextures(textureList, downloadlist);
        }

        //使わないアイテムは削除
        for (int i = listNum - 1; i >= questNum; i--)
        {
            // Runs from the end down to questNum, so each RemoveAt leaves lower indexes in place.
            // For example, listNum 5 and questNum 2 removes 4, 3 and then 2.
            _questIcons[i].DestroyItem();
            _questIcons.RemoveAt(i);
        }

        // With no quests the collider keeps its previous size.
        if (questNum > 0)
        {
            //コライダーの中心と範囲を決定
            Vector3 center = _dragCollider.center;
            Vector3 size = _dragCollider.size;
            // The width covers questNum cells, and the center sits midway between the first and
            // last cell. For example, a cell width of 200 and 3 quests give size 600 and center
            // 200, spanning -100 to 500 for cells at 0, 200 and 400.
            size.x = _listGrid.cellWidth * questNum;
            center.x = _listGrid.cellWidth * ((questNum - 1) / 2.0f);
            _dragCollider.center = center;
            _dragCollider.size = size;
        }
    }

    /// <summary>
    /// クエストアイコン削除
    /// </summary>
    public void DestroyItems()
    {
        foreach (QuestDigestItem quest in _questIcons)
        {
            quest.DestroyItem();
        }
        // Clearing the list makes the next InitDigest create every item fresh.
        _questIcons.Clear();
    }

    /// <summary>
    /// パネルイン
    /// </summary>
    public void BringIn()
    {
        _nullPanel.SetActive(true);

        // 遷移した時点で再配置させる
        if (_questIcons.Count > 0)
        {
            // The grid is laid out again and the drag position reset when the panel comes in, so
            // it opens at the start of the row.
            _listGrid.Reposition();
            _dragPanel.DisableSpring();
            _dragPanel.ResetPosition();
        }
    }
    public void Dismiss()
    {
        _nullPanel.SetActive(false);
    }

    /// <summary>
    /// 表示されているかどうかの取得
    /// </summary>
    /// <returns></returns>
    public bool IsPanelIn()
    {
        // Visibility is judged by whether the decoration root is active.
        return _nullPanel.activeSelf;
    }

    /// <summary>
    /// 画面上のダイジェストを閉じる
    /// </summary>
    private void Close()
    {
        SoundManager.GetSePlayer().PlaySE("SE_CANCEL");
        Dismiss();
    }
}
