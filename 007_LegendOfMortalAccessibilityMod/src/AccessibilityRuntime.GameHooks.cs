/*
 * Forwards game events to the accessibility hub. Pinball charge, release, launch, score and exit
 * go to PinballNavigator. Reflection brackets, hits and dodges feed RealtimeDamageTracker and
 * spoken descriptions. Drops, the character intro and a language change reach their navigators,
 * and turn-based popups become queued combat announcements. Most hooks wrap the forwarded call in
 * try/catch, so an exception becomes one WriteDiagnostic line instead of reaching the game code
 * that called the hook. BeginRealtimeReflection has to come before the damage it covers and
 * EndRealtimeReflection after it, because the tracker reads the open reflection when it decides.
 */
namespace LegendOfMortalAccessibilityMod
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Game hooks whose work is done by the navigators and trackers of the hub: pinball, the
    /// real-time reflection and drop hooks, the character intro, a language change and the
    /// turn-based combat popups. Each one is gated on verification like the hooks beside it.
    /// </summary>
    public static partial class AccessibilityRuntime
    {
        public static void CancelPinballCharge(object instance)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                PinballNavigator.CancelCharge(instance);
            }
            catch (Exception exception)
            {
                // Only the message is logged and the exception is swallowed, so the caller carries
                // on normally.
                WriteDiagnostic("CancelPinballCharge failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Fails open like ShouldBlockStoryInput: false when unverified or on an exception.
        /// </summary>
        public static bool ShouldBlockPinballRelease(object instance)
        {
            if (!IsRuntimeVerified()) {
                return false;
            }

            try
            {
                return PinballNavigator.ShouldBlockRelease(instance);
            }
            catch (Exception exception)
            {
                WriteDiagnostic("ShouldBlockPinballRelease failed: " + exception.Message);
                // Returning false lets the release go through, so a failure inside the navigator
                // never holds the release back.
                return false;
            }
        }

        public static void NotifyPinballLaunched(object instance)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                PinballNavigator.NotifyLaunched(instance);
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyPinballLaunched failed: " + exception.Message);
            }
        }

        public static void NotifyPinballScore(int score, int type)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                PinballNavigator.NotifyScore(score, type);
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyPinballScore failed: " + exception.Message);
            }
        }

        public static void NotifyPinballExit(object instance)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                PinballNavigator.NotifyExit(instance);
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyPinballExit failed: " + exception.Message);
            }
        }

        /// <summary>
        /// A reflection counts as the player's when the reflecting character is the player.
        /// </summary>
        public static void BeginRealtimeReflection(object character)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            // The tracker is told only whether the reflecting character is the player; the
            // character object is not passed on.
            RealtimeDamageTracker.BeginReflection(IsRealtimePlayerCharacter(character));
        }

        public static void EndRealtimeReflection(object character)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            RealtimeDamageTracker.EndReflection();
        }

        /// <summary>
        /// Form called with the attacker. The tracker decides from target, attacker and the
        /// innermost reflection (damage to the player is never spoken); the U toggle still applies.
        /// </summary>
        public static void NotifyRealtimePlayerDamage(object target, int damage, object attacker)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                // An empty result from DamageValue ends the hook before the U toggle or the
                // tracker is consulted, so ShouldAnnounceDamage is only asked about hits that have
                // text.
                string text = RealtimeBattleText.DamageValue(damage);
                // Besides the two player checks, the tracker gets a separate flag saying whether
                // any attacker was passed, so a null attacker can be told apart from an attacker
                // that is not the player.
                if (text.Length == 0 || !_realtimeDamageAnnouncementEnabled ||
                    !RealtimeDamageTracker.ShouldAnnounceDamage(
                        IsRealtimePlayerCharacter(target),
                        attacker != null,
                        IsRealtimePlayerCharacter(attacker)))
                {
                    return;
                }

                // The key carries DateTime.UtcNow.Ticks and the damage, so two equal hits of 12 a
                // moment apart still get different keys, realtime-player-damage:<ticks1>:12 and
                // realtime-player-damage:<ticks2>:12.
                WriteDescription(new SelectionDescription(
                    "realtime-player-damage:" + DateTime.UtcNow.Ticks + ":" + damage,
                    text));
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyRealtimePlayerDamage with attacker failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Spoken with the damage numbers it stands in for, so only while the U toggle is on.
        /// </summary>
        public static void NotifyRealtimeDodge(object character)
        {
            if (!IsRuntimeVerified() || !_realtimeDamageAnnouncementEnabled) {
                return;
            }

            // The player's own dodge gets the success text and any other character's dodge gets
            // the other text; both strings are fixed, not looked up through LocalizedOr like the
            // turn-based popups.
            WriteDescription(new SelectionDescription(
                "realtime-dodge:" + DateTime.UtcNow.Ticks,
                IsRealtimePlayerCharacter(character) ? "闪避成功" : "被闪避"));
        }

        public static void NotifyRealtimeDropAvailable(object dropItem)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            // An argument that is not a Component is passed on as null.
            RealtimeBattleNavigator.RegisterDropItem(dropItem as Component);
        }

        public static void NotifyCharacterIntroShown(object panel)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                CharacterIntroNavigator.NotifyShown(panel);
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyCharacterIntroShown failed: " + exception.Message);
            }
        }

        /// <summary>
        /// Text already read in the old language is read again on the next tick.
        /// </summary>
        public static void NotifyLocalizationChanged()
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                // These calls only drop cached text; nothing is spoken from this method.
                StoryHudReader.InvalidateActiveComponentCache();
                CharacterIntroNavigator.InvalidateText();
                ReadOnlyNavigator.InvalidateText();
                LibraryLegendDetailNavigator.InvalidateText();
            }
            catch (Exception exception)
            {
                WriteDiagnostic("NotifyLocalizationChanged failed: " + exception.Message);
            }
        }

        public static void NotifyCombatDisplayPoison(int value, object target)
        {
            // The poison text is a fixed prefix plus the health change that
            // CombatAnnouncementText.ValueChange builds for value with an empty subject; unlike
            // miss, parry and dodge it is not localized through LocalizedOr.
            QueueCombatTargetText("combat-display-poison", target,
                "毒发，" + CombatAnnouncementText.ValueChange(string.Empty, "health", value));
        }

        public static void NotifyCombatDisplayMiss(object target)
        {
            // Each display popup uses the game's localized string for its key and falls back to
            // the fixed Chinese text when that key does not resolve.
            QueueCombatTargetText("combat-display-miss", target, LocalizedOr("CombatInfo/miss", "未命中"));
        }

        public static void NotifyCombatDisplayParry(object target)
        {
            QueueCombatTargetText("combat-display-parry", target, LocalizedOr("CombatInfo/parrySuccess", "格挡成功"));
        }

        public static void NotifyCombatDisplayDodge(object target)
        {
            QueueCombatTargetText("combat-display-dodge", target, LocalizedOr("CombatInfo/dodgeSuccess", "闪避成功"));
        }

        public static void NotifyCombatTargetMessage(string message, object target)
        {
            // The message is queued exactly as the game passed it, with only the target's name put
            // in front.
            QueueCombatTargetText("combat-target-message", target, message);
        }

        /// <summary>
        /// "target：message" on the queue, with the same 0.5 s duplicate drop as the other combat
        /// popups.
        /// </summary>
        private static void QueueCombatTargetText(string kind, object target, string message)
        {
            if (!IsRuntimeVerified()) {
                return;
            }

            try
            {
                string text = CombatAnnouncementText.TargetMessage(ReadStringMember(target, "CharacterName"), message);
                // The third argument is only a diagnostic line, for example "combat-display-miss
                // target=<object name> text=<preview>"; the spoken text is the second.
                QueueCombatRuntimeAnnouncement(kind, text, kind + " target=" + ObjectName(target) + " text=" + Preview(text));
            }
            catch (Exception exception)
            {
                WriteDiagnostic(kind + " failed: " + exception.Message);
            }
        }

        private static string LocalizedOr(string key, string fallback)
        {
            string text = ResolveLocalizedText(key);
            // The fallback is used whenever IsResolvedLocalizedText rejects what came back for
            // that key; for example, an unresolved "CombatInfo/miss" gives "未命中".
            return IsResolvedLocalizedText(text, key) ? text : fallback;
        }

        private static bool IsRealtimePlayerCharacter(object character)
        {
            // Reads character.Entity.CurrentType through GetPropertyValue; a null CurrentType
            // makes the result false.
            object currentType = GetPropertyValue(GetPropertyValue(character, "Entity"), "CurrentType");
            // The cleaned ToString of the value must equal "Player" ignoring case, so an enum
            // value Player and a string "player" both count.
            return currentType != null &&
                string.Equals(AccessibleText.Clean(currentType.ToString()), "Player", StringComparison.OrdinalIgnoreCase);
        }
    }
}
