/*
 * Backs the people list. Buscar pages people 50 at a time, filtered by FiltroNome against Nome or
 * Apelido, and the other commands open dialogs or delete. The registration, phone and address
 * windows are opened through INavigationService. Each one gets a new view model built on the
 * matching repository and the chosen person. After a save in the registration dialog, the list is
 * replaced by the saved person alone instead of being reloaded. After a delete, it is reloaded
 * from the current page.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Services.Navigation;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace PrinoZo.Views.Pessoa.Lista;

public class PessoaListaViewModel : ViewModelBase
{
    public bool EstaCarregando { get; set; }
    public ObservableCollection<Models.Pessoa> Resultados { get; set; } = [];
    public string FiltroNome { get; set; } = string.Empty;

    public int PaginaAtual { get; set; } = 1;
    public int TotalPaginas { get; set; } = 1;

    public AsyncRelayCommand BuscarCommand { get; }
    public ICommand ProximaPaginaCommand { get; }
    public ICommand PaginaAnteriorCommand { get; }
    public ICommand ExcluirCommand { get; }
    public ICommand OpenCadastroCommand { get; }
    public AsyncRelayCommand AbrirTelefonesCommand { get; }
    public AsyncRelayCommand AbrirEnderecosCommand { get; }

    private readonly IPessoaRepository _pessoaRepository;
    private readonly IPessoaTelefoneRepository _pessoaTelefoneRepository;
    private readonly IPessoaEnderecoRepository _pessoaEnderecoRepository;
    private readonly INavigationService _navigationService;

    public PessoaListaViewModel(
        IPessoaRepository pessoaRepository,
        IPessoaTelefoneRepository pessoaTelefoneRepository,
        IPessoaEnderecoRepository pessoaEnderecoRepository,
        INavigationService navigationService)
    {
        _pessoaRepository = pessoaRepository;
        _pessoaTelefoneRepository = pessoaTelefoneRepository;
        _pessoaEnderecoRepository = pessoaEnderecoRepository;
        _navigationService = navigationService;

        BuscarCommand = new AsyncRelayCommand(Buscar);

        // Paging relies on the PaginaAtual and TotalPaginas set by the last Buscar.
        ProximaPaginaCommand = new RelayCommand(_ =>
        {
            if (PaginaAtual < TotalPaginas)
            {
                PaginaAtual++;
                BuscarCommand.Execute(null); // Dispara a busca de novo
            }
        });

        PaginaAnteriorCommand = new RelayCommand(_ =>
        {
            if (PaginaAtual > 1)
            {
                PaginaAtual--;
                BuscarCommand.Execute(null);
            }
        });

        // Each command casts its parameter to Pessoa, and anything else arrives as null.
        // AbrirCadastro treats null as a new person; the other two return.
        OpenCadastroCommand = new AsyncRelayCommand((p) => AbrirCadastro(p as Models.Pessoa));
        AbrirTelefonesCommand = new AsyncRelayCommand((p) => AbrirTelefones(p as Models.Pessoa));
        AbrirEnderecosCommand = new AsyncRelayCommand((p) => AbrirEnderecos(p as Models.Pessoa));
        ExcluirCommand = new AsyncRelayCommand(Excluir);
    }

    public async Task AbrirCadastro(Models.Pessoa? pessoa = null)
    {
        try
        {
            var usuario = Program.Usuario;

            // A null pessoa means a new registration, which any logged-in user may open. Editing
            // an existing person needs admin rights or being its creator.
            if (usuario == null || (pessoa != null && !usuario.IsAdmin && usuario.Id != pessoa.CreatedBy))
                return;

            var resultado = await _navigationService.AbrirDialogAsync<Models.Pessoa>(() => new Views.Pessoa.Cadastro.PessoaCadastroView(new Views.Pessoa.Cadastro.PessoaCadastroViewModel(_pessoaRepository, pessoa)));

            // A null result means the dialog closed without saving, and the list is left as it
            // was.
            if (resultado == null)
                return;

            // Shows only the saved person, with the filter set to its name and paging reset to 1
            // of 1.
            FiltroNome = resultado.Nome;
            OnPropertyChanged(nameof(FiltroNome));
            Resultados.Clear();
            Resultados.Add(resultado);
            PaginaAtual = 1;
            TotalPaginas = 1;
            OnPropertyChanged(nameof(PaginaAtual));
            OnPropertyChanged(nameof(TotalPaginas));
        }
        catch (Exception ex)
        {
            Log.Error(ex, "AbrirCadastroCommand: PessoaListaViewModel");
        }
    }

    public async Task AbrirTelefones(Models.Pessoa pessoa)
    {
        if (pessoa == null)
            return;

        // The dialog's result is not used here.
        await _navigationService.AbrirDialogAsync<Models.Pessoa>(() => new Views.Pessoa.Telefones.PessoaTelefonesView(new Views.Pessoa.Telefones.PessoaTelefonesViewModel(_pessoaTelefoneRepository, pessoa)));
    }

    public async Task AbrirEnderecos(Models.Pessoa pessoa)
    {
        if (pessoa == null)
            return;

        await _navigationService.AbrirDialogAsync<Models.Pessoa>(() => new Views.Pessoa.Enderecos.PessoaEnderecosView(new Views.Pessoa.Enderecos.PessoaEnderecosViewModel(_pessoaEnderecoRepository, pessoa)));
    }

    private async Task Buscar(object? b)
    {
        try
        {
            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));
            Resultados.Clear();
            // Ele vai ao banco buscar e te devolve a lista e o total de páginas
            var response = await _pessoaRepository.ListarTodosAsync(PaginaAtual, 50, query =>
            {
                if (!string.IsNullOrWhiteSpace(FiltroNome))
                {
                    // The filter is wrapped in % so Like matches it anywhere in Nome or Apelido;
                    // for example, ana matches Mariana.
                    var filtro = $"%{FiltroNome}%";
                    query = query.Where(p => EF.Functions.Like(p.Nome, filtro) || EF.Functions.Like(p.Apelido, filtro));
                }

                return query.OrderBy(p => p.Nome);
            });

            var lista = response.Items; // DESCONSTRUINDO O OBJETO DE RETORNO (Item1 e Item2)
            var total = response.TotalCount;
            // The page count comes from the total row count and is at least 1. 120 rows give
            // ceil(2.4) = 3 pages, and 0 rows give 1.
            TotalPaginas = Math.Max(1, (int)Math.Ceiling(total / 50.0));

            // If the total shrinks, for example after a delete empties the last page, the current
            // page is pulled back to the new last page, and that page is read instead.
            if (PaginaAtual > TotalPaginas)
            {
                PaginaAtual = TotalPaginas;
                // The repeated call reads the corrected page. Both calls then pass through their
                // finally blocks, so the notifications run twice.
                await Buscar(b);
                return;
            }

            foreach (var i in lista)
            {
                Resultados.Add(i);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "BuscarCommand: PessoaListaViewModel");
        }
        finally
        {
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
            OnPropertyChanged(nameof(PaginaAtual));
            OnPropertyChanged(nameof(TotalPaginas));
        }
    }

    private async Task Excluir(object? param)
    {
        try
        {
            if (param is not Models.Pessoa pessoa)
                return;

            var usuario = Program.Usuario;

            // This is the same rule as editing in AbrirCadastro: admin or creator, otherwise the
            // method returns silently.
            if (usuario == null || (!usuario.IsAdmin && usuario.Id != pessoa.CreatedBy))
                return;

            // Se ele clicou no "Não", aborta a missão.
            if (MessageBox.Show($"Tem certeza que deseja excluir {pessoa.Nome}?", "Confirmar exclusão", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return;

            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));
            await _pessoaRepository.RemoverAsync(pessoa.Id);

            // Abre a porta e chama o buscar automático
            await BuscarCommand.ExecuteAsync(null);
        }
        catch (Exception ex)
        {
            // Se der ruim no banco (ela tem telefone preso), registra o erro e avisa
            Serilog.Log.Error(ex, "ExcluirCommand: PessoaListaViewModel");
            // EstaCarregando is reset here because a failure before the reload would leave it set.
            // Unlike the address window, the user is also told the delete failed.
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
            MessageBox.Show("Não foi possível excluir a pessoa.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
