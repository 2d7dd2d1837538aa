using System.Collections;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    public class PlayerBlock_001 : BattleSkillController
    {
        /// <summary>
        /// Flags a block on the first PlayerCharacter found once base loading is done; skipped if
        /// none exists.
        /// </summary>
        public override IEnumerator Init(Vector3 direction)
        {
            yield return base.Init(direction);

            var playerCharacter = FindObjectOfType<PlayerCharacter>();
            if (playerCharacter != null)
            {
                playerCharacter.TriggerBlock = true;
            }
        }
    }
}
