/*
 * A list of MusicData assets that maps an asset name to that asset's Key.
 */
using NaughtyAttributes;
using System.Linq;
using UnityEngine;

namespace Mortal.Core {
    [CreateAssetMenu(menuName = "Mortal/Sound/MusicDataCollection", fileName = "MusicDataCollection")]
    public class MusicDataCollection : CollectionData<MusicData> {

        [Button("排序")]
        private void Sort() {
            Resort();
        }

        /// <summary>
        /// The first asset whose name matches wins. No match returns string.Empty rather than null.
        /// </summary>
        public string GetKey(string name) {
            var result = _list.FirstOrDefault(x => x.name == name);
            if (result != null) {
                return result.Key;
            }
            else {
                return string.Empty;
            }
        }
    }
}
