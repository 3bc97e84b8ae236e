/*
 * Switches the Material Design base theme between light and dark through one shared PaletteHelper.
 * Each change reads the current theme, sets its base and writes it back. Alternar picks the
 * opposite of the base currently applied.
 */
using MaterialDesignThemes.Wpf;

namespace PrinoZo.Helpers;
public static class ThemeService
{
    private static readonly PaletteHelper paletteHelper = new();

    public static void AplicarTemaClaro()
    {
        var theme = paletteHelper.GetTheme();
        theme.SetBaseTheme(BaseTheme.Light);
        paletteHelper.SetTheme(theme);
    }

    public static void AplicarTemaEscuro()
    {
        var theme = paletteHelper.GetTheme();
        theme.SetBaseTheme(BaseTheme.Dark);
        paletteHelper.SetTheme(theme);
    }

    public static bool EstaEscuro()
    {
        var theme = paletteHelper.GetTheme();
        return theme.GetBaseTheme() == BaseTheme.Dark;
    }

    public static void Alternar()
    {
        if (EstaEscuro())
            AplicarTemaClaro();
        else
            AplicarTemaEscuro();
    }
}
