/*
 * An empty ScriptableObject type with no fields and no create-menu entry.
 */
using Mortal.Battle;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class MoveSpeedData : ScriptableObject
    {
    }
}
