/*
 * Asset storing a single mana integer; SetMana replaces it exactly as given, with no range check.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/Mana")]
    public class ManaData : ScriptableObject
    {
        [SerializeField]
        private int _mana;

        public int Mana => _mana;

        public void SetMana(int mana)
        {
            _mana = mana;
        }
    }
}
