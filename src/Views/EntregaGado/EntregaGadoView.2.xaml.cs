using System.Windows;
using System.Windows.Controls;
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
                border.SizeChanged += AtualizarClip;
                // Clips once right away, because SizeChanged fires only on later resizes.
                AtualizarClip(border, null);
            }
        }

        private void AtualizarClip(object sender, SizeChangedEventArgs e)
        {
            if (sender is Border border)
            {
                // Only the top-left radius is used, so every clipped corner is rounded alike.
                double radius = border.CornerRadius.TopLeft;

                border.Clip = new RectangleGeometry
                {
                    Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                    RadiusX = radius,
                    RadiusY = radius
                };
            }
        }
    }
}
