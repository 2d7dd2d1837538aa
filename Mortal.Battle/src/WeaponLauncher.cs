/*
 * Base launcher. Launch obtains one weapon from WeaponManager at the launcher's position, aims it
 * at a jittered target, and hands over the damage multiplier, target filter and owner before
 * Attack. Protected helpers compute a fixed-distance horizontal aim point and alternating
 * per-index offsets, angles and lateral shifts for subclasses that fire rows or fans.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class WeaponLauncher : MonoBehaviour, IWeaponLauncher
    {
        [SerializeField] protected Weapon _weaponPrefab = default;
        [SerializeField][Label("偏移量")][Range(0, 5)] protected float _offset = 0f;
        [SerializeField] protected WeaponTarget _weaponTarget = default;
        [SerializeField] protected bool _useTargetUpAxis = false;
        
        protected Character _character;
        /// <summary>
        /// This is the fixed horizontal flight distance used for aim points and for converting fan
        /// angles into lateral shifts.
        /// </summary>
        private float _horizontalDistance = 10f;

        private void Awake()
        {
            // The owner comes from the parent hierarchy at Awake. SetCharacter can replace it
            // later, as HunterWeapon does after instantiating a launcher.
            _character = GetComponentInParent<Character>();
        }
        
        public virtual void Launch(Vector3 target, float damageMultiplier)
        {
            if (_weaponPrefab == null) return;

            var position = transform.position;
            // x and z each get an independent uniform jitter in [−_offset, _offset]. An _offset of
            // 0 aims exactly at the target.
            var targetX = target.x + Random.Range(-_offset, _offset);
            var targetZ = target.z + Random.Range(-_offset, _offset);
            var targetY = _useTargetUpAxis ? target.y : position.y;
            var finalTarget = new Vector3(targetX, targetY, targetZ);
            
            var weapon = WeaponManager.Instance.CreateWeapon(_weaponPrefab.gameObject, position);
            weapon.SetActive(true);

            var w = weapon.GetComponent<Weapon>();
            w.DamageMultiplier = damageMultiplier;
            w.WeaponTarget = _weaponTarget;
            w.Character = _character;
            w.Attack(finalTarget);
        }

        protected Vector3 GetHorizontalTargetPosition(Vector3 launchPosition, Vector3 target)
        {
            // Returns the launch position moved 10 units along x toward the target's side, with y
            // and z unchanged. A direction x of exactly 0 counts as the positive side.
            var targetPosition = launchPosition;
            var direction = target.DirectionIgnoreUpAxis(launchPosition);
            targetPosition.x += direction.x < 0 ? _horizontalDistance * -1f : _horizontalDistance;
            return targetPosition;
        }

        protected float GetIndexOffset(int index, float offset)
        {
            // Odd indices go negative and even ones positive, with the step growing every two
            // indices. With 0.2, indices 1, 2, 3 give −0.2, 0.2, −0.4.
            if(index == 0) return 0f;
            
            var sign = index % 2 == 1 ? -1 : 1;
            var powerIndex = Mathf.CeilToInt(index / 2f);
            return sign * offset * powerIndex;
        }

        protected float GetIndexAngleOffset(int index, float angle)
        {
            if(index == 0) return 0f;
            
            var sign = index % 2 == 0 ? 1 : -1;
            var powerIndex = Mathf.Ceil((float)index / 2f);
            // Each step is the lateral offset that the angle produces over the 10-unit distance:
            // 10·tan(15°) ≈ 2.68.
            var radius = _horizontalDistance * Mathf.Tan(angle * Mathf.Deg2Rad);
            return sign * radius * powerIndex;
        }

        protected float GetIndexAngle(int index, float angle)
        {
            if(index == 0) return 0f;
            
            var sign = index % 2 == 0 ? 1 : -1;
            var powerIndex = Mathf.Ceil((float)index / 2f);
            // Uses the same sign and step pattern as GetIndexAngleOffset, but returns degrees:
            // with 15, indices 1, 2, 3 give −15, 15, −30.
            return sign * angle * powerIndex;
        }

        public void SetWeaponTarget(WeaponTarget target)
        {
            // Replaces the target filter handed to every weapon launched afterwards.
            _weaponTarget = target;
        }

        public void SetCharacter(Character character)
        {
            _character = character;
        }
    }
}
