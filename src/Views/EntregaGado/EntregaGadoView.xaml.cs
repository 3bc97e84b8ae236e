/*
 * Code-behind for the delivery window. It binds the window to its view model and clips a rounded
 * border's content to its corners. When the festival field is clicked or gets focus, it runs the
 * view model's SelecionarFestaCommand. The clip handler is attached when the border loads and runs
 * again on every resize.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PrinoZo.Views.EntregaGado
{
    public partial class EntregaGadoView : Window
    {
        public EntregaGadoView(EntregaGadoViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void myBorder_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Border border)
            {
                // The border already has a size when Loaded fires, so the clip is applied once
                // right away and then again on every later size change.
                border.SizeChanged += AtualizarClip;
                // The event args are never read by AtualizarClip, so null is passed.
                AtualizarClip(border, null!);
            }
        }

        private void AtualizarClip(object sender, SizeChangedEventArgs e)
        {
            if (sender is Border border)
            {
                // The top-left radius is used for all four corners, so borders with uneven corner
                // radii get a uniform clip.
                double raio = border.CornerRadius.TopLeft;
                border.Clip = new RectangleGeometry
                {
                    Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                    RadiusX = raio,
                    RadiusY = raio
                };
            }
        }

        private async void Festa_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext is EntregaGadoViewModel viewModel)
                await viewModel.SelecionarFestaCommand.ExecuteAsync(null);
        }

        private void Festa_GotFocus(object sender, RoutedEventArgs e)
        {
            // Reuses the click handler, which only reads DataContext, so its sender and args can
            // be null.
            Festa_MouseLeftButtonUp(null!, null!);
        }
    }
}
