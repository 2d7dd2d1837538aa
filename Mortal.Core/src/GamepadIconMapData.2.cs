/*
 * Pairs an input path key with a PS4 sprite and an Xbox sprite. GamepadIconConfig looks entries up
 * by Key and picks one sprite by controller type.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/GamepadIconMapData", fileName = "GamepadIconMapData")]
    public class GamepadIconMapData : ScriptableObject
    {
        [SerializeField] [Label("Key")] private string _key = "";

        [SerializeField] [ShowAssetPreview] private Sprite _icon_ps4;

        [SerializeField] [ShowAssetPreview] private Sprite _icon_xbox;

        public string Key => _key;

        public Sprite IconPS4 => _icon_ps4;

        public Sprite IconXBOX => _icon_xbox;
    }
}
