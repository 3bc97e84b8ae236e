// Stand-in for the MaterialDesignThemes package (not served here): the theme switch ThemeService
// calls. SetTheme puts the base theme's colours into the application's resources under the keys
// MaterialDesignPaper, MaterialDesignBody and MaterialDesignDivider; windows that read them with
// DynamicResource follow the switch.
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf;

public enum BaseTheme
{
    Light,
    Dark
}

public class Theme
{
    private BaseTheme _base = BaseTheme.Light;

    public void SetBaseTheme(BaseTheme baseTheme) => _base = baseTheme;

    public BaseTheme GetBaseTheme() => _base;
}

public class PaletteHelper
{
    private static BaseTheme _atual = BaseTheme.Light;

    public Theme GetTheme()
    {
        var tema = new Theme();
        tema.SetBaseTheme(_atual);
        return tema;
    }

    public void SetTheme(Theme theme)
    {
        _atual = theme.GetBaseTheme();
        var recursos = Application.Current?.Resources;
        if (recursos is null)
            return;

        var escuro = _atual == BaseTheme.Dark;
        recursos["MaterialDesignPaper"] = Pincel(escuro ? "#FF303030" : "#FFFAFAFA");
        recursos["MaterialDesignBody"] = Pincel(escuro ? "#DDFFFFFF" : "#DD000000");
        recursos["MaterialDesignDivider"] = Pincel(escuro ? "#1FFFFFFF" : "#1F000000");
    }

    private static SolidColorBrush Pincel(string cor)
    {
        var pincel = new SolidColorBrush((Color)ColorConverter.ConvertFromString(cor));
        pincel.Freeze();
        return pincel;
    }
}
