/*
 * Asset storing one X edge and top and bottom Z edges, set in the inspector and exposed through
 * read-only properties.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/System/GameEdge")]
    public class GameEdge : ScriptableObject
    {
        [SerializeField]
        private float _edgeX;

        [SerializeField]
        private float _topEdgeZ;

        [SerializeField]
        private float _bottomEdgeZ;

        public float EdgeX => _edgeX;
        public float TopEdgeZ => _topEdgeZ;
        public float BottomEdgeZ => _bottomEdgeZ;
    }
}
