/*
 * Hosts the form for the lots set aside for a festa, with its view model as data context and the
 * list search run once on load. Clicking or focusing the prenda field runs the view model's
 * selection command. Once a prenda is picked, the view model calls FocarTxtLote so that typing
 * moves on to the lot. The other handlers clip the rounded border and size the list columns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PrinoZo.Views.Festa.PrendasSeparadas
{
    public partial class PrendasSeparadasView : Window
    {
        public PrendasSeparadasView(PrendasSeparadasViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;

            Loaded += async (_, _) =>
            {
                if (viewModel.BuscaCommand.CanExecute(null))
                    await viewModel.BuscaCommand.ExecuteAsync(null);
            };
        }

        #region Visual Setup

        private void myBorder_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Border b)
            {
                b.SizeChanged += AtualizarClip;
                AtualizarClip(b, null);
            }
        }

        private void AtualizarClip(object? sender, SizeChangedEventArgs? e)
        {
            if (sender is Border b)
            {
                double r = b.CornerRadius.TopLeft;
                b.Clip = new System.Windows.Media.RectangleGeometry

                {
                    Rect = new Rect(0, 0, b.ActualWidth, b.ActualHeight),
                    RadiusX = r,
                    RadiusY = r
                };
            }
        }

        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = (ListView)sender;
            var grid = (GridView)listView.View;
            double totalWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            double colPrenda = 0.8;
            double colLote = 0.2;
            // Two columns share what is left after the fixed 100-wide third column: a total of 600
            // leaves 500, which gives 400 and 100.
            grid.Columns[0].Width = (totalWidth - 100) * colPrenda;
            grid.Columns[1].Width = (totalWidth - 100) * colLote;
            grid.Columns[2].Width = 100;
        }

        private async void Prenda_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is PrendasSeparadasViewModel viewModel)
            {
                await viewModel.SelecionarPrendaCommand.ExecuteAsync(null);
            }
        }

        private void Prenda_GotFocus(object sender, RoutedEventArgs e)
        {
            // Passes a null sender and null args, which the click handler never reads, so focusing
            // the field opens the same picker as a click.
            Prenda_MouseLeftButtonUp(null, null);
        }

        public void FocarTxtLote()
        {
            txtLote.Focus();
        }

        #endregion
    }
}
