/*
 * Window for the auctions-done view model: once loaded it runs BuscaCommand, and it clips a
 * rounded border to its own corners, rebuilding the clip each time the border is resized.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrinoZo.Views.LeiloesRealizados;

public partial class LeiloesRealizadosView : Window
{
    /// <summary>
    /// Auctions done in a period; the current month is searched as soon as the window is shown.
    /// </summary>
    public LeiloesRealizadosView(LeiloesRealizadosViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        Loaded += async (_, _) =>
        {
            // The search is skipped when the command reports it cannot run.
            if (viewModel.BuscaCommand.CanExecute(null))
                await viewModel.BuscaCommand.ExecuteAsync(null);
        };
    }

    private void myBorder_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Border b)
        {
            b.SizeChanged += AtualizarClip;
            // The first clip is built at once, since a resize may never follow.
            AtualizarClip(b, null);
        }
    }

    private void AtualizarClip(object? sender, SizeChangedEventArgs? e)
    {
        if (sender is Border b)
        {
            // Only the top-left radius is read and used on all four corners.
            double r = b.CornerRadius.TopLeft;
            b.Clip = new System.Windows.Media.RectangleGeometry
            {
                Rect = new Rect(0, 0, b.ActualWidth, b.ActualHeight),
                RadiusX = r,
                RadiusY = r
            };
        }
    }
}
