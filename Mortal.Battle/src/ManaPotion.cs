/*
 * Drop item that restores mana on contact. Only a PlayerCharacter triggers it; it then plays a
 * sound, flashes the character blue and adds the set amount of mana before it removes itself.
 */
using UnityEngine;
using Mortal.Core;
using NaughtyAttributes;

namespace Mortal.Battle
{
    public class ManaPotion : DropItem
    {
        [SerializeField]
        [Label("恢復量")]
        [MinValue(1)]
        private int _count = 1;

        [SerializeField]
        private SoundData _sound;

        public override void ReturnToPool()
        {
            GenericObjectPool<ManaPotion>.Instance.ReturnToPool(this);
        }

        protected override void HandleTrigger(GameObject target)
        {
            PlayerCharacter player = target.GetComponent<PlayerCharacter>();
            if (player)
            {
                SoundManager.Instance.PlaySound(_sound.Key);
                player.Character.Animation.SetFlashColor(Color.blue);
                player.Mana.Modify(_count);
                // Remove stops the lifetime coroutine, so the timer cannot remove the potion a
                // second time after pickup.
                Remove();
            }
        }
    }
}
