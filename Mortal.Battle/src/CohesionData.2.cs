/*
 * Asset holding one cohesion integer.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/Cohesion")]
    public class CohesionData : ScriptableObject
    {
        /// <summary>
        /// Range only limits inspector edits to 0–100; SetValue stores any integer as given, such
        /// as 150.
        /// </summary>
        [SerializeField, Range(0, 100)]
        private int _value;

        public int Value => _value;

        public void SetValue(int value)
        {
            _value = value;
        }
    }
}
