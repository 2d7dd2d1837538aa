/*
 * Component that also runs in edit mode but declares no fields or callbacks.
 */
using UnityEngine;

namespace Mortal.Battle {
      [ExecuteInEditMode]
      public class AlwaysOnGround : MonoBehaviour {

      }
}
