/*
 * Drives a melee NPC. Awake subscribes to the animation's end, attack and death events, and
 * OnEnable builds the weapon and the trap prefab list from reference data before linking the
 * weapon back to this character. Attack1 picks one of three attack animations according to
 * _attackLevel. Each attack moment the animation reports then swings the weapon toward the current
 * target on the horizontal plane and plays slash or smoke effects depending on how many hits the
 * current animation has produced. When the animation ends, the hit count resets on both this class
 * and the weapon, and on death the NPC may leave one of its trap prefabs at its position.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpc : MonoBehaviour, IAttackCharacter, IMeleeCharacter
    {
        [Header("Warrior Setting")]
        [SerializeField]
        private float _assaultTime = 2f;

        [SerializeField]
        [Tooltip("衝鋒方向")]
        private Vector3 _assaultDirection = Vector3.zero;

        /// <summary>
        /// 當前的衝鋒時間
        /// </summary>
        public float CurrentAssaultTime { get; private set; }

        /// <summary>
        /// 攻擊範圍
        /// </summary>
        public float AttackRadius => _attackRadius;

        /// <summary>
        /// 開發項目參照
        /// </summary>
        [SerializeField]
        [Label("武器參考資料")]
        private WeaponReferenceData _weaponReferenceData;

        /// <summary>
        /// 武器Transform
        /// </summary>
        [SerializeField]
        [Label("武器生成點")]
        private Transform _weaponTransform;

        /// <summary>
        /// 近戰武器
        /// </summary>
        [SerializeField]
        [Label("武器")]
        private MeleeWeapon _weapon;

        [SerializeField]
        private int _attackLevel = 1;

        [SerializeField]
        [Tooltip("攻擊範圍角度")]
        private float _attackRangeAngle = 15f;

        public float AttackRangeAngle => _attackRangeAngle;

        public float AssaultTime => _assaultTime;

        [SerializeField]
        [Tooltip("攻擊半徑")]
        private float _attackRadius = 1f;

        [SerializeField]
        [Tooltip("放置機率")]
        [Range(0, 1)]
        private float _castRate = 0.5f;

        /// <summary>
        /// Counts the attack events since the last animation end; it decides which effect plays and
        /// is reset in CharacterAnimationEndHandler.
        /// </summary>
        private int _attackCount = 0;

        public Vector3 AssaultDirection => _assaultDirection;

        [Header("陷阱")]
        [SerializeField]
        [Label("陷阱參考資料")]
        private WeaponReferenceData _trapReferenceData;

        [SerializeField]
        private GameObject[] _trapPrefabs;

        /// <summary>
        /// 攻擊特效生成點
        /// </summary>
        [SerializeField]
        [Label("揮動特效生成")]
        private Transform _attackEffectPoint;

        /// <summary>
        /// 揮動特效
        /// </summary>
        [SerializeField]
        [Label("揮動特效")]
        private ParticleSystem _slashEffect;

        [Header("特效")]
        [SerializeField]
        private ParticleSystem _smokeEffect;

        [SerializeField]
        private CharacterAnimationEvent _characterAnimationEvent;

        private Character _character;

        private NpcCharacter _npcCharacter;

        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            _characterAnimationEvent.OnEnd += CharacterAnimationEndHandler;
            _characterAnimationEvent.OnAttack += CharacterAttackHandler;
            _characterAnimationEvent.OnDie += CharacterDieHandler;
        }

        private void OnEnable()
        {
            if (_weaponReferenceData != null)
            {
                WeaponReferenceItem item = _weaponReferenceData.GetItem();
                SetupWeapon(item);
            }

            if(_trapReferenceData != null)
            {
                WeaponReferenceItem item = _trapReferenceData.GetItem();
                SetupTrap(item);
            }

            // These links are assigned after SetupWeapon because that call replaces _weapon with a
            // new instance, which would otherwise lack them.
            _weapon.MeleeCharacter = this;
            _weapon.Character = _character;
        }

        /// <summary>
        /// 設置武器
        /// </summary>
        /// <param name="item"></param>
        public void SetupWeapon(WeaponReferenceItem item)
        {
            // Removes any earlier weapon and slash effect so that repeated enables do not stack
            // copies under the spawn points.
            foreach (Transform child in _weaponTransform.transform)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in _attackEffectPoint.transform)
            {
                Destroy(child.gameObject);
            }

            GameObject weaponObj = Instantiate(item.WeaponLauncherPrefab, _weaponTransform.transform, false);
            _weapon = weaponObj.GetComponent<MeleeWeapon>();
            GameObject slashObj = Instantiate(item.FireVFX, _attackEffectPoint, false);
            _slashEffect = slashObj.GetComponent<ParticleSystem>();
        }

        /// <summary>
        /// 設置陷阱
        /// </summary>
        /// <param name="item"></param>
        public void SetupTrap(WeaponReferenceItem item)
        {
            // Replaces any trap list set in the inspector with a single prefab taken from the
            // reference item.
            List<GameObject> list = new List<GameObject>();
            list.Add(item.WeaponLauncherPrefab);
            _trapPrefabs = list.ToArray();
        }

        /// <summary>
        /// 角色死亡回調
        /// </summary>
        private void CharacterDieHandler()
        {
            if (CanCastTrap())
            {
                // Random.Range with ints excludes the upper bound, so with one prefab the index is
                // always 0.
                int trapIndex = Random.Range(0, _trapPrefabs.Length);
                Instantiate(_trapPrefabs[trapIndex], transform.position, Quaternion.identity);
            }
        }

        /// <summary>
        /// 角色動畫結束
        /// </summary>
        private void CharacterAnimationEndHandler()
        {
            _attackCount = 0;
            _weapon.ResetAttackCount();
        }

        /// <summary>
        /// 角色攻擊回調
        /// </summary>
        private void CharacterAttackHandler()
        {
            _attackCount++;
            // Over one animation with three attack events the counter runs 1, 2, 3: the slash
            // plays on 1, nothing extra plays on 2, and smoke plays on 3 and on any later event.
            if(_attackCount == 1 && _slashEffect != null)
            {
                _slashEffect.Play();
            }

            if(_attackCount >= 3 && _smokeEffect != null)
            {
                _smokeEffect.Play();
            }
            
            // The effects above still play when there is no target; only the swing itself is
            // skipped.
            if (_npcCharacter.CurrentTarget == null)
            {
                return;
            }

            // The direction ignores height, so the swing stays level even when the target stands
            // higher or lower.
            Vector3 targetDirection = Vector3Extensions.DirectionIgnoreUpAxis(_npcCharacter.CurrentTarget.position, transform.position);
            _weapon.Attack(targetDirection);
        }

        /// <summary>
        /// 設定初始衝鋒時間
        /// </summary>
        /// <param name="time"></param>
        public void SetInitialAssaultTime(float time)
        {
            // Sets the assault timer directly; nothing in this class counts it down.
            CurrentAssaultTime = time;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            // Shows _attackRadius in the editor while the NPC is selected.
            Gizmos.DrawWireSphere(transform.position, _attackRadius);
        }

        /// <summary>
        /// 施放陷阱
        /// </summary>
        /// <returns></returns>
        private bool CanCastTrap()
        {
            if (_trapPrefabs.Length == 0)
            {
                return false;
            }

            // Float Random.Range includes both ends, so with _castRate 0.5 a draw of 0.3 casts a
            // trap and a draw of 0.7 does not.
            return Random.Range(0f, 1f) <= _castRate;
        }

        public void Attack1()
        {
            // Levels outside 1 to 3 trigger no animation, so no attack happens.
            switch (_attackLevel)
            {
                case 1:
                    _character.Animation.TriggerAttack1();
                    break;
                case 2:
                    _character.Animation.TriggerAttack2();
                    break;
                case 3:
                    _character.Animation.TriggerAttack3();
                    break;
                default:
                    break;
            }
        }
    }
}
