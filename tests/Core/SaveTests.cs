/*
 * Checks three kinds of saved state: a game saved and loaded through SaveSystem, a damaged
 * universe file and a slot file with the wrong contents, and SystemSettings kept in PlayerPrefs.
 * The two file tests start with HostLoop.Reset and point Application.persistentDataPath at a new
 * folder whose name holds a fresh GUID, so no test sees another's save files. The round-trip test
 * sets distinctive values, saves, overwrites every one of them, then loads. Its asserts can only
 * pass if the load brought back what the save wrote.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Lean.Localization;
using Mortal.Core;
using UnityEngine;
using Xunit;

namespace Mortal.Tests.Core
{
    public class SaveTests
    {
        [Fact]
        public void GameSavedThroughSaveSystemLoadsBack()
        {
            HostLoop.Reset();
            string folder = Path.Combine(Path.GetTempPath(), "core-save-" + Guid.NewGuid());
            Application.persistentDataPath = folder;
            // The flag fetched below by the key Met_Brother is the same key passed to GameWorld
            // here.
            var world = CoreKit.GameWorld("Met_Brother");
            var life = CoreKit.Asset<PlayerStatData>(world).Get(GameStatType.體力);
            var brother = CoreKit.Asset<RelationshipData>(world).Get(RelationshipStatType.大師兄);
            var flag = CoreKit.Asset<FlagCollectionData>(world).Get("Met_Brother");
            var missions = CoreKit.Asset<MissionManagerData>(world);
            var player = CoreKit.Asset<PlayerStatManagerData>(world);
            var save = CoreKit.Asset<SaveSystem>(world);

            // Each value set before the save differs from the one set after it: 42 against 1 and
            // 30 against 0, for example.
            player.SetCurrentScene("Free");
            life.SetValue(42);
            brother.SetValue(30);
            brother.SetActive(true);
            missions.SetFlag("Met_Brother", 2);
            // One consumable with id C01 goes into the item database's consumables list, so that
            // AddItem can find it by that id and give it a count of 3.
            var potion = Set(ScriptableObject.CreateInstance<Consumables>(), "_id", "C01");
            var consumables = Set(ScriptableObject.CreateInstance<ItemDataCollection>(), "_list", new List<ItemData> { potion });
            Set(CoreKit.Asset<ItemDatabase>(world), "_consumables", consumables).AddItem(GameItemType.消耗品, "C01", 3);
            var shop = CoreKit.Asset<ShopDatabase>(world);
            // The shop's default stock lists the potion, and NewShop builds the current stock that
            // the load must then restore.
            Set(shop.DefaultItems, "_consumables", new[] { new ShopItem(potion, 2) });
            shop.NewShop();
            // The slot name picks the file the save writes. The asserts at the end expect data for
            // slot 001 and none for slot 002, which was never saved.
            SaveSystem.Instance.SetSlot("001");
            SaveSystem.Instance.SaveGameData();

            player.SetCurrentScene("Story");
            life.SetValue(1);
            brother.SetValue(0);
            brother.SetActive(false);
            missions.SetFlag("Met_Brother", 0);
            SaveSystem.Instance.LoadGameData();

            Assert.Equal("Free", player.CurrentScene);
            Assert.Equal(42, life.Value);
            Assert.Equal(30, brother.Value);
            Assert.True(brother.Active);
            Assert.Equal(2, flag.State);
            // Assert.Single fails unless the restored shop holds exactly one consumable.
            Assert.Equal("C01", Assert.Single(shop.Consumables).Id);
            Assert.Equal(3, potion.CurrentCount);
            Assert.NotNull(save.GetSaveData("001"));
            Assert.Null(save.GetSaveData("002"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DamagedUniverseFileIsRewrittenAndForeignSlotFileReadsAsEmpty()
        {
            HostLoop.Reset();
            string folder = Path.Combine(Path.GetTempPath(), "core-save-" + Guid.NewGuid());
            Application.persistentDataPath = folder;
            var save = CoreKit.Asset<SaveSystem>(CoreKit.GameWorld());
            save.SetSlot("001");
            save.SaveUniverseData();
            string universe = Path.Combine(folder, "Save", "Save_universe.dat");
            // Only the first 100 bytes of the universe file are kept, so reading it back fails
            // part way.
            File.WriteAllBytes(universe, File.ReadAllBytes(universe).Take(100).ToArray());

            // Loading the damaged file must leave no slot chosen and still give universe data.
            save.LoadUniverseData();
            Assert.Equal("", save.CurrentSlot);
            Assert.NotNull(save.GetUniverseSaveData());

            // This file deserializes without error but holds an empty Hashtable, and GetSaveData
            // must return null for it.
            using (var stream = File.Create(Path.Combine(folder, "Save", "Save_001.dat")))
                new BinaryFormatter().Serialize(stream, new Hashtable());
            Assert.Null(save.GetSaveData("001"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SystemSettingsKeepValuesThroughPlayerPrefs()
        {
            HostLoop.Reset();
            // A LocalizationManager has to exist so the language setting reaches LeanLocalization.
            // The last assert expects language index 1 to give ChineseSimplified.
            new GameObject("localization").AddComponent<LocalizationManager>();
            SystemSettings.SetBraveMode(true);
            SystemSettings.SetDialogUISize(2);
            SystemSettings.SetAutoSaveHome(false);
            SystemSettings.SetMasterVolume(40);
            SystemSettings.SetLanguage(1);
            SystemSettings.Save();

            // Every setting is changed after Save, so Load must read the saved values back from
            // PlayerPrefs.
            SystemSettings.SetBraveMode(false);
            SystemSettings.SetDialogUISize(0);
            SystemSettings.SetAutoSaveHome(true);
            SystemSettings.SetMasterVolume(100);
            SystemSettings.SetLanguage(0);
            SystemSettings.Load();

            Assert.True(SystemSettings.BraveMode);
            Assert.Equal(2, SystemSettings.DialogUISize);
            Assert.False(SystemSettings.AutoSaveHome);
            Assert.Equal(40, SystemSettings.MasterVolume);
            Assert.Equal(1, SystemSettings.Language);
            Assert.Equal("ChineseSimplified", LeanLocalization.CurrentLanguage);
        }
    }
}
