/*
 * Defines a component whose OnDisable callback has an empty body and runs no code.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class UniverseDataSaveController : MonoBehaviour
    {
        private void OnDisable()
        {
            
        }
    }
}
