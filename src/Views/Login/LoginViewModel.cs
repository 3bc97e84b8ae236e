using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Services.Api;

namespace PrinoZo.Views.Login;

// SKELETON: to be completed (issue 9).
public class LoginViewModel : ViewModelBase
{
    public LoginViewModel(ApiService apiService, IUsuarioLogadoRepository usuarioLogadoRepository)
    {
    }
}
