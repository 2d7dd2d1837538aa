/*
 * Drop item that heals the player on contact. When a PlayerCharacter touches it, it plays a sound,
 * flashes the character green and adds the set amount of health. It then spawns an effect at the
 * character's effect point and removes itself.
 */
using UnityEngine;
using Mortal.Core;
using NaughtyAttributes;

namespace Mortal.Battle
{
    public class HealthPotion : DropItem
    {
        [SerializeField]
        [Label("恢復量")]
        [MinValue(1)]
        private int _count = 1;

        [SerializeField]
        private SoundData _sound;
        [SerializeField]
        private GameObject _effectPrefab;

        public override void ReturnToPool()
        {
            GenericObjectPool<HealthPotion>.Instance.ReturnToPool(this);
        }

        protected override void HandleTrigger(GameObject target)
        {
            PlayerCharacter player = target.GetComponent<PlayerCharacter>();
            // Colliders that are not players are ignored, so the potion stays until a player
            // touches it or its lifetime runs out.
            if (player)
            {
                SoundManager.Instance.PlaySound(_sound.Key);
                player.Character.Animation.SetFlashColor(Color.green);
                player.Character.Health.ModifyHealth(_count);
                GameObject effectObj = EffectManager.Instance.CreateVFX(_effectPrefab, player.Character.EffectPoint.position);
                effectObj.SetActive(true);
                Remove();
            }
        }
    }
}
