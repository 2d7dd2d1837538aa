/*
 * Finds the gamepad button sprite for an input path key in a list of GamepadIconMapData, choosing
 * between two controller icon sets.
 */
using NaughtyAttributes;
using UnityEngine;
using System.Linq;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/GamepadIconConfig", fileName = "GamepadIconConfig")]
    public class GamepadIconConfig : ScriptableObject
    {
        [SerializeField] private GamepadIconMapData[] _mapData;

        public Sprite GetIcon(string path, int type = 0)
        {
            GamepadIconMapData mapData = _mapData.FirstOrDefault(x => x.Key == path);
            if(mapData == null)
            {
                return null;
            }

            // Type 0 selects the Xbox icon and any other value selects the PS4 icon. An unknown
            // path has already returned null by this point.
            if (type == 0)
            {
                return mapData.IconXBOX;
            }
            else
            {
                return mapData.IconPS4;
            }
        }
    }
}
