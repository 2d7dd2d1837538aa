/*
 * Base for the event actions that combat events run as coroutines: each asset implements Action
 * against a CombatManager, and a subclass can call HandleVfxItem to spawn an effect and wait for
 * it.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    public abstract class CombatEventAction : ScriptableObject
    {
        public abstract IEnumerator Action(CombatManager combatManager);

        /// <summary>
        /// Returns at once when Prefab is null. Otherwise a right-side character gets EnemyPrefab,
        /// the flip flag is set only when Relative is on and the character is not on the right, and
        /// the wait lasts Duration seconds.
        /// </summary>
        protected IEnumerator HandleVfxItem(CombatActionController source, CombatVFXItem vfxItem, CombatManager combatManager)
        {
            if (vfxItem.Prefab != null)
            {
                Vector3 vfxPosition = source.Character.GetVFXPosition(vfxItem.Position);
                bool isFilp = vfxItem.Relative ? !source.Character.RightPosition : false;
                var vfxObject = source.Character.RightPosition ? vfxItem.EnemyPrefab : vfxItem.Prefab;
                combatManager.CreateVFX(vfxObject, vfxPosition, isFilp);
                SoundManager.Instance.PlaySound(vfxItem.Sound.Key);
                yield return new WaitForSeconds(vfxItem.Duration);
            }
        }
    }
}
