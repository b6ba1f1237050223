// Stand-in for WinRT's Windows.UI.Color (the struct NativeEyeCare paints its tint with).
namespace Windows.UI;

public struct Color
{
    public byte A;
    public byte R;
    public byte G;
    public byte B;

    public static Color FromArgb(byte a, byte r, byte g, byte b) => new() { A = a, R = r, G = g, B = b };

    public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
}
