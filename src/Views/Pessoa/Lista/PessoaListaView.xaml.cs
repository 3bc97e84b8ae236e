/*
 * Shows a list of Pessoa records in a window that runs its view model's search once loaded and
 * reacts to a double-click on a row in one of two ways. In selection mode the clicked Pessoa is
 * stored in Resultado and the dialog closes with a true result. Otherwise the view model's
 * AbrirCadastro is awaited for that record. The rounded border is clipped to its own size on every
 * resize, and the list columns are resized to fill the available width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PrinoZo.Helpers;
using PrinoZo.Models;
using Serilog;

namespace PrinoZo.Views.Pessoa.Lista
{
    public partial class PessoaListaView : Window
    {
        /// <summary>
        /// Set once in the constructor; chooses between the two double-click behaviours.
        /// </summary>
        private bool _isSelecao = false;
        public Models.Pessoa? Resultado { get; private set; }

        public PessoaListaView(PessoaListaViewModel viewModel, bool IsSelecao = false)
        {
            InitializeComponent();
            _isSelecao = IsSelecao;
            DataContext = viewModel;
            // The first search runs only after the window has loaded, and only when BuscarCommand
            // reports it can execute.
            Loaded += async (_, _) =>
            {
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
        private void AtualizarClip(object? sender, SizeChangedEventArgs? e)
        {
            if (sender is not Border b)
                return;

            // Only the top-left radius is read and used for all four corners, so content is
            // rounded to match the border.
            double radius = b.CornerRadius.TopLeft;

            b.Clip = new RectangleGeometry
            {
                Rect = new Rect(0, 0, b.ActualWidth, b.ActualHeight),
                RadiusX = radius,
                RadiusY = radius
            };
        }

        private async void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var listView = sender as ListView;
            if (listView != null && listView.SelectedItem is PrinoZo.Models.Pessoa Registro)
            {
                if (_isSelecao)
                {
                    Resultado = Registro;
                    // Setting DialogResult is valid only for a window opened with ShowDialog and
                    // ends that dialog, so the caller reads Resultado after ShowDialog returns.
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {

                    var viewModel = this.DataContext as PessoaListaViewModel;
                    if (viewModel != null)
                    {
                        await viewModel.AbrirCadastro(Registro);
                    }
                }
            }
        }

        private void PessoasListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = (ListView)sender;
            var gridView = (GridView)listView.View;

            // Example: if ActualWidth is 1000 and the scroll bar width is 17, total is 983; after
            // the fixed 200 for the third column, the first gets 469.8 and the second 313.2.
            double total = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            double _p1 = 0.6;
            double _p2 = 0.4;

            gridView.Columns[0].Width = (total - 200) * _p1;
            gridView.Columns[1].Width = (total - 200) * _p2;
            gridView.Columns[2].Width = 200;
        }
    }
}
