/*
 * Holds a character's weapon launcher. Setup replaces whatever sits under the launcher point with
 * a fresh launcher from the reference data and binds the character. Attack forwards to that
 * launcher inside a realtime player-damage bracket. Without reference data, Setup keeps the
 * serialized launcher.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class HunterWeapon : MonoBehaviour
    {
        [SerializeField][Label("開發項目參考")] private WeaponReferenceData _weaponReferenceData = default;
        [SerializeField][Label("發射器產生點")] private Transform _launcherPoint = default;
        [SerializeField][Label("武器發射點")] private WeaponLauncher _weaponLauncher = default;

        public void Setup(Character character)
        {
            if(_weaponReferenceData != null)
            {
                var weaponData = _weaponReferenceData.GetItem();
                // Existing children are destroyed first so that repeated Setup calls do not stack
                // launchers. Destroy takes effect at the end of the frame.
                foreach(Transform oldLauncer in _launcherPoint.transform)
                {
                    Destroy(oldLauncer.gameObject);
                }
                var weaponLauncher = Instantiate(weaponData.WeaponLauncherPrefab, _launcherPoint.transform);
                _weaponLauncher = weaponLauncher.GetComponent<WeaponLauncher>();
                _weaponLauncher.SetCharacter(character);
            }
        }

        public void Attack(Vector3 target, float damageMultiplier)
        {
            // The bracket covers only the synchronous part of Launch. Coroutine launchers spawn
            // their later shots after End has run.
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.BeginRealtimePlayerDamage();
            _weaponLauncher.Launch(target, damageMultiplier);
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.EndRealtimePlayerDamage();
        }
    }
}
