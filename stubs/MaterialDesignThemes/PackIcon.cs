// Stand-in for the MaterialDesignThemes package (not served here): an icon control with the Kind
// property src sets; it shows a plain text symbol for each kind src uses.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf;

public enum PackIconKind
{
    ChevronDown,
    ChevronUp,
    WeatherSunny,
    WeatherNight
}

public class PackIcon : TextBlock
{
    public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
        nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
        new PropertyMetadata(PackIconKind.ChevronDown, (d, _) => ((PackIcon)d).AtualizarSimbolo()));

    public PackIcon()
    {
        AtualizarSimbolo();
    }

    public PackIconKind Kind
    {
        get => (PackIconKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    private void AtualizarSimbolo()
    {
        Text = Kind switch
        {
            PackIconKind.ChevronUp => "▲",
            PackIconKind.WeatherSunny => "☀",
            PackIconKind.WeatherNight => "☾",
            _ => "▼"
        };
    }
}
