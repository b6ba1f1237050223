// Stand-in for the Win2D canvas MAUI's Windows GraphicsView hands to a drawable's Draw. Nothing is
// painted; the canvas keeps the text that was drawn so the text host can show it, and measures
// strings at about 0.55 em a Latin letter and 1 em a CJK character.
using System.Numerics;
using Microsoft.Maui.Graphics.Text;

namespace KidsSafeDesktop.Stubs;

public sealed class HostCanvas : ICanvas
{
    private float _fontSize = 12;
    private int _saved;

    public List<string> Texts { get; } = new();

    public float DisplayScale { get; set; } = 1;
    public float StrokeSize { set { } }
    public float MiterLimit { set { } }
    public Color StrokeColor { set { } }
    public LineCap StrokeLineCap { set { } }
    public LineJoin StrokeLineJoin { set { } }
    public float[] StrokeDashPattern { set { } }
    public float StrokeDashOffset { set { } }
    public Color FillColor { set { } }
    public Color FontColor { set { } }
    public IFont Font { set { } }
    public float FontSize { set => _fontSize = value; }
    public float Alpha { set { } }
    public bool Antialias { set { } }
    public BlendMode BlendMode { set { } }

    public void DrawString(string value, float x, float y, HorizontalAlignment horizontalAlignment) => Keep(value);

    public void DrawString(string value, float x, float y, float width, float height, HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment, TextFlow textFlow = TextFlow.ClipBounds, float lineSpacingAdjustment = 0) => Keep(value);

    public void DrawText(IAttributedText value, float x, float y, float width, float height) => Keep(value?.Text);

    /// <summary>
    /// Sizes come from the estimate in Measure, and the font and alignment are ignored, where the
    /// Win2D canvas measures with a text layout of the given font.
    /// </summary>
    public SizeF GetStringSize(string value, IFont font, float fontSize) => Measure(value, fontSize);

    public SizeF GetStringSize(string value, IFont font, float fontSize, HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment) => Measure(value, fontSize);

    public void SaveState() => _saved++;

    public bool RestoreState()
    {
        if (_saved == 0) return false;
        _saved--;
        return true;
    }

    public void ResetState() => _saved = 0;

    /// <summary>
    /// The drawing, clipping and transform calls below do nothing in this stub, where the Win2D
    /// canvas paints, clips and transforms.
    /// </summary>
    public void DrawPath(PathF path) { }
    public void FillPath(PathF path, WindingMode windingMode) { }
    public void SubtractFromClip(float x, float y, float width, float height) { }
    public void ClipPath(PathF path, WindingMode windingMode = WindingMode.NonZero) { }
    public void ClipRectangle(float x, float y, float width, float height) { }
    public void DrawLine(float x1, float y1, float x2, float y2) { }
    public void DrawArc(float x, float y, float width, float height, float startAngle, float endAngle, bool clockwise, bool closed) { }
    public void FillArc(float x, float y, float width, float height, float startAngle, float endAngle, bool clockwise) { }
    public void DrawRectangle(float x, float y, float width, float height) { }
    public void FillRectangle(float x, float y, float width, float height) { }
    public void DrawRoundedRectangle(float x, float y, float width, float height, float cornerRadius) { }
    public void FillRoundedRectangle(float x, float y, float width, float height, float cornerRadius) { }
    public void DrawEllipse(float x, float y, float width, float height) { }
    public void FillEllipse(float x, float y, float width, float height) { }
    public void Rotate(float degrees, float x, float y) { }
    public void Rotate(float degrees) { }
    public void Scale(float sx, float sy) { }
    public void Translate(float tx, float ty) { }
    public void ConcatenateTransform(Matrix3x2 transform) { }
    public void SetShadow(SizeF offset, float blur, Color color) { }
    public void SetFillPaint(Paint paint, RectF rectangle) { }
    public void DrawImage(Microsoft.Maui.Graphics.IImage image, float x, float y, float width, float height) { }

    private void Keep(string? text)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            Texts.Add(text.Trim());
        }
    }

    private SizeF Measure(string value, float fontSize)
    {
        // A fontSize of zero or less falls back to the last FontSize set. For example, "ab" at 20
        // is 2 × 11 = 22 wide and 1 × 20 × 1.2 = 24 high.
        var em = fontSize > 0 ? fontSize : _fontSize;
        var lines = (value ?? "").Split('\n');
        var widest = lines.Max(l => l.Sum(c => c >= 0x2E80 ? em : em * 0.55f));
        return new SizeF(widest, lines.Length * em * 1.2f);
    }
}
