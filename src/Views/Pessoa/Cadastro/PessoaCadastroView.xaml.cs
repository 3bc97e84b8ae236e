using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PrinoZo.Views.Pessoa.Cadastro;

public partial class PessoaCadastroView : Window
{

    // 1. Guardião público: toda tela tem uma propriedade fixa dedicada a guardar o resultado da janela filha
    public Models.Pessoa? Resultado { get; private set; }
    public PessoaCadastroView(PessoaCadastroViewModel viewModel)
    {
        InitializeComponent();

        DataContext = viewModel;

        // 2. Escuta: Toda tela fica ouvindo lá no ViewModel se o botão salvar foi acionado.
        viewModel.PessoaSalva += (pessoa) =>
        {
            // 3. Guarda o resultado: como foi ouvida no VM, ela armazena o objeto vindo do VM lá na variável.
            Resultado = pessoa;

            // 4. A tela se fecha de vez e avisa para o navegador: "Deu tudo certo (True)".
            DialogResult = true;
            Close();
        };
    }

    private void myBorder_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is Border border)
        {
            border.SizeChanged += AtualizarClip;
            // The clip is applied once right away, then follows every resize to keep the corners
            // rounded.
            AtualizarClip(border, null);
        }
    }
    private void AtualizarClip(object sender, SizeChangedEventArgs e)
    {
        if (sender is Border border)
        {
            double radius = border.CornerRadius.TopLeft;

            border.Clip = new RectangleGeometry
            {
                Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight),
                RadiusX = radius,
                RadiusY = radius
            };
        }
    }
}
