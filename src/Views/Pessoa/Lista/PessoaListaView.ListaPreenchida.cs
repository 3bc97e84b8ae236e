/*
 * Shows the paged list of people bound to PessoaListaViewModel. On load it runs BuscarCommand only
 * when Resultados is still empty, and a double-click on a row opens that person's registration
 * dialog through OpenCadastroCommand.
 */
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

        Loaded += async (_, _) =>
        {
            // Se o VM já trouxe pessoas, não busca de novo
            if (viewModel.Resultados.Count > 0) return;

            if (viewModel.BuscarCommand.CanExecute(null))
                await viewModel.BuscarCommand.ExecuteAsync(null);
        };
    }

    private void PessoasListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        var listView = sender as ListView;
        if (listView != null)
        {
            // A double-click with nothing selected, or on an item that is not a Pessoa, does
            // nothing.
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
