/*
 * Base type for a battle event action; each subclass supplies Execute.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public abstract class BattleEventActionData : ScriptableObject
    {
        public abstract void Execute();
    }
}
