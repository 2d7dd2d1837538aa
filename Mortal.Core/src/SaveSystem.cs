/*
 * Saves, loads and deletes the game's state as binary files under Application.persistentDataPath,
 * with one folder per user. Game, auto, legend and universe saves are each built from the
 * referenced data stores. A game save is filled by the player-stat, mission, item and shop stores
 * calling Save into one GameSave. The universe save carries library and read-story state plus the
 * title partner and current slot. Every binary write goes through a temp file and a backup so that
 * an existing file is replaced in one move. Reads pass through a type binder, and a missing or
 * unreadable file comes back as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using NaughtyAttributes;
using Steamworks;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/系統/儲存系統")]
    public class SaveSystem : ScriptableObject
    {
        /// <summary>
        /// Name stems that GetSaveDataFile wraps as Save_{name}.dat in the user folder; for example
        /// "auto" becomes Save_auto.dat.
        /// </summary>
        private const string NEWGAME_FILE = "new";
        private const string STORY_AUTO_SAVE_FILE = "auto";
        private const string FREE_AUTO_SAVE_FILE = "auto_free";
        private const string BATTLE_AUTO_SAVE_FILE = "auto_battle";
        private const string GLOBAL_SAVE_FILE = "universe";

        /// <summary>
        /// Slot used by the parameterless SaveGameData and by NewGameData, NewActGameData and
        /// LoadGameData. It is stored in the universe save and put back by LoadUniverseData.
        /// </summary>
        [SerializeField, Label("目前儲存槽")] string _currentSlot = "";

        /// <summary>
        /// Copied into IsDemo on every game save written here, and into the "Demo" mission flag as
        /// 1 or 0 on a new game.
        /// </summary>
        [SerializeField, Label("試玩版")]
        bool _isDemo;

        [SerializeField]
        [Label("玩家數值")]
        PlayerStatManagerData _playerStat;

        [SerializeField]
        [Label("任務數值")]
        MissionManagerData _missionData;

        [SerializeField]
        [Label("道具資料庫")]
        ItemDatabase _itemDatabase;

        [SerializeField]
        [Label("商店資料庫")]
        ShopDatabase _shopDatabase;

        [SerializeField]
        [Label("講經堂")]
        LibrarySystem _librarySystem;
        [SerializeField]
        [Label("獎勵清單")]
        LibraryAwardData[] _awardList;

        [SerializeField]
        [Label("已讀文本")]
        ReadStorySystem _readStorySystem;

        /// <summary>
        /// JSON snapshot of a GameSave made by UpdateRestoreData. Each new save embeds it as
        /// RestoreData, and loading a save replaces it with that save's RestoreData, so it travels
        /// with save files.
        /// </summary>
        [SerializeField]
        string _restoreData = "";

        /// <summary>
        /// With Steam, the user folder becomes the Steam ID and the achievement calls run. With any
        /// other value, the "Save" folder is used and achievements are skipped.
        /// </summary>
        [SerializeField]
        [Label("平台")]
        SavePlatformType _savePlatformType;

        /// <summary>
        /// Persisted only through the universe save.
        /// </summary>
        [SerializeField]
        int _titlePartner;

        static SaveSystem _instance;

        public string CurrentSlot => _currentSlot;
        public int TitlePartner => _titlePartner;
        /// <summary>
        /// Finds the asset lazily and takes the first SaveSystem among loaded objects. If none is
        /// loaded, it logs an error and returns null, so callers get null rather than an exception.
        /// </summary>
        public static SaveSystem Instance
        {
            get
            {
                if (!_instance)
                {
                    _instance = Resources.FindObjectsOfTypeAll<SaveSystem>().FirstOrDefault();
                }
                if (!_instance)
                {
                    Debug.LogError("SaveSystem instance not exist.");
                }
                return _instance;
            }
        }

        public void SetSlot(string slot)
        {
            _currentSlot = slot;
        }

        public void SetTitlePartner(int index)
        {
            _titlePartner = index;
        }

        public bool ExistAutoSaveData()
        {
            return File.Exists(GetSaveDataFile(STORY_AUTO_SAVE_FILE));
        }

        /// <summary>
        /// Wraps a full GameSave in an AutoGameSave that records which manual slot was active. The
        /// file is named by the given stem, not by the current slot.
        /// </summary>
        void AutoSaveData(string slot)
        {
            var saveFile = GetSaveDataFile(slot);
            CreateDir(saveFile);

            var saveData = new AutoGameSave();
            saveData.Slot = _currentSlot;
            saveData.GameSave = CreateSaveData();
            saveData.GameSave.IsDemo = _isDemo;
            ExecuteSaveData(saveFile, saveData);
        }

        public void AutoSaveStoryData()
        {
            AutoSaveData(STORY_AUTO_SAVE_FILE);
        }

        public void AutoSaveFreeData()
        {
            AutoSaveData(FREE_AUTO_SAVE_FILE);
        }

        public void AutoSaveBattleData()
        {
            AutoSaveData(BATTLE_AUTO_SAVE_FILE);
        }

        public void SaveGameData()
        {
            SaveGameData(_currentSlot);
        }

        /// <summary>
        /// Writes the live state to the named slot. An existing file there is moved to a backup and
        /// then replaced.
        /// </summary>
        public void SaveGameData(string slot)
        {
            var saveFile = GetSaveDataFile(slot);
            CreateDir(saveFile);

            var saveData = CreateSaveData();
            saveData.IsDemo = _isDemo;
            ExecuteSaveData(saveFile, saveData);
        }

        /// <summary>
        /// The slot number is zero-padded to three digits, so 7 becomes Legend_007.dat. Only the
        /// story data from StorySave is stored, along with the time and the end key.
        /// </summary>
        public void SaveLegendData(int slot, string endKey)
        {
            var saveFile = GetLegendDataFile(slot);
            CreateDir(saveFile);

            var saveData = CreateLegendData();
            saveData.EndKey = endKey;
            ExecuteSaveData(saveFile, saveData);
        }

        /// <summary>
        /// Writes to Backup/&lt;timestamp&gt;/Save_universe.dat directly under persistentDataPath,
        /// outside the per-user folder. The timestamp has one-second resolution, so two backups
        /// within the same second share a folder. The JSON copy is written before the binary file.
        /// </summary>
        public void BackupLibraryData()
        {
            var saveFile = GetBackupDataFile(GLOBAL_SAVE_FILE);
            CreateDir(saveFile);

            var saveData = CreateUniverseSaveData();
            ExecuteSaveJsonData(saveFile, saveData);
            ExecuteSaveData(saveFile, saveData);
        }

        /// <summary>
        /// Order matters here. All four stores are reset first, then the opening script, scene and
        /// time are set, then the flags are applied and the new-game-plus awards run. The resulting
        /// state is saved last.
        /// </summary>
        public void NewGameData()
        {
            var saveFile = GetSaveDataFile(_currentSlot);
            CreateDir(saveFile);

            _playerStat.ResetData();
            _missionData.ResetData();
            _itemDatabase.Reset();
            _shopDatabase.Reset();

            _playerStat.SetStoryScript("ch1_1");
            _playerStat.SetStartScript("ch1_1");

            _playerStat.SetCurrentScene("Story");
            _playerStat.SetGameTime(1, 4, MonthStageType.上旬);

            _missionData.SetFlag("Demo", _isDemo ? 1 : 0);

            // New game plus turns on when the library's achievement entry keyed "30000" holds at
            // least one item. The awards then apply to the freshly reset stores.
            if (_librarySystem.Achievement.Get("30000").Count>0)
            {
                _playerStat.SetNewGamePlus(true);
                _missionData.SetFlag("NewGamePlus", 1);
                ExecuteLibraryAwardStat();
            }

            var saveData = CreateSaveData();
            saveData.IsDemo = _isDemo;
            ExecuteSaveData(saveFile, saveData);
        }

        /// <summary>
        /// Goes through LibrarySystem.Instance rather than the _librarySystem field. The award list
        /// then runs in array order.
        /// </summary>
        void ExecuteLibraryAwardStat()
        {
            LibrarySystem.Instance.Achievement.ExecuteAwardStat();
            foreach (var item in _awardList)
            {
                item.Execute();
            }
        }

        /// <summary>
        /// Same reset and start as NewGameData, but with the "act1" script. No Demo or NewGamePlus
        /// flags are set and no awards run.
        /// </summary>
        public void NewActGameData()
        {
            var saveFile = GetSaveDataFile(_currentSlot);
            CreateDir(saveFile);

            _playerStat.ResetData();
            _missionData.ResetData();
            _itemDatabase.Reset();
            _shopDatabase.Reset();

            _playerStat.SetStoryScript("act1");
            _playerStat.SetStartScript("act1");
            _playerStat.SetCurrentScene("Story");
            _playerStat.SetGameTime(1, 4, MonthStageType.上旬);

            var saveData = CreateSaveData();
            saveData.IsDemo = _isDemo;
            ExecuteSaveData(saveFile, saveData);
        }

        /// <summary>
        /// Writes a readable JSON copy beside the binary Save_universe.dat. If the JSON write
        /// throws, the binary write does not happen.
        /// </summary>
        public void SaveUniverseData()
        {
            var saveData = CreateUniverseSaveData();
            var slot = GLOBAL_SAVE_FILE;
            var saveFile = GetSaveDataFile(slot);
            CreateDir(saveFile);
            ExecuteSaveJsonData(saveFile, saveData);
            ExecuteSaveData(saveFile, saveData);
        }

        /// <summary>
        /// When the file is missing or unreadable, the library and read-story data are reset and
        /// the slot is cleared. A fresh universe save is then written so the next load finds a
        /// file.
        /// </summary>
        public void LoadUniverseData()
        {
            var slot = GLOBAL_SAVE_FILE;
            var saveFile = GetSaveDataFile(slot);

            var saveData = GetSaveData<UniverseSave>(saveFile);
            if (saveData == null)
            {
                _librarySystem.Reset();
                _readStorySystem.Reset();
                _currentSlot = "";
                SaveUniverseData();
                return;
            }

            _librarySystem.Load(saveData);
            _readStorySystem.Load(saveData);
            _titlePartner = saveData.TitlePartner;
            _currentSlot = saveData.CurrentSlot;
        }

        /// <summary>
        /// Serialises the live state as compact JSON. The snapshot's RestoreData field holds the
        /// previous _restoreData.
        /// </summary>
        public void UpdateRestoreData()
        {
            var json = JsonUtility.ToJson(CreateSaveData(), false);
            _restoreData = json;
        }

        /// <summary>
        /// A null or empty snapshot leaves everything unchanged. Otherwise the snapshot is applied,
        /// which also sets _restoreData to the snapshot's own RestoreData, the snapshot taken
        /// before it.
        /// </summary>
        public void LoadRestoreSaveData()
        {
            GameSave saveData = null;
            if (!string.IsNullOrEmpty(_restoreData))
            {
                saveData = JsonUtility.FromJson<GameSave>(_restoreData);
            }
            if (saveData == null)
            {
                return;
            }

            LogMessage($"File data restore");
            ExecuteLoadGameData(saveData);
        }

        /// <summary>
        /// The key gets an "ACH_" prefix, so "X" unlocks "ACH_X". StoreStats pushes the change to
        /// Steam.
        /// </summary>
        public void SetAchivement(string key)
        {
            if (_savePlatformType == SavePlatformType.Steam)
            {
                SteamUserStats.SetAchievement($"ACH_{key}");
                SteamUserStats.StoreStats();
            }
        }

        /// <summary>
        /// Only logs whether the prefixed achievement is unlocked; no state changes.
        /// </summary>
        public void DisplayAchivement(string key)
        {
            if (_savePlatformType == SavePlatformType.Steam)
            {
                var acheiveKey = $"ACH_{key}";
                SteamUserStats.GetAchievement(acheiveKey, out var ret);
                Debug.Log($"{acheiveKey} achieved: {ret}");
            }
        }


        /// <summary>
        /// Persists the universe save, which records _currentSlot.
        /// </summary>
        public void SaveCurrentSlotData(string slot)
        {
            SaveUniverseData();
        }

        void ExecuteSaveData(string saveFile, object gameSave)
        {
            string tempFile = saveFile + ".tmp";
            string backupFile = saveFile + ".bak";

            try
            {
                var bf = new BinaryFormatter();

                using (var stream = new System.IO.FileStream(tempFile, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    bf.Serialize(stream, gameSave);
                    stream.Flush();
                    // Flush(true) asks the OS to write the buffered data to disk before the file
                    // is moved into place.
                    stream.Flush(true);
                }

                // 檢查是否已經有檔案，有的話先備份
                if (File.Exists(saveFile))
                {
                    // 移動上一個存檔作為備份
                    if (File.Exists(backupFile))
                    {
                        // File.Move throws when the destination exists, so a stale backup must go
                        // first.
                        File.Delete(backupFile);
                    }
                    File.Move(saveFile, backupFile);
                }

                // The destination is free here because any old file was just moved to the backup.
                File.Move(tempFile, saveFile);
                
                //複製成功則移除備份
                if (File.Exists(backupFile))
                {
                    File.Delete(backupFile);
                }

                LogMessage($"Save success: {saveFile}");
            }
            catch (Exception e)
            {
                LogMessage($"Save failure: {e.Message}");

                // 存檔錯誤的話，還原上一個備份
                try
                {
                    if (File.Exists(backupFile))
                    {
                        // Puts the previous save back under its own name after a failed replace.
                        File.Move(backupFile, saveFile);
                        LogMessage($"Resotre file:{saveFile}");
                    }
                }
                catch (Exception restoreException)
                {
                    LogMessage($"Restore failure:{restoreException.Message} ");
                }
            }
            finally
            {
                // 清理暫存檔
                if (File.Exists(tempFile))
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch
                    {
                        // 如果刪除暫存檔失敗，不影響主要存檔操作
                    }
                }
            }
        }

        /// <summary>
        /// The path swaps ".dat" for ".json", so Save_universe.dat gets Save_universe.json. It is
        /// written directly with no temp file, and exceptions reach the caller.
        /// </summary>
        void ExecuteSaveJsonData(string saveFile, object gameSave)
        {
            var jsonFile = saveFile.Replace(".dat", ".json");

            // 使用 JsonUtility.ToJson 將物件轉換為格式化的JSON
            var json = JsonUtility.ToJson(gameSave, true);

            // 將JSON寫入文件
            System.IO.File.WriteAllText(jsonFile, json);
            LogMessage($"File {jsonFile} saved.");
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders, which the nested
        /// Backup/&lt;timestamp&gt; path needs.
        /// </summary>
        public void CreateDir(string saveFile)
        {
            var dir = Path.GetDirectoryName(saveFile);

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                LogMessage($"Create {dir}");
            }
        }

        /// <summary>
        /// A missing or unreadable slot file leaves the current state as it is.
        /// </summary>
        public void LoadGameData()
        {
            var saveData = GetSaveData(_currentSlot);
            if (saveData == null)
            {
                return;
            }
            LogMessage($"File {_currentSlot} loaded.");
            ExecuteLoadGameData(saveData);
        }

        /// <summary>
        /// Applies only the inner GameSave. The slot recorded in the auto save does not change
        /// _currentSlot.
        /// </summary>
        public void AutoLoadGameData(string slot)
        {
            var saveData = GetAutoSaveData(slot);
            if (saveData == null)
            {
                return;
            }
            LogMessage($"File {slot} loaded.");

            ExecuteLoadGameData(saveData.GameSave);
        }

        /// <summary>
        /// Loads the stores in the same order CreateSaveData saves them.
        /// </summary>
        void ExecuteLoadGameData(GameSave gameSave)
        {
            _playerStat.Load(gameSave);
            _missionData.Load(gameSave);
            _itemDatabase.Load(gameSave);
            _shopDatabase.Load(gameSave);

            _restoreData = gameSave.RestoreData;
        }

        public string GetSaveDataJson(string slot)
        {
            return JsonUtility.ToJson(GetSaveData(slot), true);
        }

        public string GetCurrentSaveData()
        {
            return JsonUtility.ToJson(CreateSaveData(), true);
        }

        /// <summary>
        /// Stamps the app version and local time ticks, then each store writes its part into the
        /// same GameSave.
        /// </summary>
        GameSave CreateSaveData()
        {
            var saveData = new GameSave();
            saveData.Version = Application.version;
            saveData.TimeTick = System.DateTime.Now.Ticks;
            _playerStat.Save(saveData);
            _missionData.Save(saveData);
            _itemDatabase.Save(saveData);
            _shopDatabase.Save(saveData);

            saveData.RestoreData = _restoreData;
            return saveData;
        }

        LegendSave CreateLegendData()
        {
            var saveData = new LegendSave();
            saveData.TimeTick = System.DateTime.Now.Ticks;
            _playerStat.StorySave(saveData);
            return saveData;
        }

        UniverseSave CreateUniverseSaveData()
        {
            var saveData = new UniverseSave();
            saveData.Version = Application.version;
            saveData.TimeTicks = System.DateTime.Now.Ticks;
            saveData.TitlePartner = _titlePartner;

            _librarySystem.Save(saveData);
            _readStorySystem.Save(saveData);

            saveData.CurrentSlot = _currentSlot;

            return saveData;
        }

        public GameSave GetSaveData(string slot)
        {
            var saveFile = GetSaveDataFile(slot);
            return GetSaveData<GameSave>(saveFile);
        }

        public UniverseSave GetUniverseSaveData()
        {
            var slot = GLOBAL_SAVE_FILE;
            var saveFile = GetSaveDataFile(slot);
            return GetSaveData<UniverseSave>(saveFile);
        }

        public AutoGameSave GetAutoSaveData(string slot)
        {
            var saveFile = GetSaveDataFile(slot);
            return GetSaveData<AutoGameSave>(saveFile);
        }

        public LegendSave GetLegendSaveData(int slot)
        {
            var saveFile = GetLegendDataFile(slot);
            return GetSaveData<LegendSave>(saveFile);
        }

        /// <summary>
        /// Returns null when the file is absent or deserialisation throws SerializationException. A
        /// file holding a different allowed type than T fails the cast with InvalidCastException,
        /// which is not caught. IO errors from OpenRead also reach the caller.
        /// </summary>
        T GetSaveData<T>(string file) where T : class
        {
            T saveData = null;
            if (!System.IO.File.Exists(file))
            {
                return null;
            }

            var bf = new BinaryFormatter();
            // Every type named in the stream is checked by SaveTypeBinder before an instance is
            // built.
            bf.Binder = new SaveTypeBinder();

            using (var stream = System.IO.File.OpenRead(file))
            {
                try
                {
                    saveData = (T)bf.Deserialize(stream);
                }
                catch (SerializationException)
                {
                    // A damaged file, or one holding a type the binder refuses, reads as no save.
                    return null;
                }
            }
            return saveData;
        }

        public void DeleteSaveData(string slot)
        {
            var saveFile = GetSaveDataFile(slot);

            if (System.IO.File.Exists(saveFile))
            {
                System.IO.File.Delete(saveFile);
            }
        }

        /// <summary>
        /// On a non-Steam build, "auto" resolves to persistentDataPath/Save/Save_auto.dat.
        /// </summary>
        string GetSaveDataFile(string name)
        {
            var userFolder = GetUserFolder();
            return Path.Combine(Application.persistentDataPath, $"{userFolder}/Save_{name}.dat");
        }

        string GetLegendDataFile(int slot)
        {
            var numberText = slot.ToString().PadLeft(3, '0');
            var userFolder = GetUserFolder();
            return Path.Combine(Application.persistentDataPath, $"{userFolder}/Legend_{numberText}.dat");
        }

        string GetBackupDataFile(string name)
        {
            var userFolder = GetUserFolder();
            // Fourteen digits, from year down to second, used as the backup folder name.
            var dateTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            return Path.Combine(Application.persistentDataPath, $"Backup", dateTime, $"Save_{name}.dat");
        }

        /// <summary>
        /// On Steam, the folder is the 64-bit Steam ID as a decimal string, so each Steam account
        /// has its own saves.
        /// </summary>
        string GetUserFolder()
        {
            var userFolder = "Save";
            if (_savePlatformType == SavePlatformType.Steam)
            {
                var user = SteamUser.GetSteamID();
                userFolder = user.m_SteamID.ToString();
            }
            return userFolder;
        }

        void LogMessage(string message)
        {
            Debug.Log($"[SaveSystem]{message}");
        }

        /// <summary>
        /// Lets a save file build only the types saves hold: Mortal.Core's own types, primitives, strings, and arrays
        /// and List&lt;&gt; of those. Any other type throws SerializationException.
        /// </summary>
        sealed class SaveTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves the assembly-qualified name. A name that does not resolve, or a type
            /// outside the allowed set, throws, and GetSaveData turns that into a null result.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType($"{typeName}, {assemblyName}");
                if (type == null || !IsSaveType(type))
                {
                    throw new SerializationException($"Type not allowed in a save: {typeName}, {assemblyName}");
                }
                return type;
            }

            /// <summary>
            /// Unwraps arrays and List&lt;&gt; recursively. List&lt;int[]&gt; passes through int[]
            /// to int, a primitive, and is allowed. DateTime is neither primitive nor string and is
            /// not in this assembly, so it is rejected.
            /// </summary>
            static bool IsSaveType(Type type)
            {
                if (type.IsArray)
                {
                    return IsSaveType(type.GetElementType());
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsSaveType(type.GetGenericArguments()[0]);
                }
                return type.IsPrimitive || type == typeof(string) || type.Assembly == typeof(SaveSystem).Assembly;
            }
        }
    }
}
