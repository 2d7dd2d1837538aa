/*
 * Holds a marble's scored flag, which scoring slots read and set, and switches its rigidbody
 * between dynamic and kinematic.
 */
using UnityEngine;
namespace Mortal.Pinball {
    public class Marble : MonoBehaviour {
        [SerializeField, NaughtyAttributes.Label("已計分")] private bool _isScoring = false;
        [SerializeField] private Rigidbody2D _rigidbody;
        [SerializeField] private Collider2D _collider;
        public bool IsScoring => _isScoring;
        public Rigidbody2D Rigidbody => _rigidbody;
        public void SetIsScoring(bool value) {
            _isScoring = value;
        }

        public void EnablePhysicsBehaviour() {
            _rigidbody.bodyType = RigidbodyType2D.Dynamic;
        }

        public void DisablePhysicsBehaviour() {
            _rigidbody.bodyType = RigidbodyType2D.Kinematic;
            // Zeroing velocity stops the marble in place, since a kinematic body would keep moving
            // at its last velocity.
            _rigidbody.velocity = Vector2.zero;
        }
    }
}
