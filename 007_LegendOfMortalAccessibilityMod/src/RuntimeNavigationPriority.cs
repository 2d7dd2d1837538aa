/*
 * Chooses which navigation layer gets input, with priority modal, then system menu, then
 * background, then none. It also decides whether system-menu priority should be probed at all.
 */
namespace LegendOfMortalAccessibilityMod
{
    internal static class RuntimeNavigationPriority
    {
        public static RuntimeNavigationLayer ChooseFirstActive(
            bool modalActive,
            bool systemMenuActive,
            bool backgroundActive)
        {
            if (modalActive)
            {
                return RuntimeNavigationLayer.Modal;
            }
            if (systemMenuActive)
            {
                return RuntimeNavigationLayer.SystemMenu;
            }
            return backgroundActive ? RuntimeNavigationLayer.Background : RuntimeNavigationLayer.None;
        }

        /// <summary>
        /// This overload counts an active inner system menu the same as the system menu itself,
        /// then applies the same priority order.
        /// </summary>
        public static RuntimeNavigationLayer ChooseFirstActive(
            bool modalActive,
            bool systemMenuActive,
            bool systemMenuInnerActive,
            bool backgroundActive)
        {
            return ChooseFirstActive(modalActive, systemMenuActive || systemMenuInnerActive, backgroundActive);
        }

        public static bool ShouldProbeSystemMenuPriority(
            bool systemMenuPriorityActive,
            bool gameMenuNavigatorActive,
            bool confirmDialogActive,
            bool rootMenuSignalActive,
            bool escapeProbeWindowActive)
        {
            // Any one signal is enough to start probing.
            return systemMenuPriorityActive ||
                gameMenuNavigatorActive ||
                confirmDialogActive ||
                rootMenuSignalActive ||
                escapeProbeWindowActive;
        }
    }
}
