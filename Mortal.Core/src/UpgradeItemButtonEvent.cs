/*
 * Scriptable event asset carrying an UpgradeItemButton, created from the Mortal/Event asset menu.
 */
namespace Mortal.Core
{
    using OBB.Framework.ScriptableEvent;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/Event/UpgradeItemEvent")]
    public class UpgradeItemButtonEvent : GenericGameEvent<UpgradeItemButton>
    {
    }
}
