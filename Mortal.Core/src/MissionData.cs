/*
 * A mission: its checkpoints plus the key of the current one. Reset sets the key back to _initKey,
 * and SetCurrentKey changes it. GetByKey maps a key to its checkpoint for the mission managers.
 */
using System.Linq;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 單一任務
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/任務/單一任務")]
    public class MissionData : ScriptableObject
    {
        [SerializeField, Label("任務編號")] private string _name = string.Empty;
        [SerializeField, Label("備註說明"), ResizableTextArea] private string _desc = string.Empty;
        [SerializeField, Label("目前狀態")] private string _currentKey = "";
        [Tooltip("任務初始狀態為空時，會以此當作預設值")]
        [SerializeField, Label("初始化任務編號")] private string _initKey = "";
        [SerializeField, Label("任務進度")] private MissionCheckData[] _missions = default;

        /// <summary>
        /// 重新排序任務
        /// </summary>
        [Button("重新排序進度")]
        private void Reorder()
        {
            // Sorts by asset name, not by checkpoint Key.
            _missions = _missions.OrderBy(x => x.name).ToArray();
        }

        public string Name => _name;
        public string InitKey => _initKey;
        public string CurrentKey => _currentKey;

        public MissionCheckData GetByKey(string key)
        {
            // A blank key returns null without logging. An unknown key logs an error and also
            // returns null. When keys repeat, the first checkpoint with a matching Key wins.
            if (string.IsNullOrWhiteSpace(key))
                return null;

            foreach (var mission in _missions)
            {
                if (mission.Key == key)
                    return mission;
            }

            Debug.LogError("Mission State Key [" + key + "] 未定義");

            return null;
        }

        public void Reset()
        {
            _currentKey = _initKey;
        }

        public void SetCurrentKey(string key)
        {
            _currentKey = key;
        }
    }
}
