using System.Collections.Generic;
using Lean.Localization;
using Mortal.Core;
using Mortal.Tests.Mod;
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.StoryScreens.StoryKit;

namespace Mortal.Tests.StoryScreens
{
    /// <summary>The panels where the player spends points: fate bonus, forge, develop and martial training.</summary>
    public class UpgradeScreenTests
    {
        static GameStat Stat(GameStatType type, int value) =>
            Set(Set(ScriptableObject.CreateInstance<GameStat>(), "_type", type), "_value", value);

        static void CtrlPress(Key key)
        {
            Keyboard.current.SetKey(Key.LeftCtrl, true);
            Press(key);
            Keyboard.current.SetKey(Key.LeftCtrl, false);
        }

        [Fact]
        public void FateBonusRowsAreReadAndARaiseWithNoFateLeftIsRefused()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                LeanLocalization.AddTranslation("zh", "PlayerStat/life", "体力");
                LeanLocalization.AddTranslation("zh", "PlayerStat/stamina", "内力");
                LeanLocalization.CurrentLanguage = "zh";
                Add<LocalizationManager>(null);
                Add<EventSystem>(null);
                Ticker();
                GameStat fate = Stat(GameStatType.命運, 1);

                FateBonusPanel panel = Add<FateBonusPanel>(null, "FateBonus", false);
                Transform t = panel.transform;
                InputActionAsset actions = Actions("UI/Plus", "UI/Minus", "UI/Submit");
                Set(panel, "_inputActionAsset", actions);
                Set(panel, "_plusAction", InputActionReference.Create(actions.FindAction("UI/Plus")));
                Set(panel, "_minusAction", InputActionReference.Create(actions.FindAction("UI/Minus")));
                Set(panel, "_canvasGroup", panel.gameObject.AddComponent<CanvasGroup>());
                CommonPanel window = Card(t, "Window", false);
                Label(window.transform, "二周目继承", "Title");
                var opened = new UnityEvent();
                opened.AddListener(panel.OnPanelOpen);
                Set(window, "_openResponse", opened);
                Set(panel, "_commonPanel", window);
                Set(panel, "_scrollWindow", Add<ScrollWindowBackground>(window.transform));
                Set(panel, "_interactableButtons", new Selectable[0]);
                Set(panel, "_menuToggleButtons", new[] { Tab(window.transform, "属性"), Tab(window.transform, "人际"), Tab(window.transform, "事迹") });
                CommonPanel[] pages = { Card(window.transform, "Property", true), Card(window.transform, "Social", true), Card(window.transform, "Flag", true) };
                Set(panel, "_panels", pages);
                Set(panel, "_propertyContainer", pages[0].transform);
                Set(panel, "_confirmBonusPanel", Add<RectTransform>(window.transform, "Confirm").gameObject);

                Transform prefabs = Add<RectTransform>(null, "Prefabs", false).transform;
                FateBonusProperty row = Add<FateBonusProperty>(prefabs, "Row");
                row.gameObject.AddComponent<Button>();
                Set(row, "_selectObject", Add<RectTransform>(row.transform, "Select").gameObject);
                Set(row, "_fateStat", fate);
                Set(row, "_nameText", Label(row.transform, "", "Name"));
                Set(row, "_valueText", Label(row.transform, "", "Value"));
                Set(row, "_addValueText", Label(row.transform, "", "Step"));
                Set(row, "_barImage", Add<Image>(row.transform));
                Set(row, "_addPoint", 5);
                Set(row, "_addButton", Add<Button>(row.transform, "Add"));
                Set(row, "_minusButton", Add<Button>(row.transform, "Minus"));
                Set(row, "_modifyEvent", ScriptableObject.CreateInstance<GameEvent>());
                var models = new List<FateBonusPropertyModel>();
                foreach (GameStat stat in new[] { Stat(GameStatType.體力, 50), Stat(GameStatType.內力, 30) })
                    models.Add(Set(Set(new FateBonusPropertyModel(), "_stat", stat), "_prefab", row.gameObject));
                Set(panel, "_propertyData", Set(ScriptableObject.CreateInstance<PlayerBonusStatData>(), "_list", models.ToArray()));
                Set(panel, "_socialData", Set(ScriptableObject.CreateInstance<SocialBonusStatData>(), "_list", new FateBonusSocialModel[0]));
                Set(panel, "_flagData", Set(ScriptableObject.CreateInstance<FlagBonusStatData>(), "_list", new FateBonusFlagModel[0]));
                panel.gameObject.SetActive(true);

