/*
 * Code-behind for the paid-accounts window: sets the given view model as data context, runs its
 * load command once the window has loaded, and keeps a rounded border clipped to its corner radius
 * on every resize.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrinoZo.Views.ContasPagas;

public partial class ContasPagasView : Window
{
    public ContasPagasView(ContasPagasViewModel viewModel)
    {
        InitializeComponent();

        this.DataContext = viewModel;
        // Loading waits for the Loaded event, and the command runs only if CanExecute allows it.
        this.Loaded += async (_, _) =>
        {
            if (viewModel.CarregarRecebimentosCommand.CanExecute(null))
            {
                await viewModel.CarregarRecebimentosCommand.ExecuteAsync(null);
            }
        };
    }

    private void myBorder_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Border myBorder)
        {
            myBorder.SizeChanged += AtualizarClip;
            // Applied once at load because the SizeChanged handler is attached only now.
            AtualizarClip(myBorder, null);
        }
    }

    private void AtualizarClip(object sender, SizeChangedEventArgs? e)
    {
        if (sender is Border myBorder)
        {
            // The top-left radius is used for all four clip corners, sized to the border's current
            // actual width and height.
            var cornerRadius = myBorder.CornerRadius.TopLeft;

            myBorder.Clip = new System.Windows.Media.RectangleGeometry
            {
                Rect = new Rect(0, 0, myBorder.ActualWidth, myBorder.ActualHeight),
                RadiusX = cornerRadius,
                RadiusY = cornerRadius
            };
        }
    }
}
