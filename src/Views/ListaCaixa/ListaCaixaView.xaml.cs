/*
 * Window for the cash register list: it binds the view model, runs its search once loaded, and
 * clips a rounded border to its corners, rebuilding the clip on every resize.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrinoZo.Views.ListaCaixa;

public partial class ListaCaixaView : Window
{
    public ListaCaixaView(ListaCaixaViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        // The first search runs once the window is shown.
        Loaded += async (_, _) =>
        {
            // A command that cannot run skips the search.
            if (viewModel.BuscarCommand.CanExecute(null))
                await viewModel.BuscarCommand.ExecuteAsync(null);
        };
    }

    private void myBorder_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Border border)
        {
            border.SizeChanged += AtualizarClip;
            AtualizarClip(border, null);
        }
    }

    private void AtualizarClip(object sender, SizeChangedEventArgs? e)
    {
        if (sender is Border border)
        {
            // Only the top-left radius is read and used on all four corners.
            var radius = border.CornerRadius.TopLeft;
            border.Clip = new System.Windows.Media.RectangleGeometry
            {
                Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                RadiusX = radius,
                RadiusY = radius
            };
        }
    }
}
