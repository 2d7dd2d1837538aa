/*
 * Keeps a character frozen while active: the constructor starts a shake once, and each Tick renews
 * a 0.1 s stun, the take-maximum-damage flag and zero speed.
 */
namespace Mortal.Battle
{
    public class AdvanceParalysisStateEffect : IStateEffect
    {
        public StateEffectType Type => StateEffectType.AdvanceParalysis;
        public bool IsFinished { get; set; }

        private readonly Character _character;

        public AdvanceParalysisStateEffect(Character character)
        {
            _character = character;
            IsFinished = false;
            _character.Animation.StartShake();
        }

        public void Tick()
        {
            DealEffect();
        }

        void DealEffect()
        {
            // IsFinished is only set from outside, and until then every frame reapplies all three.
            if (!IsFinished)
            {
                _character.Animation.TriggerStun(0.1f);
                _character.SetTakeMaxDamage(true);
                _character.Movement.SetSpeed(0f);
            }
        }

        public void Remove()
        {
        }
    }
}
