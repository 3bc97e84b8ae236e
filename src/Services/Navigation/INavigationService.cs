using System.Windows;
using System.Windows.Controls;

namespace PrinoZo.Services.Navigation;

/// <summary>
/// Opens the program's windows and dialogs and moves the main window's frame between pages.
/// </summary>
public interface INavigationService
{
    Task<T?> AbrirDialogAsync<T>(Func<Window> windowFactory);

    void SetFrame(Frame frame);

    void NavegarPara<T>(object? parametro = null) where T : Page;

    void OpenPessoaLista();

    void OpenPrendaLista();

    void OpenFestaLista();

    void OpenContasReceber();

    void OpenContasPagas();

    void OpenLeiloesRealizados();

    void OpenEntregaGado();

    void OpenCaixas();

    void OpenConfiguracoesSistema();
}
