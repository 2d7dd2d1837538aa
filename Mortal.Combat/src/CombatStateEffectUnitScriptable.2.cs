/*
 * Base for the units that make up a state effect. Every hook is virtual with a do-nothing default:
 * checks return true, coroutines yield one frame and GetDescription returns the format unchanged,
 * so a subclass overrides only the stages it needs. Helpers map a character side to the
 * parameter's Source or Target and play effect prefabs through the manager the parameter carries.
 */
using System.Collections;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Combat
{
    public abstract class CombatStateEffectUnitScriptable : ScriptableObject
    {
        /// <summary>
        /// Returning true by default lets a unit with no condition pass this check.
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

        /// <summary>
        /// Same default as InitCheck: a unit that does not override this check passes it.
        /// </summary>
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
        /// Returns the format string unchanged unless a subclass fills it in.
        /// </summary>
        public virtual string GetDescription(string format)
        {
            return format;
        }

        /// <summary>
        /// 我方 maps to Source and 敵方 to Target; any other value falls back to Source.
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
        /// With no Prefab set, this skips everything, including the sound and the wait; otherwise
        /// the effect is placed at the character's anchor for the item's Position.
        /// </summary>
        protected IEnumerator HandleVfxItem(CombatActionController source, CombatVFXItem vfxItem, CombatStateEffectParameter param)
        {
            if (vfxItem.Prefab != null)
            {
                Vector3 pos = source.Character.GetVFXPosition(vfxItem.Position);
                // Mirrors only relative items on a character not on the right; a right-side
                // character gets EnemyPrefab instead of Prefab.
                bool reverse = vfxItem.Relative ? !source.Character.RightPosition : false;
                var prefab = source.Character.RightPosition ? vfxItem.EnemyPrefab : vfxItem.Prefab;
                param.CombatManager.CreateVFX(prefab, pos, reverse);
                SoundManager.Instance.PlaySound(vfxItem.Sound.Key);
                yield return new WaitForSeconds(vfxItem.Duration);
            }
        }

        /// <summary>
        /// Same steps as the overload above, but the effect goes at a position given by the caller
        /// instead of the character's anchor.
        /// </summary>
        protected IEnumerator HandleVfxItem(CombatActionController source, Vector3 position, CombatVFXItem vfxItem, CombatStateEffectParameter param)
        {
            if (vfxItem.Prefab != null)
            {
                bool reverse = vfxItem.Relative ? !source.Character.RightPosition : false;
                var prefab = source.Character.RightPosition ? vfxItem.EnemyPrefab : vfxItem.Prefab;
                param.CombatManager.CreateVFX(prefab, position, reverse);
                SoundManager.Instance.PlaySound(vfxItem.Sound.Key);
                yield return new WaitForSeconds(vfxItem.Duration);
            }
        }
    }
}
