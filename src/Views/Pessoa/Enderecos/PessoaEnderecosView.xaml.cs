/*
 * Hosts the address window for one person. The view model passed in becomes the DataContext, and
 * the first page of addresses is fetched once the window has loaded. The code-behind only handles
 * layout and a double-click shortcut that hands the selected row to EditarCommand, so all data
 * work stays in the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PrinoZo.Models;
using PrinoZo.Views.Pessoa.Enderecos;

namespace PrinoZo.Views.Pessoa.Enderecos;

public partial class PessoaEnderecosView : Window
{
    public PessoaEnderecosView(PessoaEnderecosViewModel viewModel)
    {
        InitializeComponent();

        DataContext = viewModel;

        // Fetching on Loaded rather than in the constructor lets the window show first and fill in
        // while the awaited query runs.
        Loaded += async (_, _) =>
        {
            if (viewModel.BuscaEnderecosCommand.CanExecute(null))
                await viewModel.BuscaEnderecosCommand.ExecuteAsync(null);
        };
    }

    private void myBorder_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Border border)
        {
            // Subscribing here keeps the rounded clip in step with every resize, and the direct
            // call sets the first clip from the size known at load.
            border.SizeChanged += AtualizarClip;
            AtualizarClip(border, null);
        }
    }
    private void AtualizarClip(object sender, SizeChangedEventArgs e)
    {
        if (sender is Border border)
        {
            // The top-left radius is used for all four corners of the clip.
            double radius = border.CornerRadius.TopLeft;

            border.Clip = new RectangleGeometry
            {
                Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                RadiusX = radius,
                RadiusY = radius
            };
        }
    }

    private void EnderecosListView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var listView = (ListView)sender;
        // The cast assumes the ListView uses a GridView with at least four columns.
        var gridView = (GridView)listView.View;

        // Largura útil descontando scrollbar vertical
        double totalWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

        // definindo proporções
        double colNome = 0.25;
        double colEndereco = 0.60;
        double colCidade = 0.15;


        // The last column stays at 100 and the rest is split 25/60/15. With a usable width of
        // 1000, the first three columns get 225, 540 and 135.
        gridView.Columns[0].Width = (totalWidth - 100) * colNome;
        gridView.Columns[1].Width = (totalWidth - 100) * colEndereco;
        gridView.Columns[2].Width = (totalWidth - 100) * colCidade;
        gridView.Columns[3].Width = 100;
    }

    private void EnderecosListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        var listView = sender as ListView;
        if (listView != null)
        {
            var endereco = listView.SelectedItem as Models.PessoaEnderecoEditavel;
            if (endereco != null)
            {
                var viewModel = this.DataContext as PessoaEnderecosViewModel;
                if (viewModel != null)
                {
                    viewModel.EditarCommand.Execute(endereco);
                }
            }
        }
    }
}
