using PrinoZo.Helpers;

namespace PrinoZo.Views.Senha;

/// <summary>
/// Checks a typed password against the logged terminal's stored salt and hash.
/// </summary>
public class SenhaViewModel : ViewModelBase
{
    public string Senha { get; set; } = string.Empty;

    private string _mensagemErro = string.Empty;
    public string MensagemErro
    {
        get => _mensagemErro;
        set => SetProperty(ref _mensagemErro, value);
    }

    public bool Verificar()
    {
        var usuario = Program.Usuario;
        if (usuario != null && SenhaHelper.VerificarSenha(Senha, usuario.Salt, usuario.Senha))
            return true;

        MensagemErro = "Senha incorreta.";
        return false;
    }
}
