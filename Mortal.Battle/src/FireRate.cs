/*
 * Gives a firing interval; every read adds a fresh random offset between the slider's x and y,
 * e.g. 1 second with offset (-0.2, 0.3) yields anywhere from 0.8 to 1.3.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/FireRate")]
    public class FireRate : ScriptableObject
    {
        public float Seconds
        {
            get
            {
                float offset = Random.Range(_offset.x, _offset.y);
                return _seconds + offset;
            }
        }

        [SerializeField]
        private float _seconds = 1f;

        [SerializeField, MinMaxSlider(-2, 2)]
        private Vector2 _offset = Vector2.zero;

        public void SetSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }
}
