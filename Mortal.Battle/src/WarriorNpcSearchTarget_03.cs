using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpcSearchTarget_03 : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        public Entity Search(float checkDistance = float.PositiveInfinity)
        {
            //取得目標清單，無目標直接回傳 null
            if (!_entity.TryFindAttackTargets(out var targets))
            {
                return null;
            }

            // Starting at checkDistance caps the search radius. Only strictly closer targets win,
            // so on a tie the earlier target stays chosen, and with the default infinity any
            // target qualifies.
            float distance = checkDistance;
            var syncPosition = transform.position;
            Entity foundTarget = null;

            foreach (var target in targets)
            {
                //用三度空間距離
                var dist = Vector3.Distance(target.transform.position, syncPosition);

                if (dist < distance)
                {
                    distance = dist;
                    foundTarget = target;
                }
            }

            // Only the chosen target is tagged; a null result leaves every target untouched.
            if (foundTarget != null)
            {
                foundTarget.TargetedEntity = _entity;
            }

            return foundTarget;
        }
    }
}
