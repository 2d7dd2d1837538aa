/*
 * Decision state: each entry unlocks transitions, plays idle, hides the fishing indicator and
 * rerolls the value that CheckAction1 and CheckAction2 read.
 */
using UnityEngine;
namespace Mortal.Battle
{
	public class BossNpc_02_ActionState : State
	{
		private readonly NpcCharacter _character;
		private BossNpc_02 _npc;
		public BossNpc_02_ActionState(NpcCharacter character, BossNpc_02 npc)
		{
			_character = character;
			_npc = npc;
		}

		public override void OnEnter()
		{
			CanTransition = true;
			_character.Character.Animation.TriggerIdle();
			_npc.StopVFX();
			_npc.SetActionRandomValue();
		}
	}
}
