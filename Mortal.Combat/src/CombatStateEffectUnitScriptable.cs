/*
 * Base for the units that make up a state effect. Each hook is a virtual no-op coroutine that
 * yields one frame, and each check returns true, so a subclass overrides only the stages it needs.
 * Helper methods work out which controller a side refers to and spawn effects with sound.
 */
using System.Collections;
using UnityEngine;
using Mortal.Core;
using NaughtyAttributes;

namespace Mortal.Combat
{
    public abstract class CombatStateEffectUnitScriptable : ScriptableObject
    {
        /// <summary>
        /// Returns true by default, so a unit passes the initial check unless a subclass rejects
        /// it.
        /// </summary>
        public virtual bool InitCheck(CombatStateEffectParameter param)
        {
            return true;
        }

        public virtual IEnumerator Init(CombatStateEffectParameter param)
        {
            yield return null;
        }

        public virtual IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            yield return null;
        }

        public virtual IEnumerator ApplyInitAction(CombatStateEffectParameter param)
        {
            yield return null;
        }

        public virtual IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            yield return null;
        }

        public virtual IEnumerator ApplyBeforeResult(CombatStateEffectParameter param)
        {
            yield return null;
        }

        public virtual IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            yield return null;
        }

        public virtual bool CheckTriggerAfterAttacked(CombatStateEffectParameter param)
        {
            return true;
        }

        public virtual IEnumerator TriggerAfterAttacked(CombatStateEffectParameter param)
        {
            yield return null;
        }

        public virtual IEnumerator TriggerDuringAttack(CombatStateEffectParameter param)
        {
            yield return null;
        }

        public virtual IEnumerator Remove(CombatStateEffectParameter param)
        {
            yield return null;
        }

        /// <summary>
        /// Receives the controller that lost a state and that state's key; the default ignores
        /// both.
        /// </summary>
        public virtual IEnumerator OnStateEffectRemoved(CombatStateEffectParameter param, CombatActionController removedOwner,
            string removedKey)
        {
            yield return null;
        }

        /// <summary>
        /// Returns the format string unchanged, so a unit with nothing to add leaves the
        /// description as given.
        /// </summary>
        public virtual string GetDescription(string format)
        {
            return format;
        }

        /// <summary>
        /// 我方 maps to the parameter's Source and 敵方 to its Target; any other value also falls back
        /// to Source.
        /// </summary>
        protected CombatActionController GetController(CombatCharacterType type, CombatStateEffectParameter param)
        {
            switch (type)
            {
                case CombatCharacterType.我方:
                    return param.Source;
                case CombatCharacterType.敵方:
                    return param.Target;
                default:
                    return param.Source;
            }
        }

        /// <summary>
        /// The guard tests Prefab only, so a right-side character spawns EnemyPrefab whenever
        /// Prefab is set. The flip applies only when Relative is on and the character is not on the
        /// right, and the wait lasts Duration seconds.
        /// </summary>
        protected IEnumerator HandleVfxItem(CombatActionController source, CombatVFXItem vfxItem, CombatStateEffectParameter param)
        {
            if (vfxItem.Prefab != null)
            {
                Vector3 vfxPosition = source.Character.GetVFXPosition(vfxItem.Position);
                bool isFilp = vfxItem.Relative ? !source.Character.RightPosition : false;
                var vfxObject = source.Character.RightPosition ? vfxItem.EnemyPrefab : vfxItem.Prefab;
                param.CombatManager.CreateVFX(vfxObject, vfxPosition, isFilp);
                SoundManager.Instance.PlaySound(vfxItem.Sound.Key);
                yield return new WaitForSeconds(vfxItem.Duration);
            }
        }

        /// <summary>
        /// Works like the overload above, except the effect appears at the given position instead
        /// of at the character's VFX anchor.
        /// </summary>
        protected IEnumerator HandleVfxItem(CombatActionController source, Vector3 position, CombatVFXItem vfxItem, CombatStateEffectParameter param)
        {
            if(vfxItem.Prefab != null)
            {
                bool isFilp = vfxItem.Relative ? !source.Character.RightPosition : false;
                var vfxObject = source.Character.RightPosition ? vfxItem.EnemyPrefab : vfxItem.Prefab;
                param.CombatManager.CreateVFX(vfxObject, position, isFilp);
                SoundManager.Instance.PlaySound(vfxItem.Sound.Key);
                yield return new WaitForSeconds(vfxItem.Duration);
            }
        }
    }
}
