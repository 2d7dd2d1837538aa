/*
 * Checks the spoken reads and refusals of four point-spending panels: fate bonus, forge, develop
 * and martial training. Small builders create stats, upgrade items, books and prefabs. The Open
 * helpers build each panel inactive, set its private fields by name, route its ScriptableObject
 * events to the panel's handlers through Listen, then activate and open it. Tests press keys and
 * read world.Event() or world.QueuedTexts(), then check stored values such as points and fill
 * amounts to show whether an action actually ran. A max-count convert list decides whether forging
 * or training is allowed, and NoCount allows none.
 */
using System.Collections.Generic;
using Mortal.Core;
using Mortal.Tests.Mod;
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.StoryScreens.StoryKit;

namespace Mortal.Tests.StoryScreens
{
    /// <summary>The panels where the player spends points: fate bonus, forge, develop and martial training.</summary>
    public class UpgradeScreenTests
    {
        /// <summary>
        /// A GameStat with its type and raw value set; tests later compare its FinalValue.
        /// </summary>
        static GameStat Stat(GameStatType type, int value) =>
            Set(Set(ScriptableObject.CreateInstance<GameStat>(), "_type", type), "_value", value);

        /// <summary>
        /// An empty convert list used as the max-count source when no count is wanted. With it, the
        /// forge reads 最大次数 0/0 and refuses with 本次可用次数已用尽.
        /// </summary>
        static StatConvertCollectionData NoCount() =>
            Set(ScriptableObject.CreateInstance<StatConvertCollectionData>(), "_list", new List<StatConvertData>());

        /// <summary>A prefab: active itself, under an inactive holder, so only its copies wake.</summary>
        static T Prefab<T>(string name) where T : Component => Add<T>(Add<RectTransform>(null, "Prefabs", false).transform, name);

        /// <summary>
        /// Each label is named after its field, so a test can find it by that name, as the forge
        /// theory does with _pointProgress.
        /// </summary>
        static void Texts(Component owner, Transform parent, params string[] fields)
        {
            foreach (string field in fields) Set(owner, field, Label(parent, "", field));
        }

        /// <summary>
        /// Images are named after their fields in the same way as Texts.
        /// </summary>
        static void Images(Component owner, Transform parent, params string[] fields)
        {
            foreach (string field in fields) Set(owner, field, Add<Image>(parent, field));
        }

