using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Fires a single attack at the target's position on the first frame. Update does nothing.
    /// </summary>
    public class KnifeTest : MonoBehaviour
    {
        [SerializeField]
        private Transform target;

        [SerializeField]
        private Weapon weapon;

        // Start is called before the first frame update
        void Start()
        {
            weapon.Attack(target.position);
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
