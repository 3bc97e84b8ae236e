using System.Windows;

namespace PrinoZo.Views.ProgressBar;

/// <summary>
/// A modeless "please wait" window shown while the sync runs. Fechar does nothing when it is not
/// shown.
/// </summary>
public partial class ProgressBarWindow : Window
{
    private static ProgressBarWindow? _janela;

    public ProgressBarWindow()
    {
        InitializeComponent();
    }

    public static void Mostrar()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            _janela ??= new ProgressBarWindow { Owner = Application.Current.MainWindow };
            _janela.Show();
        });
    }

    public static void Fechar()
    {
        Application.Current.Dispatcher.Invoke(() =>
        {
            _janela?.Close();
            _janela = null;
        });
    }
}