        [Fact]
        public void FateBonusRowsAreReadAndARaiseWithNoFateLeftIsRefused()
        {
            using (var world = new ModWorld())
            {
                Scene(world, "PlayerStat/life", "体力", "PlayerStat/stamina", "内力");
                // One fate point, which is enough for exactly one raise.
                GameStat fate = Stat(GameStatType.命運, 1);
                FateBonusPanel panel = Add<FateBonusPanel>(null, "FateBonus", false);
                Transform w = Window(panel, panel.OnPanelOpen);
                Label(w, "二周目继承", "Title");
                InputActionAsset actions = Actions("UI/Plus", "UI/Minus");
                Set(panel, "_inputActionAsset", actions);
                Set(panel, "_plusAction", InputActionReference.Create(actions.FindAction("UI/Plus")));
                Set(panel, "_minusAction", InputActionReference.Create(actions.FindAction("UI/Minus")));
                Set(panel, "_canvasGroup", Add<CanvasGroup>(panel.transform, "Blocker"));
                Button start = Add<Button>(w, "Start"), reset = Add<Button>(w, "Reset");
                // Persistent listeners bind by method name, as a scene-saved button would. Start
                // runs OpenStartConfirm, which shows the Confirm object checked at the end.
                start.onClick.AddPersistentListener(panel, "OpenStartConfirm");
                reset.onClick.AddPersistentListener(panel, "ResetAll");
                Set(panel, "_interactableButtons", new Selectable[] { start, reset });
                Set(panel, "_menuToggleButtons", new[] { Tab(w, "属性"), Tab(w, "人际"), Tab(w, "事迹") });
                CommonPanel[] pages = { Card(w, "Property", true), Card(w, "Social", true), Card(w, "Flag", true) };
                Set(panel, "_panels", pages);
                Set(panel, "_propertyContainer", pages[0].transform);
                Set(panel, "_confirmBonusPanel", Add<RectTransform>(w, "Confirm").gameObject);
                // One row prefab serves both models. It spends from the shared fate stat and adds
                // _addPoint, which is 5, per raise.
                FateBonusProperty row = Prefab<FateBonusProperty>("Row");
                row.gameObject.AddComponent<Button>();
                Set(row, "_selectObject", Add<RectTransform>(row.transform, "Select").gameObject);
                Set(row, "_fateStat", fate);
                Texts(row, row.transform, "_nameText", "_valueText", "_addValueText");
                Images(row, row.transform, "_barImage");
                Set(row, "_addPoint", 5);
                Set(row, "_addButton", Add<Button>(row.transform, "Add"));
                Set(row, "_minusButton", Add<Button>(row.transform, "Minus"));
                Set(row, "_modifyEvent", ScriptableObject.CreateInstance<GameEvent>());
                var models = new List<FateBonusPropertyModel>();
                // Two property models, 體力 at 50 and 內力 at 30, both built from the row prefab.
                foreach (GameStat stat in new[] { Stat(GameStatType.體力, 50), Stat(GameStatType.內力, 30) })
                    models.Add(Set(Set(new FateBonusPropertyModel(), "_stat", stat), "_prefab", row.gameObject));
                Set(panel, "_propertyData", Set(ScriptableObject.CreateInstance<PlayerBonusStatData>(), "_list", models.ToArray()));
                // Social and flag data are empty, so those pages have no rows.
                Set(panel, "_socialData", Set(ScriptableObject.CreateInstance<SocialBonusStatData>(), "_list", new FateBonusSocialModel[0]));
                Set(panel, "_flagData", Set(ScriptableObject.CreateInstance<FlagBonusStatData>(), "_list", new FateBonusFlagModel[0]));
                panel.gameObject.SetActive(true);

                // Open runs as a coroutine, and Settle lets it finish before the read. The read
                // gives the title, remaining fate 1 and the F1 hint.
                panel.StartCoroutine(panel.Open());
                Settle();
                Assert.Equal("selection\t二周目继承，剩余命运点 1，F1朗读操作和当前项目的加减规则", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t内力 30", world.Event());
                Press(Key.UpArrow);
                // Ctrl+Right raises 体力 by 5, from 50 to 55, spending the one fate point and
                // leaving 0.
                Press(Key.RightArrow, Key.LeftCtrl);
                Assert.Equal("selection\t体力 55，消耗命运点 1，剩余命运点 0", world.Event());
                Press(Key.DownArrow);
                // With 0 fate left, raising 内力 is refused and read as 不可增加. Fate is still 0
                // afterwards, so the refusal spent nothing.
                Press(Key.RightArrow, Key.LeftCtrl);
                Assert.Equal("selection\t内力 30，不可增加，剩余命运点 0", world.Event());
                Assert.Equal(0, fate.FinalValue);
                // Plain Right leaves the rows for the start button, which is usable; Enter on it
                // shows Confirm.
                Press(Key.RightArrow);
                Assert.Equal("selection\t开始游戏，可用", world.Event());
                Press(Key.Enter);
                Assert.True(w.Find("Confirm").gameObject.activeSelf);
            }
        }

        /// <summary>
        /// levelPoints[i] is the points needed at level i. The read shows level against the number
        /// of levels and points against levelPoints[level]. The dart, at level 1 of {3, 5, 8},
        /// reads 1 / 3 and 0 / 5; the stone, at level 0 of {2, 4}, reads 0 / 2 and 0 / 2. Every
        /// item costs 10 silver.
        /// </summary>
        static UpgradeItemData UpgradeItem(string key, UpgradeItemType type, int level, params int[] levelPoints)
        {
            var item = ScriptableObject.CreateInstance<UpgradeItemData>();
            Set(item, "_key", key);
            Set(item, "_itemType", type);
            Set(item, "_currentLevel", level);
            Set(item, "_costMoney", 10);
            var levels = new UpgradeItemLevel[levelPoints.Length];
            for (int i = 0; i < levels.Length; i++) levels[i] = Set(new UpgradeItemLevel(), "_levelPoints", levelPoints[i]);
            Set(item, "_upgradeLevels", levels);
            Set(item, "_combatRelationItem", new UpgradeRelationItem[0]);
            Set(item, "_battleRelationItem", new UpgradeRelationItem[0]);
            return item;
        }

        /// <summary>
        /// Player data whose weapon upgrade list and default weapon slots 1, 2 and so on hold the
        /// given items in order. The develop test later asks it for the 平射 item.
        /// </summary>
        static PlayerStatManagerData Player(params UpgradeItemData[] weapons)
        {
            var player = ScriptableObject.CreateInstance<PlayerStatManagerData>();
            Set(player, "_weaponUpgradeItems", Set(ScriptableObject.CreateInstance<UpgradeItemCollectionData>(), "_list", new List<UpgradeItemData>(weapons)));
            for (int i = 0; i < weapons.Length; i++) Set(player, "_defaultUpgradeWeapon" + (i + 1), weapons[i]);
            return player;
        }

        /// <summary>The forge panel over the player's two weapons, opened, its item buttons shown from the start or left
        /// for the caller to show; the count each opening allows comes from maxCount (none when null).</summary>
        static List<GameObject> OpenForge(bool itemsShown, StatConvertCollectionData maxCount = null)
        {
            // The forge's own stat fields hold 5 forge points and 100 silver.
            UpgradePanel panel = Add<UpgradePanel>(null, "Forge", false);
            Transform w = Window(panel, panel.OnPanelOpen);
            CommonPanel page = Card(w, "Weapons", true);
            Set(panel, "_panels", new[] { page });
            Toggle weapons = Add<Toggle>(w, "WeaponsTab");
            Label(weapons.transform, "暗器");
            Set(panel, "_defaultToggle", weapons);
            Set(panel, "_toggleButtons", new[] { weapons });
            Set(panel, "_detailPanel", Card(w, "Detail", true));
            // With no max-count source given, NoCount is used and nothing can be forged.
            Set(panel, "_maxDataConvert", maxCount ?? NoCount());
            Set(panel, "_pointData", Stat(GameStatType.鍛造, 5));
            Set(panel, "_moneyData", Stat(GameStatType.銀兩, 100));
            foreach (string button in new[] { "_upgradeButton", "_nextLevelButton", "_developButton", "_closeButton" })
                Set(panel, button, Button(w, "", button));
            Set(panel, "_upgradeMenuToggleButton", Tab(w, "锻造"));
            Set(panel, "_nextLevelMenuToggleButton", Tab(w, "下一级"));
            Texts(panel, w, "_nameText", "_levelText", "_pointText", "_moneyText", "_nextLevelText", "_combatDescText", "_battleDescText", "_descText", "_maxCountText");
            Images(panel, w, "_levelProgress", "_pointProgress", "_iconImage");
            // Light start and end points and a trail prefab for the light point an upgrade sends.
            // The theory test runs 90 host steps so it lands.
            Set(panel, "_lightStart", Add<RectTransform>(w), "_lightEnd", Add<RectTransform>(w), "_lightPointTrailPrefab", Prefab<RectTransform>("Trail").gameObject);
            var chosen = ScriptableObject.CreateInstance<UpgradeItemButtonEvent>();
            var response = new UpgradeItemButtonUnityEvent();
            // Choosing an item raises the chosen event, and this listener passes the item button
            // to UpdateCurrentSelectedItem.
            response.AddListener(panel.UpdateCurrentSelectedItem);
            Listen<UpgradeItemButtonEventListener>(chosen, response);
            var items = new List<GameObject>();
            foreach (var type in new[] { UpgradeItemType.平射, UpgradeItemType.拋射 })
            {
                UpgradeItemButton item = Add<UpgradeItemButton>(page.transform, type.ToString(), false);
                Set(item, "_itemType", type);
                Set(item, "_onSelectedEvent", chosen);
                Texts(item, item.transform, "_nameText", "_levelText");
                Images(item, item.transform, "_levelProgress", "_pointProgress", "_iconImage");
                // Each item's toggle drives OnItemSelecteed, so setting isOn selects or clears
                // that item.
                item.gameObject.AddComponent<Toggle>().onValueChanged.AddListener(item.OnItemSelecteed);
                // When itemsShown is false the buttons stay inactive, for the caller to activate
                // after Open.
                item.gameObject.SetActive(itemsShown);
                items.Add(item.gameObject);
            }
            panel.gameObject.SetActive(true);

            panel.StartCoroutine(panel.Open());
            Settle();
            return items;
        }

        [Fact]
        public void ForgeItemsAreReadWhenChosenAndAnUpgradeWithNoCountLeftIsRefused()
        {
            using (var world = new ModWorld())
            {
                Scene(world, "Equip/Name/Dart", "袖箭", "Equip/Name/Stone", "飞蝗石");
                // Dart at level 1 and stone at level 0; UpgradeItem shows how their reads come
                // out.
                UpgradeItemData dart = UpgradeItem("Dart", UpgradeItemType.平射, 1, 3, 5, 8), stone = UpgradeItem("Stone", UpgradeItemType.拋射, 0, 2, 4);
                Player(dart, stone);
                OpenForge(true);
                Assert.Equal("selection\t袖箭，等级 1 / 3，点数 0 / 5，花费银两 10，最大次数 0/0", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t飞蝗石，等级 0 / 2，点数 0 / 2，花费银两 10，最大次数 0/0", world.Event());
                // Right moves to the operation buttons. With no count allowed, the forge is read
                // as unusable with the reason.
                Press(Key.RightArrow);
                Assert.Equal("selection\t操作，锻造，不可用，本次可用次数已用尽", world.Event());
                // The event file is deleted so the Enter re-announcement is a fresh event. The
                // stone's points stay 0, so no upgrade ran.
                System.IO.File.Delete(world.EventPath);
                Press(Key.Enter);
                Assert.Equal("selection\t操作，锻造，不可用，本次可用次数已用尽", world.Event());
                Assert.Equal(0, stone.CurrentPoints);
            }
        }

        [Fact]
        public void ForgeItemsThatAppearAfterThePanelOpensAreReadOnEnter()
        {
            using (var world = new ModWorld())
            {
                Scene(world, "Equip/Name/Dart", "袖箭", "Equip/Name/Stone", "飞蝗石");
                Player(UpgradeItem("Dart", UpgradeItemType.平射, 1, 3, 5, 8), UpgradeItem("Stone", UpgradeItemType.拋射, 0, 2, 4));
                // The items are activated only after Open, and Enter must still find and read the
                // first one, the dart.
                List<GameObject> items = OpenForge(false);
                items.ForEach(item => item.SetActive(true));
                Settle();
                System.IO.File.Delete(world.EventPath);
                Press(Key.Enter);
                Assert.Equal("selection\t袖箭，等级 1 / 3，点数 0 / 5，花费银两 10，最大次数 0/0", world.Event());
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ForgeUpgradeLandingAfterTheChoiceMovedOrWasClearedRefreshesTheUpgradedItem(bool cleared)
        {
            using (var world = new ModWorld())
            {
                Scene(world);
                UpgradeItemData dart = UpgradeItem("Dart", UpgradeItemType.平射, 1, 3, 5, 8);
                Player(dart, UpgradeItem("Stone", UpgradeItemType.拋射, 0, 2, 4));
                // A rate convert over a forge stat of 2 supplies a max count, so this forge can
                // run.
                List<GameObject> items = OpenForge(true, Set(ScriptableObject.CreateInstance<StatConvertCollectionData>(), "_list",
                    new List<StatConvertData> { Set(ScriptableObject.CreateInstance<GameStatRateConvertData>(), "_statData", Stat(GameStatType.鍛造, 2)) }));
                // The dart button's point bar, found by its field name.
                Image dartPoints = items[0].transform.Find("_pointProgress").GetComponent<Image>();

                // the dart chosen and forged, then the stone chosen or the choice cleared while the light point flies
                items[0].GetComponent<Toggle>().isOn = true;
                Press(Key.RightArrow);
                Press(Key.Enter);
                // cleared true turns the dart's toggle off, clearing the choice; cleared false
                // turns the stone's on, moving the choice.
                items[cleared ? 0 : 1].GetComponent<Toggle>().isOn = !cleared;
                // Ninety host steps let the light point land after the choice has already changed.
                HostLoop.Run(90);

                Assert.Equal(1, dart.CurrentPoints);
                // One point toward the 5 the dart needs at level 1 gives 1 / 5 = 0.2. The upgraded
                // dart's bar is refreshed even though it is no longer the chosen item.
                Assert.Equal(0.2f, dartPoints.fillAmount);
            }
        }

        /// <summary>
        /// A develop path to next that needs the given item level and has no extra conditions.
        /// </summary>
        static UpgradeDevelopItem Evolution(UpgradeItemData next, int level) =>
            Set(Set(Set(new UpgradeDevelopItem(), "_nextItem", next), "_requiredLevel", level), "_conditions", new ConditionResultItem[0]);

        [Fact]
        public void DevelopPathsAreReadWithTheirDetailAndAPathAboveTheItemsLevelIsNotDeveloped()
        {
            using (var world = new ModWorld())
            {
                Scene(world, "Equip/Name/Dart", "袖箭", "Equip/Name/Needle", "梅花针", "Equip/Name/Bolt", "连弩",
                    "Equip/Desc/Needle", "细如牛毛。", "Develop/RequireLevel", "需要等级 {0}", "DevelopCondition/ItemLevel", "袖箭达到 {0} 级",
                    "DevelopCondition/FactionLevel", "门派规模 {0}", "DevelopRefund/ForgePoint", "返还锻造点数 {0}", "DevelopRefund/Money", "返还银两 {0}");
                UpgradeItemData dart = UpgradeItem("Dart", UpgradeItemType.平射, 1, 3, 5, 8);
                // Two paths from the dart: Needle at level 1, which the dart has, and Bolt at
                // level 3, which it lacks.
                Set(dart, "_evolutionItems", new[] { Evolution(UpgradeItem("Needle", UpgradeItemType.平射, 0, 4), 1), Evolution(UpgradeItem("Bolt", UpgradeItemType.平射, 0, 6), 3) });
                PlayerStatManagerData player = Player(dart);
                // Faction size 1 is read among each path's conditions as 门派规模 1.
                Set(player, "_stats", Set(ScriptableObject.CreateInstance<PlayerStatData>(), "_list", new List<GameStat> { Stat(GameStatType.門派規模, 1) }));

                DevelopPanel panel = Add<DevelopPanel>(null, "Develop", false);
                CommonPanel window = Card(panel.transform, "Window", false), detail = Card(panel.transform, "Detail", false);
                Transform w = window.transform, d = detail.transform;
                Set(panel, "_commonPanel", window);
                Set(panel, "_detailPanel", detail);
                Set(panel, "_listContainer", Add<RectTransform>(w, "List").transform);
                Set(panel, "_toggleGroup", Add<ToggleGroup>(w));
                Set(panel, "_closeButton", Button(w, "关闭"));
                Set(panel, "_moneyStat", Stat(GameStatType.銀兩, 100));
                Set(panel, "_upgradePointStat", Stat(GameStatType.鍛造, 0));
                Texts(panel, w, "_currentName", "_currentLevel");
                Texts(panel, d, "_detailNameText", "_refundPointText", "_refundMoneyText");
                Images(panel, w, "_currentIcon", "_detailIcon");
                Set(panel, "_developButton", Button(d, "开发"));
                // The develop control is a long-click button on a UI/Hold action with its own
                // PlayerInput. It is added inactive and woken once its fields are set.
                LongClickButton hold = Add<LongClickButton>(d, "Hold", false);
                Set(hold, "_playerInput", Add<PlayerInput>(null));
                Set(hold, "_actionReference", InputActionReference.Create(Actions("UI/Hold").FindAction("UI/Hold")));
                Set(hold, "_fillImage", Add<Image>(hold.transform));
                Set(hold, "_hoverObjects", new GameObject[0]);
                hold.gameObject.SetActive(true);
                Set(panel, "_devButton", hold);
                Set(panel, "_disableText", Label(d, "条件不足", "Disabled").gameObject);
                Set(panel, "_developMenuButton", Tab(d, "开发"));
                Set(panel, "_descContainer", Add<RectTransform>(d, "Desc").transform);
                Set(panel, "_conditionContainer", Add<RectTransform>(d, "Conditions").transform);
                Set(panel, "_descTextPrefab", Prefab<Text>("DescText").gameObject);
                DevelopItemConditionText condition = Prefab<DevelopItemConditionText>("ConditionText");
                Set(condition, "_text", Label(condition.transform, ""));
                Set(condition, "_tickObj", Add<RectTransform>(condition.transform, "Tick").gameObject);
                Set(panel, "_conditionTextPrefab", condition.gameObject);
                var toggled = ScriptableObject.CreateInstance<UpgradeDevelopItemEvent>();
                DevelopItemPanel row = Prefab<DevelopItemPanel>("Path");
                // Toggling a path row raises the toggled event, and the listener passes the path
                // to SetDetailItem.
                row.gameObject.AddComponent<Toggle>().onValueChanged.AddPersistentListener(row, "OnToggleDevelopItem");
                Set(row, "_toggleEvent", toggled);
                Set(row, "_iconImage", new Image[0]);
                Texts(row, row.transform, "_nameText", "_levelText");
                foreach (string obj in new[] { "_publicObj", "_alreadyDev", "_lockObj" })
                    Set(row, obj, Add<RectTransform>(row.transform, obj).gameObject);
                Set(panel, "_itemPrefab", row.gameObject);
                var response = new UpgradeDevelopItemUnityEvent();
                response.AddListener(panel.SetDetailItem);
                Listen<UpgradeDevelopItemEventListener>(toggled, response);
                panel.gameObject.SetActive(true);

                // The forge's develop button: the chosen item, the panel shown, its paths listed.
                panel.SetCurrentItem(dart);
                panel.Show(true);
                // After Show, UpdatePanel lists the paths, and the first one is read with its
                // required level.
                panel.UpdatePanel();
                Settle();
                Assert.Equal("selection\t梅花针，需要等级 1", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t连弩，需要等级 3", world.Event());
                // F reads the focused path's detail: its conditions and refunds, then 不可开发, since
                // the dart is below level 3.
                Press(Key.F);
                Assert.Equal("selection\t连弩，袖箭达到 3 级，门派规模 1，返还锻造点数 3，返还银两 27，不可开发", world.Event());
                // The dart is still the player's 平射 item, so reading the detail developed nothing.
                Assert.Same(dart, player.GetUpgradeItem(UpgradeItemType.平射));
                Press(Key.UpArrow);
                // Enter on the needle path reads its detail as well, now with its description and
                // 可开发.
                Press(Key.Enter);
                Assert.Equal("selection\t梅花针，细如牛毛。，袖箭达到 1 级，门派规模 1，返还锻造点数 3，返还银两 27，可开发", world.Event());
            }
        }

        /// <summary>
        /// A sword-type martial book with one copy and three levels of 4 points each. The levels
        /// have empty learn conditions, and the book has no stat converts.
        /// </summary>
        static Book SwordBook(string id, int level)
        {
            var book = ScriptableObject.CreateInstance<Book>();
            Set(book, "_id", id);
            Set(book, "_martial", true);
            Set(book, "_martialType", MartialType.刀劍);
            Set(book, "_currentCount", 1);
            Set(book, "_currentMartialLevel", level);
            var levels = new MartialLevelData[3];
            for (int i = 0; i < levels.Length; i++)
                levels[i] = Set(Set(ScriptableObject.CreateInstance<MartialLevelData>(), "_points", 4), "_condition", ScriptableObject.CreateInstance<MartialLearnCondition>());
            Set(book, "_martialLevelData", levels);
            Set(book, "_relationStatConvert", new BookLevelStatConvertData[0]);
            return book;
        }

        /// <summary>The martial panel over the given books, with its category pages, detail and training buttons, opened.</summary>
        static MartialPanel OpenMartial(StatConvertCollectionData maxCount, params ItemData[] books)
        {
            // The item database's book list is set to the given books, which are the books the
            // martial panel lists.
            Set(ScriptableObject.CreateInstance<ItemDatabase>(), "_books",
                Set(ScriptableObject.CreateInstance<ItemDataCollection>(), "_list", new List<ItemData>(books)));
            MartialPanel panel = Add<MartialPanel>(null, "Martial", false);
            Transform w = Window(panel, panel.OnPanelOpen);
            Set(panel, "_maxDataConvert", maxCount);
            // Six martial points available to spend.
            Set(panel, "_martialPoint", Stat(GameStatType.武學點數, 6));
            Set(panel, "_defaultButton", Add<Toggle>(w, "SwordTab"));
            var pages = new CommonPanel[5];
            // One page and list per martial category, with the sword list first; SwordTab is the
            // default button.
            string[] lists = { "_panelSword", "_panelFist", "_panelInternal", "_panelWeapon", "_panelEtc" };
            for (int i = 0; i < lists.Length; i++)
            {
                pages[i] = Card(w, lists[i], true);
                MartialListPanel list = Add<MartialListPanel>(pages[i].transform, "List");
                Set(list, "_content", list.transform);
                Set(list, "_toggleGroup", list.gameObject.AddComponent<ToggleGroup>());
                Set(list, "_martialPanel", panel);
                Set(list, "_emptyText", Label(pages[i].transform, "", "Empty").gameObject);
                Set(panel, lists[i], list);
            }
            Set(panel, "_panels", pages);
            Set(panel, "_detailPanel", Card(w, "Detail", true));
            Texts(panel, w, "_currentPointText", "_nameText", "_levelText", "_pointText", "_nextLevelText", "_conditionText", "_descText", "_maxCountText");
            Images(panel, w, "_iconImage", "_levelBar", "_pointBar");
            foreach (string button in new[] { "_learnButton", "_learnNextButton", "_closeButton" })
                Set(panel, button, Button(w, "", button));
            Set(panel, "_learnMenuButton", Tab(w, "修炼"));
            Set(panel, "_learnNextMenuButton", Tab(w, "修炼至下一级"));
            Set(panel, "_statRelation", new[] { Set(Add<TextPanel>(w), "_text", Label(w, "")) });
            Set(panel, "_nextLevelPanel", Add<RectTransform>(w).gameObject);
            Set(panel, "_conditionPanel", Add<RectTransform>(w).gameObject);
            Set(panel, "_lightStart", Add<RectTransform>(w), "_lightEnd", Add<RectTransform>(w), "_lightPointTrailPrefab", Prefab<RectTransform>("Trail").gameObject);
            var chosen = ScriptableObject.CreateInstance<MartialItemEvent>();
            MartialItemPanel row = Prefab<MartialItemPanel>("Book");
            // Selecting a book row raises chosen, and the listener below passes it on to
            // OnItemSelected.
            row.gameObject.AddComponent<Toggle>().onValueChanged.AddPersistentListener(row, "OnBookSelected");
            Set(row, "_event", chosen);
            Set(row, "_nameText", new[] { Label(row.transform, "", "Name") });
            Set(row, "_levelText", new[] { Label(row.transform, "", "Level") });
            Set(row, "_icon", new Image[0]);
            Set(panel, "_itemPrefab", row.gameObject);
            var response = new MartialItemUnityEvent();
            response.AddListener(panel.OnItemSelected);
            Listen<MartialItemEventListener>(chosen, response);
            panel.gameObject.SetActive(true);

            panel.StartCoroutine(panel.Open());
            Settle();
            return panel;
        }

        [Fact]
        public void MartialBooksAreReadInTheirCategoryAndTrainingWithNoCountLeftIsRefused()
        {
            using (var world = new ModWorld())
            {
                Scene(world, "Book/Name/B1", "太极剑", "Book/Name/B2", "独孤九剑");
                Book taiji = SwordBook("B1", 1);
                OpenMartial(NoCount(), taiji, SwordBook("B2", 0));
                // The opening read names the category 刀剑, then the first book with its level.
                Assert.Equal("selection\t分类，刀剑，太极剑，等级 1", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t独孤九剑，等级 0", world.Event());
                Press(Key.UpArrow);
                // Right goes to the training button, which NoCount leaves unusable. Enter then
                // re-announces instead of training, so the book's level points stay 0.
                Press(Key.RightArrow);
                Assert.Equal("selection\t修炼，不可用，本次可用次数已用尽", world.Event());
                System.IO.File.Delete(world.EventPath);
                Press(Key.Enter);
                Assert.Equal("selection\t修炼，不可用，本次可用次数已用尽", world.Event());
                Assert.Equal(0, taiji.CurrentLevelPoints);
            }
        }

        [Fact]
        public void MartialTrainingThatRaisesAStatQueuesItsChange()
        {
            using (var world = new ModWorld())
            {
                Scene(world, "Book/Name/B1", "太极剑", "PlayerStat/dexterity", "轻功");
                GameStat dexterity = Stat(GameStatType.輕功, 10);
                Book taiji = SwordBook("B1", 0);
                // Level 0 now needs only 1 point, so one training completes it and applies its
                // level-up stat, +2 to 轻功.
                Set(taiji.LevelData[0], "_points", 1);
                taiji.LevelData[0].LevelUpStat.Add(Set(new MartialModifyStat(), "_stat", Set(new MartialStatReference(), "_stat", dexterity), "_value", 2));
                // The book raises this event for its stat change, and the listener below hands it
                // to ShowMartialStatModifyMessage.
                var raised = ScriptableObject.CreateInstance<MartialModifyStatEvent>();
                Set(taiji, "_martialStataModifyEvent", raised);
                // A rate convert over 武學點數 1 supplies a count, so training can run.
                MartialPanel panel = OpenMartial(Set(ScriptableObject.CreateInstance<StatConvertCollectionData>(), "_list",
                    new List<StatConvertData> { Set(ScriptableObject.CreateInstance<GameStatRateConvertData>(), "_statData", Stat(GameStatType.武學點數, 1)) }), taiji);
                // the stat pop-up the panel shows for a raised game stat, and the scene listener handing the book's
                // raise to the panel
                StatModifyMessagePanel popups = Add<StatModifyMessagePanel>(null, "StatMessages");
                NormalStatModification popup = Prefab<NormalStatModification>("StatPopup");
                popup.gameObject.AddComponent<CanvasGroup>();
                Texts(popup, popup.transform, "_titleText", "_signText", "_valueText");
                Images(popup, popup.transform, "_barImage");
                // An icon controller with no up or down icons.
                Set(popup, "_iconController", Set(Add<StatModifyIconController>(popup.transform), "_upIcons", new GameObject[0], "_downIcons", new GameObject[0]));
                Set(popups, "_normalPrefab", popup.gameObject, "_container", popups.transform);
                Set(panel, "_statMessagePanel", popups);
                var statResponse = new MartialModifyStatUnityEvent();
                statResponse.AddListener(panel.ShowMartialStatModifyMessage);
                Listen<MartialModifyStatEventListener>(raised, statResponse);

                // Right then Enter trains taiji once, and its raise is queued as a single message.
                Press(Key.RightArrow);
                Press(Key.Enter);
                Assert.Equal(new[] { "queued\t轻功 上升 2" }, world.QueuedTexts());
            }
        }
    }
}
