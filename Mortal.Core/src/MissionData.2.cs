/*
 * A mission made of checkpoint assets plus a current state key. GetByKey resolves a key to its
 * checkpoint, SetCurrentKey moves the mission to another state, and Reset puts it back at the
 * initial key.
 */
using System.Linq;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/任務/單一任務")]
    public class MissionData : ScriptableObject
    {
        [SerializeField, Label("任務編號")] private string _name = string.Empty;
        [SerializeField, Label("備註說明"), ResizableTextArea]
        private string _desc = string.Empty;
        [SerializeField, Label("目前狀態")] private string _currentKey = "";
        [SerializeField, Label("初始化任務編號"), Tooltip("任務初始狀態為空時，會以此當作預設值")] private string _initKey = "";
        [SerializeField, Label("任務進度")] private MissionCheckData[] _missions = default;

        [Button("重新排序進度")]
        private void Reorder()
        {
            // This sorts by Unity asset name, not by checkpoint Key. GetByKey scans the whole
            // array, so the order does not affect lookups.
            _missions = _missions.OrderBy(x => x.name).ToArray();
        }

        public string Name => _name;
        public string InitKey => _initKey;
        public string CurrentKey => _currentKey;

        public MissionCheckData GetByKey(string key)
        {
            // A blank key returns null without logging anything. A key that matches no checkpoint
            // logs an error and also returns null.
            if (string.IsNullOrWhiteSpace(key)) return null;
            foreach (var item in _missions)
            {
                if (item.Key == key) return item;
            }
            Debug.LogError($"Mission State Key [{key}] 未定義");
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
