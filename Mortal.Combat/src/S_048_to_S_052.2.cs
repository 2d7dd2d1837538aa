/*
 * Five scriptable state effects, each overriding only the hooks it needs. S_048 adds to a
 * character's dice while their karma is low. S_049 and S_050 share identical logic: when the
 * target's disposition is low, they may apply another effect before each action. S_051 gives the
 * source back stamina after the target takes a hit, and S_052 clears one damage modifier before
 * each action. Every stat change is keyed by an effect key, so the later removal only affects what
 * that key added. Visible steps sit between param.UI.Cast and param.UI.CastFinish.
 */
using Mortal.Core;
using System.Collections;
using UnityEngine;
namespace Mortal.Combat
{
	[CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/做人沒有下限", fileName = "S_048")]
	public class S_048 : CombatStateEffectUnitScriptable
	{
		[SerializeField, NaughtyAttributes.Label("爆擊加成")]
		private float _rate = 1f;
		/// <summary>
		/// Karma must be strictly below this value for the effect to start.
		/// </summary>
		[SerializeField, NaughtyAttributes.Label("道德門檻")]
		private int _thresold = 40;
		public override bool InitCheck(CombatStateEffectParameter param)
		{
			return param.Source.Stat.Data.Karma < _thresold;
		}
		public override IEnumerator Init(CombatStateEffectParameter param)
		{
			CombatActionController controller = param.Source;
			string key = param.Effect.Key;
			int karma = controller.Stat.Data.Karma;
			// Lower karma gives a larger bonus. For example, karma 30 with _rate 1 gives (100 -
			// 30) * 1 = 70. The value is computed once here and not updated if karma changes
			// later.
			int diff = Mathf.RoundToInt((100 - karma) * _rate);
			// The same amount goes into both dice additions under the effect key, which is how
			// Remove finds and takes both out.
			controller.Stat.AttackDiceAddition.AddModify(key, diff);
			controller.Stat.WeaponDiceAddition.AddModify(key, diff);
			yield return null;
		}
		public override IEnumerator Remove(CombatStateEffectParameter param)
		{
			CombatActionController controller = param.Source;
			string key = param.Effect.Key;
			// Only removes what was registered under this effect's key, so modifiers from other
			// effects stay in place.
			controller.Stat.AttackDiceAddition.RemoveModify(key);
			controller.Stat.WeaponDiceAddition.RemoveModify(key);
			yield return null;
		}
	}

	[CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/地獄使者", fileName = "S_049")]
	public class S_049 : CombatStateEffectUnitScriptable
	{
		[SerializeField]
		private int _threshold = 20;
		[SerializeField]
		private CombatApplyStateItem _applyState;

		public override bool InitCheck(CombatStateEffectParameter param)
		{
			// Checks the target's disposition, not the source's. It must be strictly below
			// _threshold.
			return param.Target.Stat.Disposition < _threshold;
		}
		public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
		{
			var actionController = GetController(_applyState.CastType, param);
			// Random.value lies in [0, 1], so CastRate acts as the chance of applying. A rate of 1
			// always passes.
			if (Random.value <= _applyState.CastRate)
			{
				yield return param.UI.Cast();
				// Adds the configured effect to whichever controller GetController picks for the
				// cast type.
				yield return actionController.AddStateEffect(_applyState.Effect.Key, 0);
				yield return param.UI.CastFinish();
			}
		}
	}

	[CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/拷打", fileName = "S_050")]
	public class S_050 : CombatStateEffectUnitScriptable
	{
		[SerializeField]
		private CombatApplyStateItem _applyState;

		[SerializeField]
		private int _threshold = 20;

		public override bool InitCheck(CombatStateEffectParameter param)
		{
			// The logic matches S_049: the same disposition gate and the same chance to apply the
			// configured state before each action.
			return param.Target.Stat.Disposition < _threshold;
		}
		public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
		{
			var actionController = GetController(_applyState.CastType, param);
			if (Random.value <= _applyState.CastRate)
			{
				yield return param.UI.Cast();
				yield return actionController.AddStateEffect(_applyState.Effect.Key, 0);
				yield return param.UI.CastFinish();
			}
		}
	}

	[CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/受傷回氣", fileName = "S_051")]
	public class S_051 : CombatStateEffectUnitScriptable
	{
		[SerializeField]
		private float _rate = 0.1f;
		[SerializeField]
		private int _max = 10;

		public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
		{
			var controller = param.Source;
			var target = param.Target;
			// Damage is read from the target, but the stamina goes to the source.
			var actionResult = target.CurrentActionResult;

			// Both conditions are needed: a missed attack, or a non-attack result, restores
			// nothing.
			if (actionResult.IsAnyAttackAction() && actionResult.IsHit)
			{
				// The absolute value is taken, so a damage total stored as a negative number still
				// gives a positive restore.
				int damage = Mathf.Abs(target.CurrentTotalDamage);
				int restore = Mathf.RoundToInt(damage * _rate);
				// With _rate 0.1 and _max 10, a hit of 57 gives round(5.7) = 6, while a hit of 200
				// gives 20, which is clamped to 10.
				restore = Mathf.Clamp(restore, 0, _max);
				// Small hits can round to zero. In that case no cast UI is shown and stamina is
				// left unchanged.
				if (restore > 0)
				{
					yield return param.UI.Cast();
					yield return param.CombatManager.DisplayStamina(restore, param.Source);
					yield return controller.ModifyStamina(restore);
					yield return param.UI.CastFinish();
				}
			}
		}
	}

	[CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/移除狀態傷害加成", fileName = "S_052")]
	public class S_052 : CombatStateEffectUnitScriptable
	{
		/// <summary>
		/// Chooses which side's controller loses the modifier.
		/// </summary>
		[SerializeField]
		private CombatCharacterType _characterType = CombatCharacterType.我方;
		[SerializeField]
		private CombatStateEffectScriptable _removeEffect;

		public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
		{
			string key = _removeEffect.Key;
			var controller = GetController(_characterType, param);
			// Runs before every action and has no Remove override. The modifier keyed by
			// _removeEffect's key is taken off each time and never restored by this effect.
			controller.Stat.AttackDamageAddition.RemoveModify(key);
			yield return null;
		}
	}
}
