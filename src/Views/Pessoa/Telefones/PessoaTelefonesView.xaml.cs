/*
 * Hosts one person's phone list. Once loaded, it runs the view model's phone search, keeps the
 * rounded border clipped to its current size, and splits the list width between three columns. A
 * double-click on a row passes that PessoaTelefoneEditavel to EditarCommand, which switches the
 * row into edit mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PrinoZo.Models;

namespace PrinoZo.Views.Pessoa.Telefones
{
    public partial class PessoaTelefonesView : Window
    {
        public PessoaTelefonesView(PessoaTelefonesViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The search runs once the window has loaded, and only when BuscaTelefonesCommand can
            // execute.
            Loaded += async (_, _) =>
            {
                if (viewModel.BuscaTelefonesCommand.CanExecute(null))
                    await viewModel.BuscaTelefonesCommand.ExecuteAsync(null);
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

            // The top-left radius is used for every corner of the clip. The clip is rebuilt on
            // each size change, so it always matches the border's current size.
            double radius = b.CornerRadius.TopLeft;

            b.Clip = new RectangleGeometry
            {
                Rect = new Rect(0, 0, b.ActualWidth, b.ActualHeight),
                RadiusX = radius,
                RadiusY = radius
            };
        }

        private void TelefonesListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = (ListView)sender;
            var gridView = (GridView)listView.View;

            // The third column keeps a fixed 100 and the rest is split 60/40. Example: a total of
            // 600 leaves 500, giving 300 and 200.
            double total = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            double _p1 = 0.6;
            double _p2 = 0.4;

            gridView.Columns[0].Width = (total - 100) * _p1;
            gridView.Columns[1].Width = (total - 100) * _p2;
            gridView.Columns[2].Width = 100;
        }

        private void TelefonesListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var listView = sender as ListView;
            if (listView != null && listView.SelectedItem is PessoaTelefoneEditavel Registro)
            {
                if (DataContext is PessoaTelefonesViewModel vm)
                {
                    vm.EditarCommand.Execute(Registro);
                    return;
                }
            }
        }
    }
}
