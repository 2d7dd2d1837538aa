// Stands in for Fungus's NarrativeLogMenu, the story recall overlay: its menu group (a CanvasGroup) is shown, at full
// alpha, while the log is open, and holds the recalled lines. The mod finds the menu by type name and reads the group
// by reflection; no other member is used.
using UnityEngine;

namespace Fungus
{
    public class NarrativeLogMenu : MonoBehaviour
    {
        [SerializeField] protected CanvasGroup narrativeLogMenuGroup;
    }
}
