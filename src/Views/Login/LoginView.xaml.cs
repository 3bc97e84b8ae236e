using System.Windows;

namespace PrinoZo.Views.Login;

// SKELETON: to be completed (issue 9).
public partial class LoginView : Window
{
    public LoginView(LoginViewModel viewModel)
    {
        DataContext = viewModel;
    }
}
