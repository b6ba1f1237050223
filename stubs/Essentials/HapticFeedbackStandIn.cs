// Stand-in for MAUI Essentials' HapticFeedback: there is no motor to drive, so it prints the
// feedback it was asked for.
namespace KidsSafeDesktop.Stubs;

internal sealed class HapticFeedbackStandIn : IHapticFeedback
{
    public bool IsSupported => true;

    public void Perform(HapticFeedbackType type) => Console.WriteLine($"[Haptic] {type}");
}
