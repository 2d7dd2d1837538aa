/*
 * Looks up the gamepad icon sprite for an input path in a list of map entries.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Linq;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/GamepadIconConfig", fileName = "GamepadIconConfig")]
    public class GamepadIconConfig : ScriptableObject
    {
        [SerializeField]
        private GamepadIconMapData[] _mapData;

        public Sprite GetIcon(string path, int type = 0)
        {
            // Exact match on Key; the first matching entry wins.
            GamepadIconMapData data = _mapData.FirstOrDefault(x => x.Key == path);

            if (data == null)
            {
                return null;
            }

            // Type 0 selects the Xbox icon, and any other value selects the PS4 one.
            if (type == 0)
            {
                return data.IconXBOX;
            }
            else
            {
                return data.IconPS4;
            }
        }
    }
}
