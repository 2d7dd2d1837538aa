/*
 * Holds a warrior's melee weapon and its slash effect. Setup acts only when reference data is
 * assigned. It clears the children under the weapon point and the effect point, builds the
 * referenced weapon prefab and fire effect there, and wires the new MeleeWeapon to the given
 * character. Without reference data, the weapon and effect assigned in the inspector are kept.
 * Attack plays the slash effect and then passes the target to the weapon.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Battle
{
    /// <summary>
    /// Warrior武器
    /// </summary>
    public class WarriorWeapon : MonoBehaviour
    {
        #region Serialize Field

        [SerializeField, Label("武器參考資料")]
        private WeaponReferenceData _weaponReferenceData;
        
        [SerializeField, Label("武器生成點")]
        private Transform _weaponTransform;
        
        [SerializeField, Label("武器")]
        private MeleeWeapon _weapon;
        
        [SerializeField, Label("揮動特效生成")]
        private Transform _attackEffectPoint;

        [SerializeField, Label("揮動特效")]
        private ParticleSystem _slashEffect;
        
        #endregion
        
        #region Unity Method

        /// <summary>
        /// 初始化
        /// </summary>
        public void Setup(IMeleeCharacter meleeCharacter, Character character)
        {
            if (_weaponReferenceData != null)
            {
                var weaponRef = _weaponReferenceData.GetItem();
                
                // Destroy is deferred to the end of the frame, so the children can be iterated
                // safely while they are being removed.
                foreach (Transform child in _weaponTransform.transform)
                {
                    Destroy(child.gameObject);
                }
                
                foreach (Transform child in _attackEffectPoint.transform)
                {
                    Destroy(child.gameObject);
                }

                // Passing false keeps the prefab's local position and rotation relative to the
                // weapon point.
                var weaponObj = Instantiate(weaponRef.WeaponLauncherPrefab, _weaponTransform.transform, false);
                _weapon = weaponObj.GetComponent<MeleeWeapon>();
                // The new weapon gets both character references before any Attack call can reach
                // it.
                _weapon.MeleeCharacter = meleeCharacter;
                _weapon.Character = character;
                // The effect's ParticleSystem replaces any slash effect set in the inspector.
                var effectObj = Instantiate(weaponRef.FireVFX, _attackEffectPoint, false);
                _slashEffect = effectObj.GetComponent<ParticleSystem>();
            }
        }

        /// <summary>
        /// 攻擊
        /// </summary>
        /// <param name="target">目標位置</param>
        public void Attack(Vector3 target)
        {
            // Both references must be set, either in the inspector or by Setup, before Attack is
            // called.
            _slashEffect.Play();
            _weapon.Attack(target);
        }
        #endregion
    }
}
