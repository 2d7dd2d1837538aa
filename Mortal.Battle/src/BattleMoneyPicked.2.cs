/*
 * Asset holding a money count in a public field that any holder can read or write.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Battle/Money Picked", fileName = "MoneyPicked")]
    public class BattleMoneyPicked : ScriptableObject
    {
        public int Count;
    }
}
