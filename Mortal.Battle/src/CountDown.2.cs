/*
 * Empty component; it only imports TextMesh Pro and declares no members.
 */
using TMPro;
using UnityEngine;

namespace Mortal.Battle
{
    public class CountDown : MonoBehaviour
    {
        
    }
}
