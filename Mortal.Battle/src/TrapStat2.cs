/*
 * Trap stats that add nothing beyond the shared trap fields.
 */
using System;

namespace Mortal.Battle
{
    [Serializable]
    public class TrapStat2 : TrapGeneralStat
    {
       
    }
}
