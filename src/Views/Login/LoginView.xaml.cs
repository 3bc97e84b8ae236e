using System.Windows;

namespace PrinoZo.Views.Login;

public partial class LoginView : Window
{
    public LoginView(LoginViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        // Closing with a result tells the dialog apart from closing without login.
        viewModel.LoginRealizado += () => DialogResult = true;
    }

    /// <summary>
    /// PasswordBox.Password cannot be bound, so it is copied to the view model here.
    /// </summary>
    private void SenhaBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is LoginViewModel viewModel)
            viewModel.Senha = SenhaBox.Password;
    }
}
