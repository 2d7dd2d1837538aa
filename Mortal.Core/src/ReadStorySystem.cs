/*
 * Keeps the set of story keys the player has already read, as a dictionary whose values are always
 * true, reached through a lazily found Instance. Reset or Load must run before ExistKey or AddKey,
 * because the dictionary is null until one of them creates it. Save appends every key to a
 * UniverseSave and Load rebuilds the set from it.
 */
using OBB.Framework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 已讀故事系統
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/系統/已讀文本")]
    public class ReadStorySystem : ScriptableObject
    {
        /// <summary>
        /// Null until Reset or Load; the keys are the membership and every value is true.
        /// </summary>
        private Dictionary<string, bool> _dicStoryIndex;

        #region 單例模式
        private static ReadStorySystem _instance;

        /// <summary>
        /// Same lazy lookup as the other system assets: the first loaded instance found by
        /// Resources.FindObjectsOfTypeAll, or an error log and null.
        /// </summary>
        public static ReadStorySystem Instance
        {
            get
            {
                if (!_instance)
                {
                    _instance = Resources.FindObjectsOfTypeAll<ReadStorySystem>().FirstOrDefault();
                }
                if (!_instance)
                {
                    Debug.LogError("LibrarySystem instance not exist.");
                }
                return _instance;
            }
        }

        #endregion

        #region 編輯器功能
        /// <summary>
        /// 清除已讀資料
        /// </summary>
        [NaughtyAttributes.Button("清除資料", NaughtyAttributes.EButtonEnableMode.Always)]
        private void ClearReadStory()
        {
            this.Reset();
        }
        #endregion

        #region 公開方法

        /// <summary>
        /// 是否存在
        /// </summary>
        public bool ExistKey(string key)
        {   
            return _dicStoryIndex.ContainsKey(key);
        }

        /// <summary>
        /// 新增項目
        /// </summary>
        public void AddKey(string key)
        {
            // Adding a key twice does nothing, so callers need not check ExistKey first.
            if(!_dicStoryIndex.ContainsKey(key))
            {
                _dicStoryIndex.Add(key, true);
            }
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            _dicStoryIndex = new Dictionary<string, bool>();
        }

        /// <summary>
        /// 儲存
        /// </summary>
        public void Save(UniverseSave save)
        {
            // Appends without clearing save.ReadStoryData; a null dictionary writes nothing.
            if (_dicStoryIndex != null)
            {
                foreach (KeyValuePair<string, bool> item in _dicStoryIndex)
                {
                    save.ReadStoryData.Add(item.Key);
                }
            }
        }


        /// <summary>
        /// 讀取
        /// </summary>
        public void Load(UniverseSave save)
        {
            _dicStoryIndex = new Dictionary<string, bool>();
            if (save.ReadStoryData != null)
            {
                foreach (string storyKey in save.ReadStoryData)
                {
                    // Uses Add, so a saved list holding the same key twice throws
                    // ArgumentException.
                    _dicStoryIndex.Add(storyKey, true);
                }
            }
                
        }

        #endregion
    }
}
