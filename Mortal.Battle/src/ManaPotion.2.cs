/*
 * Mana-restoring drop. When a player character touches it, it plays its sound, flashes the
 * character blue and adds _count to the player's mana. It then removes itself into the ManaPotion
 * pool; anything else touching it is ignored.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 回魔力藥水
    /// </summary>
    public class ManaPotion : DropItem
    {
	    [SerializeField]
	    [Label("恢復量")]
	    [MinValue(1)]
	    private int _count = 1;

	    [SerializeField]
	    private SoundData _sound;

	    /// <summary>
	    /// 回收掉落物
	    /// </summary>
	    public override void ReturnToPool()
	    {
		    GenericObjectPool<ManaPotion>.Instance.ReturnToPool(this);
	    }

	    protected override void HandleTrigger(GameObject target)
	    {
		    PlayerCharacter playerCharacter = target.GetComponent<PlayerCharacter>();

		    if (playerCharacter)
		    {
			    SoundManager.Instance.PlaySound(_sound.Key);
			    playerCharacter.Character.Animation.SetFlashColor(Color.blue);
			    playerCharacter.Mana.Modify(_count);

			    Remove();
		    }
	    }
    }
}
