using System.Windows;

namespace PrinoZo.Views.Senha;

// SKELETON: to be completed (issue 9).
public partial class SenhaView : Window
{
    public SenhaView(SenhaViewModel viewModel)
    {
        DataContext = viewModel;
    }
}
