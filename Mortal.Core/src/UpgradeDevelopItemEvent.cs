/*
 * Scriptable event asset carrying an UpgradeDevelopItem, created from the Mortal/Event asset menu.
 */
namespace Mortal.Core
{
    using OBB.Framework.ScriptableEvent;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Mortal/Event/UpgradeDevelopItemEvent")]
    public class UpgradeDevelopItemEvent : GenericGameEvent<UpgradeDevelopItem>
    {
    }
}
