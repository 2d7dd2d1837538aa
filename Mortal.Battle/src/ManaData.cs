/*
 * Holds one mana integer, replaced wholesale by SetMana with no range check or change
 * notification.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/Mana")]
    public class ManaData : ScriptableObject
    {
        public int Mana { get { return _mana; } }

        [SerializeField] private int _mana = default;

        public void SetMana(int mana)
        {
            _mana = mana;
        }
    }
}
