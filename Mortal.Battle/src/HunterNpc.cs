/*
 * Ranged hunter behaviour. `Awake` caches components and subscribes to the attack animation event.
 * If reference data is set, `Setup` replaces the launcher under `_launcherPoint` with that item's
 * prefab. Each attack event fires the launcher at the current target, scaled by the attack
 * multiplier, then clears the target, so one target assignment yields one shot. `SelfDestroy`
 * attempts a final shot, then removes the character.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Battle
{
    public class HunterNpc : MonoBehaviour, IAttackCharacter
    {
        [Header("Hunter Settings")]
        [SerializeField]
        [Label("自爆機率")]
        [MinValue(0)]
        [MaxValue(1)]
        private float _castSelfDestroyRate = 0.5f;

        [SerializeField]
        [Label("自爆觸發血量")]
        [MinValue(0)]
        [MaxValue(1)]
        private float _selfDestoryHealthPct = 0.2f;

        [SerializeField]
        [Label("發射器產生點")]
        private Transform _launcherPoint;

        [SerializeField]
        [Label("開發項目參考")]
        private WeaponReferenceData _weaponReferenceData;

        [SerializeField]
        private WeaponLauncher _weaponLauncher;

        [SerializeField]
        private CharacterAnimationEvent _characterAnimationEvent;

        private float _currentCheckSelfDestroyTime;
        public float SelfDestroyHealthPct => _selfDestoryHealthPct;
        public float CastSelfDestroyRate => _castSelfDestroyRate;

        private Character _character;
        private NpcCharacter _npcCharacter;

        private void Awake()
        {
            _character = GetComponent<Character>();
            _npcCharacter = GetComponent<NpcCharacter>();
            // Found among children first; replaced by `Setup` when reference data is assigned.
            _weaponLauncher = GetComponentInChildren<WeaponLauncher>();
            _characterAnimationEvent.OnAttack += CharacterAttackHandler;
            _currentCheckSelfDestroyTime = Time.time;

            if (_weaponReferenceData != null)
            {
                WeaponReferenceItem item = _weaponReferenceData.GetItem();

                Setup(item);
            }
        }

        public void Setup(WeaponReferenceItem item)
        {
            foreach (Transform child in _launcherPoint.transform)
            {
                // Unity's `Destroy` is deferred to the end of the frame, so old children remain
                // briefly beside the new launcher.
                Destroy(child.gameObject);
            }

            // `false` keeps the prefab's local transform relative to the launcher point rather
            // than its world placement.
            GameObject weaponGameObject = Instantiate(item.WeaponLauncherPrefab, _launcherPoint.transform,
                false);

            _weaponLauncher = weaponGameObject.GetComponent<WeaponLauncher>();
        }

        private void CharacterAttackHandler()
        {
            // Unity's overloaded null check also treats a destroyed entity as absent.
            if (_npcCharacter.CurrentTargetEntity == null)
            {
                return;
            }

            _weaponLauncher.Launch(_npcCharacter.CurrentTarget.position, _character.AttackMultiplier.Rate);

            // After this, further attack events do nothing until some other code sets a new
            // target.
            _npcCharacter.CurrentTargetEntity = null;
        }

        public void SelfDestroy()
        {
            // The final shot fires only if a target is still set.
            CharacterAttackHandler();

            _character.Remove();
        }

        public void Attack1()
        {
            _character.Animation.TriggerAttack1();
        }
    }
}
