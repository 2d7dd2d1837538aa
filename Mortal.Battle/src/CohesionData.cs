/*
 * Stores a single cohesion value; Range limits inspector edits to 0–100, but SetValue writes any
 * integer unchecked.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/Cohesion")]
    public class CohesionData : ScriptableObject
    {
        public int Value { get { return _value; } }

        [SerializeField, Range(0, 100)] private int _value;

        public void SetValue(int value)
        {
            _value = value;
        }
    }
}
