/*
 * Code-behind for the printer settings window: sets the given view model as data context, keeps a
 * rounded border clipped to its corners as it resizes, and swallows mouse-wheel input on combo
 * boxes.
 */
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrinoZo.Views.Configuracao;

public partial class ConfiguracaoView : Window
{
    public ConfiguracaoView(ConfiguracaoViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void myBorder_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Border myBorder)
        {
            myBorder.SizeChanged += AtualizarClip;
            // Called once by hand because the SizeChanged handler is only attached now and would
            // not run until the next resize; the null args are never read.
            AtualizarClip(myBorder, null);
        }
    }

    private void AtualizarClip(object sender, SizeChangedEventArgs? e)
    {
        if (sender is Border myBorder)
        {
            // Only the top-left radius is read, so all four clip corners share it; e.g.
            // CornerRadius 12 on a 300x200 border gives a 300x200 clip with 12-unit rounded
            // corners.
            var cornerRadius = myBorder.CornerRadius.TopLeft;

            myBorder.Clip = new RectangleGeometry
            {
                Rect = new Rect(0, 0, myBorder.ActualWidth, myBorder.ActualHeight),
                RadiusX = cornerRadius,
                RadiusY = cornerRadius
            };
        }
    }

    private void ComboBox_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    { e.Handled = true; }
}
