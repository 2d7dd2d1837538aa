/*
 * Currency drop. When a player character touches it, it plays its sound, adds _count to the
 * level's picked-up money and spawns its effect at the character's effect point. It then removes
 * itself into the Money pool. Count exposes the amount.
 */
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Battle
{
    /// <summary>
    /// 銀兩
    /// </summary>
    public class Money : DropItem
    {
	    [SerializeField]
	    [Label("銀兩數量")]
	    [MinValue(1)]
	    private int _count = 1;

	    [SerializeField]
	    private SoundData _sound;

        [SerializeField]
        private GameObject _effectPrefab;

        public int Count => _count;

	    /// <summary>
	    /// 回收掉落物
	    /// </summary>
	    public override void ReturnToPool()
	    {
		    GenericObjectPool<Money>.Instance.ReturnToPool(this);
	    }

	    protected override void HandleTrigger(GameObject target)
	    {
		    PlayerCharacter playerCharacter = target.GetComponent<PlayerCharacter>();

		    // Colliders without a PlayerCharacter component are ignored, and the coin stays.
		    if (playerCharacter)
		    {
			    SoundManager.Instance.PlaySound(_sound.Key);
			    GameLevelManager.Instance.AddPickMoney(_count);

			    // 產生特效
			    EffectManager.Instance.CreateVFX(_effectPrefab, playerCharacter.Character.EffectPoint.position).SetActive(true);

			    Remove();
		    }
	    }
    }
}
