namespace KidsSafeDesktop.Models;

/// <summary>找颜色：一张颜色卡（中文名 + 十六进制色值）。</summary>
public class ColorItem
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// A "#RRGGBB" string; FindColorGameViewModel parses it with Color.FromArgb and tells cards
    /// apart by it.
    /// </summary>
    public string Hex { get; set; } = "#000000";
}
