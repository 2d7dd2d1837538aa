/*
 * Collects GameTimeData assets looked up by asset name. It can reset them all to a default time,
 * or restore one from a TimeSave record.
 */
using System.Linq;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/數值/時間集合")]
    public class GameTimeDataCollection : CollectionData<GameTimeData>
    {
        [SerializeField] private GameTime _defaultTime;

        public void ResetData()
        {
            foreach (GameTimeData data in _list)
            {
                // Each entry gets its own new GameTime built from the default's year, month and
                // stage.
                data.GameTime = new GameTime(_defaultTime.Year, _defaultTime.Month, _defaultTime.Stage);
            }
        }

        public GameTimeData Get(string key)
        {
            return _list.FirstOrDefault(x => x.name == key);
        }

        public void Load(TimeSave data)
        {
            // A save whose name matches no entry is ignored.
            GameTimeData target = Get(data.Name);
            if (target != null)
            {
                target.GameTime = new GameTime(data.Year, data.Month, data.Stage);
            }
        }

        [Button("排序")]
        private void Sort()
        {
            Resort();
        }
    }
}
