/*
 * Casts an area attack centered a fixed distance in front of the caster. Init picks a facing from
 * the given direction, mirrors the body, and positions and sizes the cast effect. Intro shows that
 * effect, Attack damages every Character inside a sphere around the cast center, and Action1 stops
 * the effect. The _direction set in Init is shared by SetCastTransform, which both Attack and the
 * editor gizmo use to recompute _castCenter from the current position.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle
{
    public class Special402 : BattleSkillController
    {
        [Header("物件參考")]
        [Header("技能設定")]
        [SerializeField, Label("傷害"), MinValue(0)]
        private int _damage = 5;
        [SerializeField, Label("爆擊率")]
        private float _criticalRate = 0.5f;


        [Header("施放範圍")]
        [SerializeField, Label("攻擊半徑"), MinValue(0)]
        private float _castRadius = 5f;
        /// <summary>
        /// Overwritten in Init with a unit X vector of +1 or -1.
        /// </summary>
        [SerializeField, Label("攻擊方向")]
        private Vector3 _direction = Vector3.zero;
        [SerializeField, Label("攻擊距離")]
        private float _castDitance = 1f;

        [Header("角色特效")]
        [SerializeField, Label("進場特效")]
        private DropEffectVFX _castVFX;
        [SerializeField, Label("煙塵1")]
        private ParticleSystem _dustVFX_1;
        [SerializeField, Label("煙塵2")]
        private ParticleSystem _dustVFX_2;

        [Header("攻擊特效")]
        [SerializeField, Label("打擊特效1")]
        private GameObject _hitVFX_1;

        [Header("音效")]
        [SerializeField, Label("打擊")]
        private SoundData _hitSoundVFX_1;

        /// <summary>
        /// Recomputed from the current position in SetCastTransform before every use.
        /// </summary>
        private Vector3 _castCenter;

        private void OnDrawGizmosSelected()
        {
            // Recomputed here so the gizmo follows the object in the editor; before Init sets
            // _direction, the sphere sits on the object itself.
            SetCastTransform();
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_castCenter, _castRadius);
        }


        public override IEnumerator Init(Vector3 direction)
        {
            // Runs the base setup before the facing is applied.
            yield return base.Init(direction);

            Vector3 scale = _body.transform.localScale;
            float returnScale = 1f;
            // A direction of exactly zero counts as positive facing.
            if (direction.x >= 0)
            {
                returnScale = 1f;
            }
            else
            {
                returnScale = -1f;
            }
            scale.x = returnScale;
            _body.transform.localScale = scale;


            _direction = new Vector3(returnScale, 0, 0);
            Vector3 castVFXPosition = _castVFX.transform.localPosition;
            // Only local X is set, to _castDitance, with no facing sign applied.
            castVFXPosition.x = _castDitance;
            _castVFX.transform.localPosition = castVFXPosition;
            // Passes the damage radius to the effect so its size matches the hit sphere.
            _castVFX.Setup(_castRadius);
        }

        public override IEnumerator Intro()
        {
            _castVFX.PlayEffect();
            yield return null;
        }

        public override IEnumerator Attack()
        {
            SetCastTransform();
            // The hit test uses the caster's latest position. A caster at x=2 facing -1 with
            // distance 1 gives a center at x=1.
            Collider[] hitColliders = Physics.OverlapSphere(_castCenter, _castRadius, (int)_layerMask);
            if (hitColliders.Length != 0)
            {
                foreach (Collider collider in hitColliders)
                {
                    Character character = collider.GetComponent<Character>();
                    // Colliders without a Character component are skipped.
                    if (character != null)
                    {
                        GameObject hitVFX = EffectManager.Instance.CreateVFX(_hitVFX_1, character.EffectPoint.position);
                        hitVFX.SetActive(true);
                        hitVFX.GetComponent<ParticleSystem>().Play();
                        SoundManager.Instance?.PlaySound(_hitSoundVFX_1.Key);
                        character.TakeDamage(_damage);
                    }
                }
            }
            yield break;
        }
        /// <summary> 設置施放轉換值 </summary>
        private void SetCastTransform()
        {
            Vector3 startPosition = transform.position;
            // Offsets the center along the facing by _castDitance.
            startPosition += _direction * _castDitance;
            _castCenter = startPosition;
        }

        public override IEnumerator Action1()
        {
            _castVFX.StopEffect();
            yield return null;
        }
    }
}
