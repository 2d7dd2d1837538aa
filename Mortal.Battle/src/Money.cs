/*
 * Drop item for money. When a PlayerCharacter touches it, it plays a sound, adds the set amount to
 * the level's picked-up money and spawns an effect at the character's effect point, then removes
 * itself. Count exposes that amount.
 */
using UnityEngine;
using Mortal.Core;
using NaughtyAttributes;

namespace Mortal.Battle
{
    public class Money : DropItem
    {
        public int Count { get { return _count; } }

        [SerializeField]
        [Label("銀兩數量")]
        [MinValue(1)]
        private int _count = 1;

        [SerializeField]
        private SoundData _sound;

        [SerializeField]
        private GameObject _effectPrefab;

        public override void ReturnToPool()
        {
            GenericObjectPool<Money>.Instance.ReturnToPool(this);
        }

        protected override void HandleTrigger(GameObject target)
        {
            PlayerCharacter player = target.GetComponent<PlayerCharacter>();
            if (player)
            {
                SoundManager.Instance.PlaySound(_sound.Key);
                // The amount goes to the GameLevelManager here, not to the player object.
                GameLevelManager.Instance.AddPickMoney(_count);
                GameObject effectObj = EffectManager.Instance.CreateVFX(_effectPrefab, player.Character.EffectPoint.position);
                effectObj.SetActive(true);
                Remove();
            }
        }
    }
}
