using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrinoZo.Views.Pessoa.Lista;

public partial class PessoaListaView : Window
{
    public PessoaListaView(PessoaListaViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        // The list is only filled on the first load when the view model arrives empty; a caller
        // that pre-filled Resultados keeps its rows and no query runs.
        Loaded += async (_, _) =>
        {
            // Se o VM já trouxe pessoas, não busca de novo
            if (viewModel.Resultados.Count > 0) return;

            if (viewModel.BuscarCommand.CanExecute(null))
                await viewModel.BuscarCommand.ExecuteAsync(null);
        };
    }

    private void myBorder_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Border border)
        {
            border.SizeChanged += AtualizarClip;
            // The clip is applied once right away because SizeChanged only fires on later resizes,
            // and it is rebuilt on each resize so the rounded corners follow the new size.
            AtualizarClip(border, null);
        }
    }
    private void AtualizarClip(object sender, SizeChangedEventArgs e)
    {
        if (sender is Border border)
        {
            double radius = border.CornerRadius.TopLeft;

            border.Clip = new RectangleGeometry
            {
                Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                RadiusX = radius,
                RadiusY = radius
            };
        }
    }

    private void PessoasListView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var listView = (ListView)sender;
        var gridView = (GridView)listView.View;

        // Largura útil descontando scrollbar vertical
        double totalWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

        // definindo proporções
        double colNome = 0.25;
        // The three ratios add up to 1.0, so changing one means changing another or the columns
        // will not fill the width.
        double colEmail = 0.60;
        double colTelefone = 0.15;


        // The last column is fixed at 100 and the rest is split 25/60/15 of what remains; for a
        // 700 wide list with a 17 scrollbar, 583 gives about 146, 350 and 87.
        gridView.Columns[0].Width = (totalWidth - 100) * colNome;
        gridView.Columns[1].Width = (totalWidth - 100) * colEmail;
        gridView.Columns[2].Width = (totalWidth - 100) * colTelefone;
        gridView.Columns[3].Width = 100;
    }

    /// <summary>
    /// Double-clicking an empty area leaves SelectedItem null, so nothing opens.
    /// </summary>
    private void PessoasListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        var listView = sender as ListView;
        if (listView != null)
        {
            var pessoa = listView.SelectedItem as PrinoZo.Models.Pessoa;
            if (pessoa != null)
            {
                var viewModel = this.DataContext as PessoaListaViewModel;
                if (viewModel != null)
                {
                    viewModel.OpenCadastroCommand.Execute(pessoa);
                }
            }
        }
    }
}
