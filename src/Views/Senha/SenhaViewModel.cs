using PrinoZo.Helpers;

namespace PrinoZo.Views.Senha;

// SKELETON: to be completed (issue 9).
public class SenhaViewModel : ViewModelBase
{
}
