using System.Windows;

namespace PrinoZo.Views.LeiloesRealizados;

// SKELETON: to be completed (issue 8).
public partial class LeiloesRealizadosView : Window
{
    public LeiloesRealizadosView(LeiloesRealizadosViewModel viewModel)
    {
        DataContext = viewModel;
    }
}
