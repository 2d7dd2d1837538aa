using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle
{
    public class PlayerShield_001 : BattleSkillController
    {
        /// <summary>
        /// Sets TriggerShield only after base Init has activated the object; does nothing if no
        /// PlayerCharacter is found.
        /// </summary>
        public override IEnumerator Init(Vector3 direction)
        {
            yield return base.Init(direction);

            var playerCharacter = FindObjectOfType<PlayerCharacter>();
            if (playerCharacter != null)
            {
                playerCharacter.TriggerShield = true;
            }
        }
    }
}
