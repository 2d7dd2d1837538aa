/*
 * Empty asset type with no fields, no behaviour and no create-menu entry.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class MoveSpeedData : ScriptableObject
    {
        
    }
}
