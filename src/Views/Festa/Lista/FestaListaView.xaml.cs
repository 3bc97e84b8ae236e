/*
 * Shows a list of Festa records in a window that either hands one back to its caller or opens it
 * for editing. The view model is the data context, and its search command runs once when the
 * window loads. A double-click on a row takes the selection path when the window was built with
 * IsSelecao true, setting Resultado and closing with DialogResult true; otherwise it asks the view
 * model to open that record's form. The other handlers round the border's corners and share the
 * list width among the columns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PrinoZo.Models;

namespace PrinoZo.Views.Festa.Lista
{
    public partial class FestaListaView : Window
    {
        /// <summary>
        /// Fixed at construction; decides what a double-click on a row does.
        /// </summary>
        private bool _isSelecao;
        public Models.Festa Resultado { get; private set; }

        public FestaListaView(FestaListaViewModel viewModel, bool IsSelecao = false)
        {
            InitializeComponent();

            _isSelecao = IsSelecao;
            DataContext = viewModel;
            // The first search waits for Loaded and is skipped when the command reports it cannot
            // run.
            Loaded += async (_, _) =>
            {
                if (viewModel.BuscarCommand.CanExecute(null))
                    await viewModel.BuscarCommand.ExecuteAsync(null);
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
                // Rebuilt on every resize because the clip rectangle keeps the size it had when it
                // was made; the top-left radius is used for all four corners.
                b.Clip = new System.Windows.Media.RectangleGeometry

                {
                    Rect = new Rect(0, 0, b.ActualWidth, b.ActualHeight),
                    RadiusX = r,
                    RadiusY = r
                };
            }
        }
        private async void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListView listView)
            {
                if (listView.SelectedItem is Models.Festa Festa)
                {
                    if (_isSelecao)
                    {
                        Resultado = Festa;
                        DialogResult = true;
                        Close();
                    }
                    else
                    {
                        if (DataContext is FestaListaViewModel viewModel)
                        {
                            await viewModel.AbrirCadastro(Festa);
                        }
                    }
                }
            }
        }

        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = (ListView)sender;
            var grid = (GridView)listView.View;
            double totalWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            double colNome = 0.5;
            double colLocal = 0.3;
            double colCidade = 0.2;
            // The three text columns share what is left after the two fixed 200-wide columns: with
            // a total of 1000, the remaining 600 is split as 300, 180 and 120.
            grid.Columns[0].Width = (totalWidth - 400) * colNome;
            grid.Columns[1].Width = (totalWidth - 400) * colLocal;
            grid.Columns[2].Width = (totalWidth - 400) * colCidade;
            grid.Columns[3].Width = 200;
            grid.Columns[4].Width = 200;
        }
        #endregion
    }
}
