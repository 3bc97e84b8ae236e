using PrinoZo.Helpers;

namespace PrinoZo.Views.ListaCaixa;

// SKELETON: to be completed (issue 7).
public class ListaCaixaViewModel : ViewModelBase
{
}
