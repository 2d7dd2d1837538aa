/*
 * Counts combat rounds in a shared asset: zero after OnEnable or Reset, and one more for each
 * NextRound call.
 */
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary> 戰鬥回合數資料 </summary>
    [CreateAssetMenu(menuName = "Mortal/Combat/Round")]
    public class CombatRound : ScriptableObject
    {
        [SerializeField] private int _value;

        public int Value => _value;

        private void OnEnable()
        {
            // Resetting on enable keeps a count saved in the asset from carrying into a new load.
            Reset();
        }

        public void Reset()
        {
            _value = 0;
        }

        public void NextRound()
        {
            _value++;
        }
    }
}
