/*
 * Health-restoring drop. When a player character touches it, it plays its sound and flashes the
 * character green. It then adds _count health and spawns its effect at the character's effect
 * point. Finally it removes itself, which hands it back to the HealthPotion pool.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 回血藥水
    /// </summary>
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

	    /// <summary>
	    /// 回收掉落物
	    /// </summary>
	    public override void ReturnToPool()
	    {
		    GenericObjectPool<HealthPotion>.Instance.ReturnToPool(this);
	    }

	    protected override void HandleTrigger(GameObject target)
	    {
		    PlayerCharacter playerCharacter = target.GetComponent<PlayerCharacter>();

		    // Colliders without a PlayerCharacter component are ignored, and the potion stays.
		    if (playerCharacter)
		    {
			    SoundManager.Instance.PlaySound(_sound.Key);
			    playerCharacter.Character.Animation.SetFlashColor(Color.green);
			    playerCharacter.Character.Health.ModifyHealth(_count);

                // 產生特效
                EffectManager.Instance.CreateVFX(_effectPrefab, playerCharacter.Character.EffectPoint.position).SetActive(true);

                Remove();
		    }
	    }
    }
}
