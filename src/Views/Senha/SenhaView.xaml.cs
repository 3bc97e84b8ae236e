using System.Windows;

namespace PrinoZo.Views.Senha;

/// <summary>
/// Password check dialog: Resultado (read by AbrirDialogAsync) is true once the logged terminal's
/// password was typed.
/// </summary>
public partial class SenhaView : Window
{
    public bool Resultado { get; private set; }

    public SenhaView(SenhaViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void Confirmar_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is SenhaViewModel viewModel)
        {
            viewModel.Senha = SenhaBox.Password;
            if (viewModel.Verificar())
            {
                Resultado = true;
                DialogResult = true;
            }
        }
    }
}
