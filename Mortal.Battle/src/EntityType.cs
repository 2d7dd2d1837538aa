/*
 * Serializable categories of battle entity, numbered from Player (0) through Self (4).
 */
using System;

namespace Mortal.Battle
{
    [Serializable]
    public enum EntityType
    {
        Player = 0,
        Friend = 1,
        Enemy = 2,
        Neutral = 3,
        Self = 4
    }

}
