/*
 * Fires a character's ranged attack. Setup can rebuild the launcher and muzzle effect from
 * referenced weapon item data. Attack plays the effect and sound and hands the target and damage
 * multiplier to the launcher. Setup must run first when reference data is set, because it assigns
 * the launcher's character.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Battle
{
    public class RangerWeapon : MonoBehaviour
    {
        [SerializeField][Label("開發項目參考")] private WeaponReferenceData _weaponReferenceData;

        [SerializeField] [Label("攻擊特效產生點")] private Transform _attackEffectPoint;
        [SerializeField] [Label("發射器產生點")] private Transform _launcherPoint;

        [SerializeField] [Label("攻擊特效")] private ParticleSystem _attackEffect;
        [SerializeField] [Label("武器發射點")] private WeaponLauncher _weaponLauncher;

        [SerializeField] [Label("音效")] private SoundData _attackSound;

        public void Setup(Character character)
        {
            // Without reference data, the serialized _weaponLauncher and _attackEffect are used as
            // they are, and SetCharacter is not called here.
            if (_weaponReferenceData != null)
            {
                var item = _weaponReferenceData.GetItem();

                // Old children are destroyed first. Unity defers Destroy to the end of the frame,
                // so they remain present until then.
                foreach (Transform objectTransform in _launcherPoint.transform)
                {
                    Destroy(objectTransform.gameObject);
                }

                foreach (Transform objectTransform in _attackEffectPoint.transform)
                {
                    Destroy(objectTransform.gameObject);
                }

                // Passing false places the new launcher at its parent's local origin instead of
                // keeping a world position.
                var launcher = Instantiate(item.WeaponLauncherPrefab, _launcherPoint.transform, false);
                _weaponLauncher = launcher.GetComponent<WeaponLauncher>();
                _weaponLauncher.SetCharacter(character);

                var fire = Instantiate(item.FireVFX, _attackEffectPoint, false);
                _attackEffect = fire.GetComponent<ParticleSystem>();
            }
        }

        public void Attack(Vector3 target, float damageMultiplier)
        {
            // Begin and End surround Launch, so damage dealt synchronously during the launch falls
            // inside the realtime bracket.
            AccessibilityRuntime.BeginRealtimePlayerDamage();
            _attackEffect.Play();
            SoundManager.Instance.PlaySound(_attackSound.Key);
            _weaponLauncher.Launch(target, damageMultiplier);
            AccessibilityRuntime.EndRealtimePlayerDamage();
        }
    }
}
