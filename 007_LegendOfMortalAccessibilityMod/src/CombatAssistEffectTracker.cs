namespace LegendOfMortalAccessibilityMod
{
    /// <summary>
    /// Holds the window opened by an assist action or support cast (the source itself is spoken by
    /// the caller). Health and stamina changes shown inside it are spoken as that assist's effect;
    /// outside it they stay silent.
    /// </summary>
    internal sealed class CombatAssistEffectTracker
    {
        private long _startTicks;
        private bool _active;

        public void Begin(string sourceName, long nowTicks, long windowTicks)
        {
            _startTicks = nowTicks;
            _active = windowTicks > 0;
        }

        /// <summary>
        /// Empty outside the window, which runs from Begin for windowTicks; a clock that went
        /// backwards closes it.
        /// </summary>
        public string BuildEffectIfActive(string targetName, string kind, int value, long nowTicks, long windowTicks)
        {
            long elapsed = nowTicks - _startTicks;
            if (!_active || elapsed < 0 || elapsed > windowTicks)
            {
                _active = false;
                return string.Empty;
            }

            return CombatAnnouncementText.ValueChange(targetName, kind, value);
        }

        public void Reset()
        {
            _startTicks = 0;
            _active = false;
        }
    }
}
