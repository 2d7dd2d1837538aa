/*
 * Equips a melee character with a weapon and a slash effect from WeaponReferenceData, and forwards
 * attacks to them. Setup clears the children under both points, instantiates the item's prefabs
 * there and links the new MeleeWeapon to its owner. Without reference data, the inspector-assigned
 * weapon and effect stay. Attack plays the particles and passes the target on.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorWeapon : MonoBehaviour
    {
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

        public void Setup(IMeleeCharacter meleeCharacter,  Character character)
        {
            if(_weaponReferenceData != null)
            {
                var itemData = _weaponReferenceData.GetItem();

                foreach (var item in _weaponTransform.transform)
                {
                    // Destroy takes effect at the end of the frame, so the loop still sees every
                    // child, and the old objects briefly coexist with the new ones.
                    Destroy(((Transform)item).gameObject);
                }

                foreach (var item in _attackEffectPoint.transform)
                {
                    Destroy(((Transform)item).gameObject);
                }

                var obj = Instantiate(itemData.WeaponLauncherPrefab, _weaponTransform.transform, false);
                _weapon = obj.GetComponent<MeleeWeapon>();
                _weapon.MeleeCharacter = meleeCharacter;
                _weapon.Character = character;

                var effectObj = Instantiate(itemData.FireVFX, _attackEffectPoint, false);
                _slashEffect = effectObj.GetComponent<ParticleSystem>();
            }
        }

        public void Attack(Vector3 target)
        {
            _slashEffect.Play();
            _weapon.Attack(target);
        }
    }
}
