using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace KidsSafeDesktop.Converters;

public class BoolToColorConverter : IValueConverter
{
    /// <summary>
    /// Parameter "trueColor,falseColor"; any other count of parts gives black for true, white for
    /// false. Unparseable colours yield Transparent.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Null or non-bool values count as false.
        var isTrue = value is bool b && b;
        var colors = (parameter as string)?.Split(',') ?? Array.Empty<string>();
        var colorStr = colors.Length == 2 ? (isTrue ? colors[0] : colors[1]) : (isTrue ? "#000000" : "#FFFFFF");
        try
        {
            return Color.FromArgb(colorStr);
        }
        catch
        {
            return Colors.Transparent;
        }
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public class HasItemConverter : IValueConverter
{
    /// <summary>
    /// Empty strings count as no item; any other non-null value counts as present.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        if (value is string s)
        {
            return !string.IsNullOrEmpty(s);
        }

        return value != null;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public class InverseBoolConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Null or non-bool gives true, so a missing value shows as "not set".
        return value is not bool b || !b;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Null or non-bool gives false here, so the two directions are not exact inverses for
        // non-bool input.
        return value is bool b && !b;
    }
}

public class AlertBgConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Only the exact string "预警" gives the pink background; null and every other value give
        // light yellow.
        var alert = value as string;
        // 使用常量颜色，防止资源缺失导致 StaticResource 解析失败
        return alert == "预警"
            ? new Color(0xFF, 0xCD, 0xD2)   // 粉色
            : new Color(0xFF, 0xF8, 0xE1);  // 浅黄色
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

public class GreaterThanZeroConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Only a boxed int counts; long, double and null all give false.
        return value is int i && i > 0;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