                panel.StartCoroutine(panel.Open());
                Settle();
                Assert.Equal("selection\t二周目继承，剩余命运点 1，F1朗读操作和当前项目的加减规则", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t内力 30", world.Event());
                Press(Key.UpArrow);
                CtrlPress(Key.RightArrow);
                Assert.Equal("selection\t体力 55，消耗命运点 1，剩余命运点 0", world.Event());
                Press(Key.DownArrow);
                CtrlPress(Key.RightArrow);
                Assert.Equal("selection\t内力 30，不可增加，剩余命运点 0", world.Event());
                Assert.Equal(0, fate.FinalValue);
            }
        }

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

        [Fact]
        public void ForgeItemsAreReadWhenChosenAndAnUpgradeWithNoCountLeftIsRefused()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                LeanLocalization.AddTranslation("zh", "Equip/Name/Dart", "袖箭");
                LeanLocalization.AddTranslation("zh", "Equip/Name/Stone", "飞蝗石");
                LeanLocalization.CurrentLanguage = "zh";
                Add<LocalizationManager>(null);
                Add<EventSystem>(null);
                Ticker();
                UpgradeItemData dart = UpgradeItem("Dart", UpgradeItemType.平射, 1, 3, 5, 8), stone = UpgradeItem("Stone", UpgradeItemType.拋射, 0, 2, 4);
                var player = ScriptableObject.CreateInstance<PlayerStatManagerData>();
                Set(player, "_weaponUpgradeItems", Set(ScriptableObject.CreateInstance<UpgradeItemCollectionData>(), "_list", new List<UpgradeItemData> { dart, stone }));
                Set(player, "_defaultUpgradeWeapon1", dart);
                Set(player, "_defaultUpgradeWeapon2", stone);

                UpgradePanel panel = Add<UpgradePanel>(null, "Forge", false);
                Transform t = panel.transform;
                CommonPanel window = Card(t, "Window", false);
                var opened = new UnityEvent();
                opened.AddListener(panel.OnPanelOpen);
                Set(window, "_openResponse", opened);
                Set(panel, "_commonPanel", window);
                Set(panel, "_scrollWindow", Add<ScrollWindowBackground>(window.transform));
                CommonPanel page = Card(window.transform, "Weapons", true);
                Set(panel, "_panels", new[] { page });
                Toggle weapons = Add<Toggle>(window.transform, "WeaponsTab");
                Label(weapons.transform, "暗器");
                Set(panel, "_defaultToggle", weapons);
                Set(panel, "_toggleButtons", new[] { weapons });
                Set(panel, "_detailPanel", Card(window.transform, "Detail", true));
                Set(panel, "_maxDataConvert", Set(ScriptableObject.CreateInstance<StatConvertCollectionData>(), "_list", new List<StatConvertData>()));
                Set(panel, "_pointData", Stat(GameStatType.鍛造, 5));
                Set(panel, "_moneyData", Stat(GameStatType.銀兩, 100));
                foreach (string button in new[] { "_upgradeButton", "_nextLevelButton", "_developButton", "_closeButton" })
                    Set(panel, button, Button(window.transform, button == "_developButton" ? "开发" : "", button));
                Set(panel, "_upgradeMenuToggleButton", Tab(window.transform, "锻造"));
                Set(panel, "_nextLevelMenuToggleButton", Tab(window.transform, "下一级"));
                foreach (string text in new[] { "_nameText", "_levelText", "_pointText", "_moneyText", "_nextLevelText", "_combatDescText", "_battleDescText", "_descText", "_maxCountText" })
                    Set(panel, text, Label(window.transform, "", text));
                foreach (string image in new[] { "_levelProgress", "_pointProgress", "_iconImage" })
                    Set(panel, image, Add<Image>(window.transform, image));

