/*
 * Holds an inspector-set string array; Key returns that array itself, not a copy.
 */
using UnityEngine.Serialization;

namespace Mortal.Battle
{
    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/Characters/BattleNpcDialogData")]
    public class BattleNpcDialogData : ScriptableObject
    {
        [SerializeField]
        private string[] _key;

        public string[] Key => _key;
    }
}
