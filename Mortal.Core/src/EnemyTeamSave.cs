/*
 * Serializable enemy team entry holding id, level, people, team and default battle HP.
 */
using System;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class EnemyTeamSave
    {
        public string Id;
        public int Level;
        public int People;
        public int Team;
        public int DefaultBattleHP;
    }
}
