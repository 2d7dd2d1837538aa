/*
 * Editor-made asset exposing a serialized array of string keys, returned as the stored array.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/BattleNpcDialogData")]
    public class BattleNpcDialogData : ScriptableObject
    {
        public string[] Key { get { return _key; } }

        [SerializeField] private string[] _key;
    }
}
