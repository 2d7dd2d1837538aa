/*
 * Base for combat event actions kept as assets: each subclass returns a coroutine from Action for
 * the combat manager to run, and HandleVfxItem spawns an effect prefab, plays its sound and waits
 * its duration.
 */
using System.Collections;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Combat
{
    public abstract class CombatEventAction : ScriptableObject
    {
        public abstract IEnumerator Action(CombatManager combatManager);

        protected IEnumerator HandleVfxItem(CombatActionController source, CombatVFXItem vfxItem, CombatManager combatManager)
        {
            if (vfxItem.Prefab != null)
            {
                Vector3 pos = source.Character.GetVFXPosition(vfxItem.Position);
                // Mirrors only relative items, and only when the character is not on the right
                // side.
                bool reverse = vfxItem.Relative ? !source.Character.RightPosition : false;
                var prefab = source.Character.RightPosition ? vfxItem.EnemyPrefab : vfxItem.Prefab;
                combatManager.CreateVFX(prefab, pos, reverse);
                SoundManager.Instance.PlaySound(vfxItem.Sound.Key);
                yield return new WaitForSeconds(vfxItem.Duration);
            }
        }
    }
}
