/*
 * Shows the prize-registration form as a dialog bound to the given view model, and once that view
 * model reports a saved item it stores it in Resultado and closes with a true dialog result. The
 * outer border is clipped to its own rounded corners and re-clipped whenever it is resized.
 */
using System.Windows;
using System.Windows.Controls;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using Serilog;

namespace PrinoZo.Views.Prenda.Cadastro
{
    public partial class PrendaCadastroView : Window
    {
        public PrinoZo.Models.Prenda Resultado { get; private set; }
        public PrendaCadastroView(PrendaCadastroViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            viewModel.PrendaSalva += prenda =>
            {
                Resultado = prenda;
                DialogResult = true;
                Close();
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

        /// <summary>
        /// Uses the top-left radius for all four corners; e.g. a 300×200 border with radius 12 gets
        /// a 300×200 clip with 12-unit rounded corners.
        /// </summary>
        private void AtualizarClip(object sender, SizeChangedEventArgs e)
        {
            if (sender is Border border)
            {
                double radius = border.CornerRadius.TopLeft;

                border.Clip = new System.Windows.Media.RectangleGeometry
                {
                    Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                    RadiusX = radius,
                    RadiusY = radius
                };
            }
        }
    }
}