                var chosen = ScriptableObject.CreateInstance<UpgradeItemButtonEvent>();
                var response = new UpgradeItemButtonUnityEvent();
                response.AddListener(panel.UpdateCurrentSelectedItem);
                UpgradeItemButtonEventListener listener = Add<UpgradeItemButtonEventListener>(t, "Chosen", false);
                Set(listener, "_itemEvent", chosen);
                Set(listener, "_itemResponse", response);
                listener.gameObject.SetActive(true);
                foreach (var type in new[] { UpgradeItemType.平射, UpgradeItemType.拋射 })
                {
                    UpgradeItemButton item = Add<UpgradeItemButton>(page.transform, type.ToString(), false);
                    Set(item, "_itemType", type);
                    Set(item, "_onSelectedEvent", chosen);
                    Set(item, "_nameText", Label(item.transform, "", "Name"));
                    Set(item, "_levelText", Label(item.transform, "", "Level"));
                    foreach (string image in new[] { "_levelProgress", "_pointProgress", "_iconImage" })
                        Set(item, image, Add<Image>(item.transform, image));
                    item.gameObject.AddComponent<Toggle>().onValueChanged.AddListener(item.OnItemSelecteed);
                    item.gameObject.SetActive(true);
                }
                panel.gameObject.SetActive(true);

