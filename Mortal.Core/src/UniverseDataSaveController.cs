/*
 * Component whose OnDisable handler has an empty body, so disabling it runs no code.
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
