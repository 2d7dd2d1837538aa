/*
 * Pairs one lookup key with a PS4 sprite and an Xbox sprite, so GamepadIconConfig can pick an icon
 * by path and controller type.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/GamepadIconMapData", fileName = "GamepadIconMapData")]
    public class GamepadIconMapData :ScriptableObject
    {
        [SerializeField]
        [LabelAttribute("Key")]
        private string _key = "";

        [SerializeField]
        [ShowAssetPreview(64, 64)]
        private Sprite _icon_ps4;

        [SerializeField]
        [ShowAssetPreview(64, 64)]
        private Sprite _icon_xbox;


        public string Key => _key;

        public Sprite IconPS4 => _icon_ps4;

        public Sprite IconXBOX => _icon_xbox;
    }
}
