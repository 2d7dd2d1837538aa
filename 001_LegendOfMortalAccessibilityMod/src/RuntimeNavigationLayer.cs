/*
 * Declares an internal four-value navigation layer enum whose default, zero value is None.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace LegendOfMortalAccessibilityMod
{
    internal enum RuntimeNavigationLayer
    {
        None,
        Modal,
        SystemMenu,
        Background
    }
}
