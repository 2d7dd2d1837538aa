/*
 * Asset holding a single public integer counter that starts at zero.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Battle/Money Picked", fileName = "MoneyPicked")]
    public class BattleMoneyPicked : ScriptableObject
    {
        public int Count = 0;
    }
}
