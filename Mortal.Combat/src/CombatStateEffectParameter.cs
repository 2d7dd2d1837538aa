/*
 * Bundles the combat manager, source and target controllers, UI and owning effect handed to each
 * state effect unit. CombatStateEffect builds these for every phase call, and all fields are
 * public and mutable.
 */
namespace Mortal.Combat
{
    public class CombatStateEffectParameter
    {
        public CombatManager CombatManager;
        public CombatActionController Source;
        public CombatActionController Target;
        public CombatStateEffectUI UI;

        public CombatStateEffect Effect;

        public CombatStateEffectParameter(CombatManager combatManager, CombatActionController source, CombatActionController target, CombatStateEffectUI ui, CombatStateEffect effect)
        {
            this.CombatManager = combatManager;
            this.Source = source;
            this.Target = target;
            this.UI = ui;
            this.Effect = effect;
        }
    }
}
