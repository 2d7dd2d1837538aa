/*
 * Fire interval asset whose Seconds getter adds a newly drawn random offset to the base seconds on
 * each read.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/FireRate")]
    public class FireRate : ScriptableObject
    {
        [SerializeField]
        private float _seconds = 1f;

        [SerializeField, MinMaxSlider(-2,2)]
        private Vector2 _offset = Vector2.zero;

        public float Seconds
        {
            get
            {
                // Float Random.Range includes both ends, so _seconds 1 with offset (-0.5, 0.5)
                // yields 0.5 to 1.5; the sum is not clamped, so an offset of -2 on 1 second gives
                // -1.
                var random = UnityEngine.Random.Range(_offset.x, _offset.y);
                return _seconds + random;
            }
        }

        public void SetSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }
}
