/*
 * Dialog window for creating or editing a festival. When its view model raises FestaSalva, it
 * stores the saved festival in Resultado, sets DialogResult to true and closes. It also clips its
 * rounded border, reapplying the clip whenever the border's size changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrinoZo.Views.Festa.Cadastro
{
    public partial class FestaCadastroView : Window
    {
        /// <summary>
        /// Stays null when the window closes without a successful save. The owner reads it to get
        /// the saved festival.
        /// </summary>
        public Models.Festa? Resultado{ get; private set; }
        public FestaCadastroView(FestaCadastroViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            viewModel.FestaSalva += festa => {
                Resultado = festa;
                DialogResult = true;
                Close();
            };
        }

        private void myBorder_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Border border)
            {
                // The clip is applied once at load and kept in step with later resizes.
                border.SizeChanged += AtualizarClip;
                AtualizarClip(border, null!);
            }
        }

        private void AtualizarClip(object sender, SizeChangedEventArgs e)
        {
            if (sender is Border border)
            {
                double raio = border.CornerRadius.TopLeft;
                border.Clip = new RectangleGeometry
                {
                    Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                    RadiusX = raio,
                    RadiusY = raio
                };
            }
        }
    }
}
