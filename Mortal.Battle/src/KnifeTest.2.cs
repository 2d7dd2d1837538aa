/*
 * Makes the assigned weapon attack the target's position once, when the scene starts.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class KnifeTest : MonoBehaviour
    {
        [SerializeField]
        private Transform target;
        [SerializeField]
        private Weapon weapon;

	    void Start()
        {
            weapon.Attack(target.position);
        }

        void Update()
        {
            
        }
    }
}
