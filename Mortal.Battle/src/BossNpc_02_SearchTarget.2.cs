using UnityEngine;
namespace Mortal.Battle
{
    public class BossNpc_02_SearchTarget : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        public Entity Search()
        {
            if (!_entity.TryFindAttackTargets(out var entities))
                return null;

            // Starting at infinity lets the first candidate always win its comparison.
            var distance = float.PositiveInfinity;
            var point = transform.position;
            Entity result = null;

            foreach (var entity in entities)
            {
                var dis = Vector3.Distance(entity.transform.position, point);
                if (dis < distance)
                {
                    distance = dis;
                    result = entity;
                }
            }

            // Only the final closest entity is tagged.
            if (result != null)
                result.TargetedEntity = _entity;

            return result;
        }
    }
}
