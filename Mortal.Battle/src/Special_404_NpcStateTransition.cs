/*
 * Transition predicates for the special 404 NPC. Each action is allowed only when it matches the
 * NPC's chosen NextAction, and melee and shoot also need a target within their trigger distance.
 */
namespace Mortal.Battle
{
    public class Special_404_NpcStateTransition
    {
        private readonly NpcCharacter _character;
        private readonly Special_404_Npc _npc;

        public Special_404_NpcStateTransition(NpcCharacter character, Special_404_Npc npc)
        {
            this._character = character;
            this._npc = npc;
        }

        public bool CanMelee()
        {
            return _npc.NextAction == Special_404_NpcActionType.Melee && IsTargetInDistance(_npc.MeleeTriggerDistance);
        }

        public bool CanShoot()
        {
            return _npc.NextAction == Special_404_NpcActionType.Shoot && IsTargetInDistance(_npc.ShootTriggerDistance);
        }

        public bool CanBuff()
        {
            return _npc.NextAction == Special_404_NpcActionType.Buff;
        }

        private bool IsTargetInDistance(float triggerDistance)
        {
            // With no target, melee and shoot are unavailable while a chosen Buff still passes.
            // Distance ignores the up axis: with MeleeTriggerDistance 2, a target 1.5 units away
            // horizontally passes.
            if (_character.CurrentTarget == null) return false;

            return Vector3Extensions.DistanceIgnoreUpAxis(_character.CurrentTarget.position, _character.transform.position) <= triggerDistance;
        }
    }
}
