/*
 * Asset holding three play-area bounds, one x value plus top and bottom z values, exposed
 * read-only; there are no setters, so they are set only through serialization.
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