                panel.StartCoroutine(panel.Open());
                Settle();
                Assert.Equal("selection\t袖箭，等级 1 / 3，点数 0 / 5，花费银两 10，最大次数 0/0", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t飞蝗石，等级 0 / 2，点数 0 / 2，花费银两 10，最大次数 0/0", world.Event());
                Press(Key.RightArrow);
                Assert.Equal("selection\t操作，锻造，不可用，本次可用次数已用尽", world.Event());
                System.IO.File.Delete(world.EventPath);
                Press(Key.Enter);
                Assert.Equal("selection\t操作，锻造，不可用，本次可用次数已用尽", world.Event());
                Assert.Equal(0, stone.CurrentPoints);
            }
        }

        static UpgradeDevelopItem Evolution(UpgradeItemData next, int level) =>
            Set(Set(Set(new UpgradeDevelopItem(), "_nextItem", next), "_requiredLevel", level), "_conditions", new ConditionResultItem[0]);

        [Fact]
        public void DevelopPathsAreReadWithTheirDetailAndALockedPathIsNotDeveloped()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                foreach (var (key, text) in new[] { ("Equip/Name/Dart", "袖箭"), ("Equip/Name/Needle", "梅花针"), ("Equip/Name/Bolt", "连弩"),
                    ("Equip/Desc/Needle", "细如牛毛。"), ("Develop/RequireLevel", "需要等级 {0}"), ("DevelopCondition/ItemLevel", "袖箭达到 {0} 级"),
                    ("DevelopCondition/FactionLevel", "门派规模 {0}"), ("DevelopRefund/ForgePoint", "返还锻造点数 {0}"), ("DevelopRefund/Money", "返还银两 {0}") })
                    LeanLocalization.AddTranslation("zh", key, text);
                LeanLocalization.CurrentLanguage = "zh";
                Add<LocalizationManager>(null);
                Add<EventSystem>(null);
                Ticker();
                UpgradeItemData dart = UpgradeItem("Dart", UpgradeItemType.平射, 1, 3, 5, 8);
                Set(dart, "_evolutionItems", new[] { Evolution(UpgradeItem("Needle", UpgradeItemType.平射, 0, 4), 1), Evolution(UpgradeItem("Bolt", UpgradeItemType.平射, 0, 6), 3) });
                var player = ScriptableObject.CreateInstance<PlayerStatManagerData>();
                Set(player, "_weaponUpgradeItems", Set(ScriptableObject.CreateInstance<UpgradeItemCollectionData>(), "_list", new List<UpgradeItemData> { dart }));
                Set(player, "_defaultUpgradeWeapon1", dart);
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
                Set(panel, "_currentName", Label(w, "", "Current"));
                Set(panel, "_currentLevel", Label(w, "", "CurrentLevel"));
                Set(panel, "_currentIcon", Add<Image>(w));
                Set(panel, "_developButton", Button(d, "开发"));
                LongClickButton hold = Add<LongClickButton>(d, "Hold", false);
                Set(hold, "_playerInput", Add<PlayerInput>(null));
                Set(hold, "_actionReference", InputActionReference.Create(Actions("UI/Hold").FindAction("UI/Hold")));
                Set(hold, "_fillImage", Add<Image>(hold.transform));
                Set(hold, "_hoverObjects", new GameObject[0]);
                hold.gameObject.SetActive(true);
                Set(panel, "_devButton", hold);
                Set(panel, "_disableText", Label(d, "条件不足", "Disabled").gameObject);
                Set(panel, "_developMenuButton", Tab(d, "开发"));
                Set(panel, "_detailNameText", Label(d, "", "DetailName"));
                Set(panel, "_detailIcon", Add<Image>(d));
                Set(panel, "_descContainer", Add<RectTransform>(d, "Desc").transform);
                Set(panel, "_conditionContainer", Add<RectTransform>(d, "Conditions").transform);
                Set(panel, "_refundPointText", Label(d, "", "RefundPoint"));
                Set(panel, "_refundMoneyText", Label(d, "", "RefundMoney"));
                Transform prefabs = Add<RectTransform>(null, "Prefabs", false).transform;
                Set(panel, "_descTextPrefab", Label(prefabs, "", "DescText").gameObject);
                DevelopItemConditionText condition = Add<DevelopItemConditionText>(prefabs, "ConditionText");
                Set(condition, "_text", Label(condition.transform, ""));
                Set(condition, "_tickObj", Add<RectTransform>(condition.transform, "Tick").gameObject);
                Set(panel, "_conditionTextPrefab", condition.gameObject);
                var toggled = ScriptableObject.CreateInstance<UpgradeDevelopItemEvent>();
                DevelopItemPanel row = Add<DevelopItemPanel>(prefabs, "Path");
                row.gameObject.AddComponent<Toggle>();
                Set(row, "_toggleEvent", toggled);
                Set(row, "_iconImage", new Image[0]);
                Set(row, "_nameText", Label(row.transform, "", "Name"));
                Set(row, "_levelText", Label(row.transform, "", "Level"));
                foreach (string obj in new[] { "_publicObj", "_alreadyDev", "_lockObj" })
                    Set(row, obj, Add<RectTransform>(row.transform, obj).gameObject);
                Set(panel, "_itemPrefab", row.gameObject);
                var response = new UpgradeDevelopItemUnityEvent();
                response.AddListener(panel.SetDetailItem);
                UpgradeDevelopItemEventListener listener = Add<UpgradeDevelopItemEventListener>(null, "Toggled", false);
                Set(listener, "_itemEvent", toggled);
                Set(listener, "_itemResponse", response);
                listener.gameObject.SetActive(true);
                panel.gameObject.SetActive(true);

                // The forge's develop button: the chosen item, the panel shown, its paths listed (each row's toggle
                // tells the row, as the prefab's inspector wiring does).
                panel.SetCurrentItem(dart);
                panel.Show(true);
                panel.UpdatePanel();
                foreach (DevelopItemPanel path in panel.GetComponentsInChildren<DevelopItemPanel>())
                    path.GetComponent<Toggle>().onValueChanged.AddListener(path.OnToggleDevelopItem);
                Settle();
                Assert.Equal("selection\t梅花针，需要等级 1", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t连弩，需要等级 3", world.Event());
                Press(Key.F);
                Assert.Equal("selection\t连弩，袖箭达到 3 级，门派规模 1，返还锻造点数 3，返还银两 27，不可开发", world.Event());
                Assert.Same(dart, player.GetUpgradeItem(UpgradeItemType.平射));
                Press(Key.UpArrow);
                Press(Key.Enter);
                Assert.Equal("selection\t梅花针，细如牛毛。，袖箭达到 1 级，门派规模 1，返还锻造点数 3，返还银两 27，可开发", world.Event());
            }
        }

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

        [Fact]
        public void MartialBooksAreReadInTheirCategoryAndTrainingWithNoCountLeftIsRefused()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                LeanLocalization.AddTranslation("zh", "Book/Name/B1", "太极剑");
                LeanLocalization.AddTranslation("zh", "Book/Name/B2", "独孤九剑");
                LeanLocalization.CurrentLanguage = "zh";
                Add<LocalizationManager>(null);
                Add<EventSystem>(null);
                Ticker();
                Book taiji = SwordBook("B1", 1);
                var books = ScriptableObject.CreateInstance<ItemDataCollection>();
                Set(books, "_list", new List<ItemData> { taiji, SwordBook("B2", 0) });
                Set(ScriptableObject.CreateInstance<ItemDatabase>(), "_books", books);

                MartialPanel panel = Add<MartialPanel>(null, "Martial", false);
                CommonPanel window = Card(panel.transform, "Window", false);
                Transform w = window.transform;
                var opened = new UnityEvent();
                opened.AddListener(panel.OnPanelOpen);
                Set(window, "_openResponse", opened);
                Set(panel, "_commonPanel", window);
                Set(panel, "_scrollWindow", Add<ScrollWindowBackground>(w));
                Set(panel, "_maxDataConvert", Set(ScriptableObject.CreateInstance<StatConvertCollectionData>(), "_list", new List<StatConvertData>()));
                Set(panel, "_martialPoint", Stat(GameStatType.武學點數, 6));
                Toggle swords = Add<Toggle>(w, "SwordTab");
                Set(panel, "_defaultButton", swords);
                var pages = new CommonPanel[5];
                foreach (var (field, i) in new[] { ("_panelSword", 0), ("_panelFist", 1), ("_panelInternal", 2), ("_panelWeapon", 3), ("_panelEtc", 4) })
                {
                    pages[i] = Card(w, field, true);
                    MartialListPanel list = Add<MartialListPanel>(pages[i].transform, "List");
                    Set(list, "_content", list.transform);
                    Set(list, "_toggleGroup", list.gameObject.AddComponent<ToggleGroup>());
                    Set(list, "_martialPanel", panel);
                    Set(list, "_emptyText", Label(pages[i].transform, "", "Empty").gameObject);
                    Set(panel, field, list);
                }
                Set(panel, "_panels", pages);
                Set(panel, "_detailPanel", Card(w, "Detail", true));
                Set(panel, "_iconImage", Add<Image>(w));
                foreach (string text in new[] { "_currentPointText", "_nameText", "_levelText", "_pointText", "_nextLevelText", "_conditionText", "_descText", "_maxCountText" })
                    Set(panel, text, Label(w, "", text));
                foreach (string button in new[] { "_learnButton", "_learnNextButton", "_closeButton" })
                    Set(panel, button, Button(w, button == "_learnButton" ? "修炼" : "", button));
                Set(panel, "_learnMenuButton", Tab(w, "修炼"));
                Set(panel, "_learnNextMenuButton", Tab(w, "修炼至下一级"));
                Set(panel, "_levelBar", Add<Image>(w));
                Set(panel, "_pointBar", Add<Image>(w));
                Set(panel, "_statRelation", new TextPanel[0]);
                Set(panel, "_nextLevelPanel", Add<RectTransform>(w).gameObject);
                Set(panel, "_conditionPanel", Add<RectTransform>(w).gameObject);
                var chosen = ScriptableObject.CreateInstance<MartialItemEvent>();
                MartialItemPanel row = Add<MartialItemPanel>(Add<RectTransform>(null, "Prefabs", false).transform, "Book");
                row.gameObject.AddComponent<Toggle>();
                Set(row, "_event", chosen);
                Set(row, "_nameText", new[] { Label(row.transform, "", "Name") });
                Set(row, "_levelText", new[] { Label(row.transform, "", "Level") });
                Set(row, "_icon", new Image[0]);
                Set(panel, "_itemPrefab", row.gameObject);
                var response = new MartialItemUnityEvent();
                response.AddListener(panel.OnItemSelected);
                MartialItemEventListener listener = Add<MartialItemEventListener>(null, "Chosen", false);
                Set(listener, "_itemEvent", chosen);
                Set(listener, "_itemResponse", response);
                listener.gameObject.SetActive(true);
                panel.gameObject.SetActive(true);

                panel.StartCoroutine(panel.Open());
                foreach (MartialItemPanel book in panel.GetComponentsInChildren<MartialItemPanel>())
                    book.GetComponent<Toggle>().onValueChanged.AddListener(book.OnBookSelected);
                Settle();
                Assert.Equal("selection\t分类，刀剑，太极剑，等级 1", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t独孤九剑，等级 0", world.Event());
                Press(Key.UpArrow);
                Press(Key.RightArrow);
                Assert.Equal("selection\t修炼，不可用，本次可用次数已用尽", world.Event());
                System.IO.File.Delete(world.EventPath);
                Press(Key.Enter);
                Assert.Equal("selection\t修炼，不可用，本次可用次数已用尽", world.Event());
                Assert.Equal(0, taiji.CurrentLevelPoints);
            }
        }
    }
}
