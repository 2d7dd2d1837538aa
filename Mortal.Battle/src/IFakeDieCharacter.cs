/*
 * Fake-die contract: a settable flag recording whether it has already triggered, plus a
 * FakeDieHealthPct value.
 */
namespace Mortal.Battle
{
    public interface IFakeDieCharacter
    {
        bool AlreadyTriggerFakeDie { get; set; }
        float FakeDieHealthPct { get; }
    }
}
