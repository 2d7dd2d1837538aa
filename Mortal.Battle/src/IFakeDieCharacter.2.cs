/*
 * Exposes a health percentage and a settable flag recording that fake die already triggered.
 */
namespace Mortal.Battle
{
    public interface IFakeDieCharacter
    {
        bool AlreadyTriggerFakeDie { get; set; }
        float FakeDieHealthPct { get; }
    }
}
