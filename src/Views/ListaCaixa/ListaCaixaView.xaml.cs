using System.Windows;

namespace PrinoZo.Views.ListaCaixa;

// SKELETON: to be completed (issue 7).
public partial class ListaCaixaView : Window
{
    public ListaCaixaView(ListaCaixaViewModel viewModel)
    {
        DataContext = viewModel;
    }
}
