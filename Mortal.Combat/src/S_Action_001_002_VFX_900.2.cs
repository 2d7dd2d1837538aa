/*
 * Scriptable state effects for self-recovery and self visual effects. S_Action_001 fires after an
 * attack once health falls to a percentage threshold. It then restores health, clears paralysis
 * and poison, may remove a support effect, and plays dialog picked by how many rounds remain.
 * S_Action_002 raises the character's minimum health, then heals and restores stamina when health
 * is held at that floor. S_VFX_900 plays a sound, spawns a prefab and shakes the character, either
 * once at start or before every action.
 */
using Mortal.Core;
using System.Collections;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Mortal.Combat
{
	[CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/自身補血重新進場", fileName = "S_Action_001")]
	public class S_Action_001 : CombatStateEffectUnitScriptable
	{
		[SerializeField, NaughtyAttributes.Label("血量低於百分比")]
		[NaughtyAttributes.MinValue(0), NaughtyAttributes.MaxValue(100)]
		private int _triggerHealthPct;
		[SerializeField, NaughtyAttributes.Label("回復量")]
		[NaughtyAttributes.MinValue(0), NaughtyAttributes.MaxValue(1)]
		private float _restoreRate;

		[SerializeField, NaughtyAttributes.Label("移除支援")]
		private bool _removeSupport;
		[SerializeField, NaughtyAttributes.Label("開始前對話")]
		private string[] _beforeDialogs;
		[SerializeField, NaughtyAttributes.Label("結束後對話")]
		private string[] _afterDialogs;
		[SerializeField, NaughtyAttributes.Label("移除後狀態效果")]
		private CombatApplyStateItem[] _removeStateItem;

		public override bool CheckTriggerAfterAttacked(CombatStateEffectParameter param)
		{
			// A value of 0 means it only triggers at 0% health or below, and 100 means it triggers
			// after any attack.
			return param.Source.Stat.CurrentHealthPct <= _triggerHealthPct;
		}

		public override IEnumerator TriggerAfterAttacked(CombatStateEffectParameter param)
		{
			// For example, a max health of 500 and _restoreRate 0.3 restore round(150.0) = 150.
			int restore = Mathf.RoundToInt((float)param.Source.Stat.MaxHealthValue * _restoreRate);
			int rounds = param.Effect.RemainRounds;
			CombatActionController controller = param.Source;
			yield return param.UI.Cast();
			string beforeKey = GetDialog(_beforeDialogs, rounds);
			string before = param.CombatManager.GetLocalizeString(beforeKey);
			if (!string.IsNullOrEmpty(before))
			{
				yield return controller.Say(before);
			}
			yield return controller.Character.Again();
			// Health, paralysis and poison recovery are started together on the CombatManager and
			// only awaited afterwards, so they play in parallel rather than one after another.
			Coroutine restoreHealth = param.CombatManager.StartCoroutine(controller.ModifyHealth(restore));
			// Lowering by the full maximum is meant to bring the paralysis value down to its
			// floor, whatever it currently is.
			Coroutine restoreParalyzed = param.CombatManager.StartCoroutine(controller.ModifyParalyzedValue(-controller.Stat.MaxParalyzedValue));
			Coroutine restorePoison = param.CombatManager.StartCoroutine(controller.ModifyPoisonValue(-controller.Stat.MaxPoisonValue));
			yield return restoreHealth;
			yield return restoreParalyzed;
			yield return restorePoison;
			// Only the first support effect found is removed, and only when the option is on.
			if (_removeSupport)
			{
				CombatStateEffect firstSupport = controller.GetFirstSupportEffect();
				if (firstSupport != null)
				{
					yield return controller.InstantlyRemoveEffectByKey(firstSupport.Key);
				}
			}
			string afterKey = GetDialog(_afterDialogs, rounds);
			string after = param.CombatManager.GetLocalizeString(afterKey);
			if (!string.IsNullOrEmpty(after))
			{
				yield return controller.Say(after);
			}
			yield return param.UI.CastFinish();
		}
		public override IEnumerator Remove(CombatStateEffectParameter param)
		{
			// Runs when this effect ends. Each configured state is added only if the chosen
			// controller does not already have it and its chance roll passes.
			foreach (var removeState in _removeStateItem)
			{
				var removeController = GetController(removeState.CastType, param);
				if (!removeController.ExistEffect(removeState.Effect.Key) && Random.value <= removeState.CastRate)
				{
					yield return removeController.AddStateEffect(removeState.Effect.Key, 0);
				}
			}
		}

		private string GetDialog(string[] dialogs, int rounds)
		{
			if (dialogs == null || dialogs.Length == 0) return "";

			// Later dialogs are used as rounds run down. With 3 dialogs, 3 rounds left gives index
			// 0 and 1 round left gives index 2. More rounds than dialogs gives a negative index,
			// so the first dialog is used.
			int index = dialogs.Length - rounds;
			string dialog = "";
			if (index < 0)
			{
				dialog = dialogs[0];
			}
			else
			{
				dialog = dialogs[index];
			}
			Debug.Log("key: " + dialog);
			// The key is returned with a CombatTalking/ prefix for the localization lookup. An
			// empty or null array returns "" with no prefix.
			return "CombatTalking/" + dialog;
		}
	}

	[CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/自身恢復", fileName = "S_Action_002")]
	public class S_Action_002 : CombatStateEffectUnitScriptable
	{
		[SerializeField, NaughtyAttributes.Label("最小血量")]
		[NaughtyAttributes.MinValue(0), NaughtyAttributes.MaxValue(100)]
		private int _minHealth = 10;
		[SerializeField, NaughtyAttributes.Label("回復血量%")]
		[NaughtyAttributes.MinValue(0), NaughtyAttributes.MaxValue(1)]
		private float _restoreRate;
		[SerializeField, NaughtyAttributes.Label("回復氣力")]
		[NaughtyAttributes.MinValue(0), NaughtyAttributes.MaxValue(150)]
		private int _restoreStamina = 10;
		public override IEnumerator Init(CombatStateEffectParameter param)
		{
			string key = param.Effect.Key;
			// Registers a minimum-health modifier under the effect key. Remove takes it out by the
			// same key.
			param.Source.Stat.MinHealth.AddModify(key, _minHealth);
			yield return null;
		}
		public override bool CheckTriggerAfterAttacked(CombatStateEffectParameter param)
		{
			// The trigger depends on the floor set in Init, which is why the effect checks for
			// health sitting at the minimum.
			return param.Source.Stat.IsMinHealth();
		}
		public override IEnumerator TriggerAfterAttacked(CombatStateEffectParameter param)
		{
			int restoreHealth = Mathf.RoundToInt((float)param.Source.Stat.MaxHealthValue * _restoreRate);
			CombatActionController controller = param.Source;
			// If both amounts are zero, the cast UI is skipped entirely.
			if (restoreHealth > 0 || _restoreStamina > 0)
			{
				yield return param.UI.Cast();
				if (restoreHealth > 0)
				{
					// Each coroutine is awaited straight after it starts, so health finishes
					// restoring before stamina begins.
					Coroutine restore = param.CombatManager.StartCoroutine(controller.ModifyHealth(restoreHealth));
					yield return restore;
				}
				if (_restoreStamina > 0)
				{
					Coroutine restore = param.CombatManager.StartCoroutine(controller.ModifyStamina(_restoreStamina));
					yield return restore;
				}
				yield return param.UI.CastFinish();
			}
		}
		public override IEnumerator Remove(CombatStateEffectParameter param)
		{
			string key = param.Effect.Key;
			param.Source.Stat.MinHealth.RemoveModify(key);
			yield return null;
		}
	}

	[CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/自身特效", fileName = "S_VFX_900")]
	public class S_VFX_900 : CombatStateEffectUnitScriptable
	{
		[SerializeField, NaughtyAttributes.Label("特效")]
		private CombatVFXItem _vfxItem;
		[SerializeField, NaughtyAttributes.Label("搖晃時間")]
		private float _shakeDuration;
		/// <summary>
		/// Chooses when the effect plays: true plays it once in Init, false plays it before every
		/// action. It never plays in both.
		/// </summary>
		[SerializeField, NaughtyAttributes.Label("初始特效")]
		private bool _init;
		public override IEnumerator Init(CombatStateEffectParameter param)
		{
			if (_init)
			{
				yield return ApplyVFX(param);
			}
		}

		public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
		{
			if (_init == false)
			{
				yield return ApplyVFX(param);
			}
		}

		private IEnumerator ApplyVFX(CombatStateEffectParameter param)
		{
			CombatActionController controller = param.Source;
			var manager = param.CombatManager;
			// Sound and prefab are each optional. A missing one is simply skipped.
			if (_vfxItem.Sound != null)
			{
				SoundManager.Instance.PlaySound(_vfxItem.Sound.Key);
			}
			if (_vfxItem.Prefab != null)
			{
				controller.Character.CreateVFX(_vfxItem.Prefab,
					controller.Character.GetVFXPosition(_vfxItem.Position), false);
				// Waits for the prefab's duration only when it is positive, so the shake begins
				// after the effect has played.
				if (_vfxItem.Duration > 0)
				{
					yield return new WaitForSeconds(_vfxItem.Duration);
				}
			}
			// A zero or negative shake duration skips the shake.
			if (_shakeDuration > 0)
			{
				yield return controller.Character.Shake(_shakeDuration);
			}
		}
	}
}
