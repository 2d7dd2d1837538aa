/*
 * Wraps a bow-style launcher. Setup swaps in the launcher and firing effect from the reference
 * data. Attack plays the effect and sound, then passes the target and multiplier to
 * WeaponLauncher.Launch, bracketed by the accessibility begin and end markers.
 */
using UnityEngine;
using LegendOfMortalAccessibilityMod;
using Mortal.Core;
using NaughtyAttributes;

namespace Mortal.Battle
{
    // 弓箭
    public class RangerWeapon : MonoBehaviour
    {
        [SerializeField, Label("開發項目參考")] private WeaponReferenceData _weaponReferenceData;
        [SerializeField, Label("攻擊特效產生點")] private Transform _attackEffectPoint;
        [SerializeField, Label("發射器產生點")] private Transform _launcherPoint;
        [SerializeField, Label("攻擊特效")] private ParticleSystem _attackEffect;
        [SerializeField, Label("武器發射點")] private WeaponLauncher _weaponLauncher;
        [SerializeField, Label("音效")] SoundData _attackSound;

        public void Setup()
        {
            // Without reference data, the launcher and effect set in the inspector are kept.
            if (_weaponReferenceData != null)
            {
                WeaponReferenceItem item = _weaponReferenceData.GetItem();
                // Clears old children so repeated Setup calls do not stack. Unity's Destroy takes
                // effect at the end of the frame, so these loops still finish over the old
                // children.
                foreach(Transform child in _launcherPoint.transform)
                {
                    Destroy(child.gameObject);
                }
                foreach (Transform child in _attackEffectPoint.transform)
                {
                    Destroy(child.gameObject);
                }
                GameObject weapon = Instantiate(item.WeaponLauncherPrefab, _launcherPoint.transform);
                _weaponLauncher = weapon.GetComponent<WeaponLauncher>();

                GameObject vfx = Instantiate(item.FireVFX, _attackEffectPoint);
                _attackEffect = vfx.GetComponent<ParticleSystem>();

            }
        }

        public void Attack(Vector3 target, float damageMultiplier)
        {
            AccessibilityRuntime.BeginRealtimePlayerDamage();
            _attackEffect.Play();
            SoundManager.Instance.PlaySound(_attackSound.Key);
            _weaponLauncher.Launch(target, damageMultiplier);
            AccessibilityRuntime.EndRealtimePlayerDamage();
        }
    }
}
