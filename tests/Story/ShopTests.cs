/*
 * Drives the game's shop panel through the mod's keyboard navigator, and checks what is spoken and
 * what the silver stat ends at. OpenShop builds the panel while it is inactive, fills its private
 * fields by name through Goods and two local builders, then activates it and steps the host loop
 * once. Each test presses keys and reads scene.Spoken() after each step. The buy test checks that
 * counts stay within stock and that totals add up; the sell test switches mode through the toggle
 * group.
 */
using Mortal.Core;
using Mortal.Story;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Story.StoryScene;

namespace Mortal.Tests.Story
{
    /// <summary>The shop screen read and worked through the mod's shop navigator.</summary>
    public class ShopTests
    {
        /// <summary>
        /// One goods row. The name label carries the spoken name, the money and count labels start
        /// empty, and the sold-out label is passed as a GameObject. Cost and stock go straight into
        /// the private fields, which are read back as unit price and 库存.
        /// </summary>
        static ShopItemPanel Goods(Transform list, string name, int cost, int stock, float y)
        {
            var row = Node("Item", list, y);
            var item = row.AddComponent<ShopItemPanel>();
            Set(item, "_nameText", Label("Name", row.transform, name));
            Set(item, "_moneyText", Label("Money", row.transform, ""));
            Set(item, "_countText", Label("Count", row.transform, ""));
            Set(item, "_soldText", Label("Sold", row.transform, "售完").gameObject);
            Set(item, "_addButton", Button("Add", row.transform, "+"));
            Set(item, "_minusButton", Button("Minus", row.transform, "-"));
            Set(item, "_cost", cost);
            Set(item, "_maxCount", stock);
            return item;
        }

        /// <summary>A shop selling a sword (30, two left) and a pill (20, one left), buying back an old blade (10).</summary>
        static ShopPanel OpenShop()
        {
            // The root stays inactive until every field below is set, so no component's Awake or
            // OnEnable runs against unset fields.
            var root = new GameObject("ShopPanel", typeof(RectTransform));
            root.SetActive(false);
            var shop = root.AddComponent<ShopPanel>();
            var group = Node("Modes", root.transform).AddComponent<ToggleGroup>();
            Toggle Mode(string name, string label)
            {
                var toggle = Node(name, group.transform).AddComponent<Toggle>();
                Label("Label", toggle.transform, label);
                toggle.group = group;
                return toggle;
            }
            var buy = Mode("Buy", "買入");
            // Buy mode starts on without raising onValueChanged. Both toggles share one group, so
            // selecting sell later turns buy off.
            buy.SetIsOnWithoutNotify(true);
            Set(shop, "_buyToggle", buy);
            Set(shop, "_sellToggle", Mode("Sell", "賣出"));
            ShopListPanel List(string name)
            {
                var list = Node(name, root.transform).AddComponent<ShopListPanel>();
                Set(list, "_totalText", Label("Total", list.transform, "0"));
                return list;
            }
            var buyList = List("BuyList");
            // The sword at y 100 sits above the pill at 50. The test walks them in that order: the
            // sword is read first, and Down reaches the pill.
            Goods(buyList.transform, "木劍", 30, 2, 100f);
            Goods(buyList.transform, "回春丹", 20, 1, 50f);
            var sellList = List("SellList");
            Goods(sellList.transform, "舊刀", 10, 1, 100f);
            Set(shop, "_buyList", buyList);
            Set(shop, "_sellList", sellList);
            Set(shop, "_buyButton", Button("BuyButton", root.transform, "購買"));
            Set(shop, "_sellButton", Button("SellButton", root.transform, "賣出"));
            Set(shop, "_dialogTitle", Label("DialogTitle", root.transform, ""));
            Set(shop, "_dialogDesc", Label("DialogDesc", root.transform, ""));
            // Activation wakes the panel with every field in place. The single host step comes
            // before the first spoken text is read.
            root.SetActive(true);
            HostLoop.Step();
            return shop;
        }

        [Fact]
        public void GoodsAreSpokenCountsStayWithinStockAndBuyingPaysTheTotal()
        {
            using (var scene = new StoryScene())
            {
                // Starting with 100 silver, the pill is set to 1, and a second Ctrl+Right keeps it
                // at its stock of 1. The sword is raised to 2 and lowered to 1, giving 30 + 20 =
                // 50, which leaves 100 − 50 = 50 after buying.
                scene.Stats.Set(GameStatType.銀兩, 100);
                OpenShop();
                Assert.Equal("木劍，单价 30，已选数量 0，库存 2", scene.Spoken());

                Press(Key.DownArrow);
                Assert.Equal("回春丹，单价 20，已选数量 0，库存 1", scene.Spoken());
                // Ctrl with Right or Left changes the count. Plain Right leaves the list for the
                // buy button, and plain Left returns to the list.
                Press(Key.RightArrow, Key.LeftCtrl);
                Assert.Equal("回春丹，已选数量 1，合计 20", scene.Spoken());
                Press(Key.RightArrow, Key.LeftCtrl);
                Press(Key.UpArrow);
                Press(Key.RightArrow, Key.LeftCtrl);
                Press(Key.RightArrow, Key.LeftCtrl);
                Press(Key.LeftArrow, Key.LeftCtrl);
                Assert.Equal("木劍，已选数量 1，合计 50", scene.Spoken());

                Press(Key.RightArrow);
                Assert.Equal("購買，合计 50，可用", scene.Spoken());
                Press(Key.Enter);
                Assert.Equal("購買完成，50 兩", scene.Spoken());
                Assert.Equal(50, scene.Stats.Get(GameStatType.銀兩).FinalValue);
                Press(Key.LeftArrow);
                // Buying lowers stock: the sword goes from 2 to 1 and the pill from 1 to 0. A
                // stock of 0 is read as 售罄 instead of a number.
                Assert.Equal("木劍，单价 30，已选数量 0，库存 1", scene.Spoken());
                Press(Key.DownArrow);
                Assert.Equal("回春丹，单价 20，已选数量 0，售罄", scene.Spoken());
            }
        }

        [Fact]
        public void SwitchingToSellListsTheBuyBackGoodsAndSellingEarns()
        {
            using (var scene = new StoryScene())
            {
                // No silver is set here, so after the sale the balance is exactly the 10 earned.
                OpenShop();
                // Left from the list reaches the mode toggles. Down moves to sell, and Enter
                // selects it, after which it is read back as selected.
                Press(Key.LeftArrow);
                Assert.Equal("買入，已选择", scene.Spoken());
                Press(Key.DownArrow);
                Assert.Equal("賣出", scene.Spoken());
                Press(Key.Enter);
                Assert.Equal("賣出，已选择", scene.Spoken());

                Press(Key.RightArrow);
                Assert.Equal("舊刀，单价 10，已选数量 0，库存 1", scene.Spoken());
                Press(Key.RightArrow, Key.LeftCtrl);
                Press(Key.RightArrow);
                Press(Key.Enter);
                Assert.Equal("賣出完成，10 兩", scene.Spoken());
                Assert.Equal(10, scene.Stats.Get(GameStatType.銀兩).FinalValue);
            }
        }
    }
}
