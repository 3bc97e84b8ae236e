/*
 * Drives the address window for one person. It pages that person's addresses from
 * IPessoaEnderecoRepository, 50 at a time, into Resultados as editable copies. It also adds new
 * addresses from the Nome, Endereco and Cidade fields, deletes with a permission check and a
 * confirmation, and edits rows in place. Each write ends by refreshing Resultados, either through
 * BuscaEnderecosCommand or by re-inserting the changed item at its index. BuscarEnderecos clears
 * EstaCarregando in its finally block, and that also covers the success paths of Salvar and
 * Excluir.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using Serilog;

namespace PrinoZo.Views.Pessoa.Enderecos;
public class PessoaEnderecosViewModel : ViewModelBase
{
    public bool EstaCarregando { get; set; }
    public string Titulo = "Endereços";
    public string Nome { get; set; } = "";
    public string Cidade { get; set; } = "";
    private string _endereco = "";
    /// <summary>
    /// Only Endereco raises change notification in its setter. Nome and Cidade are announced by
    /// hand in Salvar after being cleared.
    /// </summary>
    public string Endereco { get => _endereco; set { if (_endereco != value) { _endereco = value; OnPropertyChanged(nameof(Endereco)); } } }
    private bool PodeSalvar(object _) => !string.IsNullOrWhiteSpace(Endereco);
    public AsyncRelayCommand SalvarCommand { get; }
    public AsyncRelayCommand ExcluirCommand { get; }
    public ObservableCollection<PessoaEnderecoEditavel> Resultados { get; set; } = [];
    public AsyncRelayCommand BuscaEnderecosCommand { get; }
    public ICommand ProximaPaginaCommand { get; }
    public ICommand PaginaAnteriorCommand { get; }
    /// <summary>
    /// PaginaAtual is 1-based and TotalPaginas comes from the last fetch, so the paging commands
    /// only move between 1 and that total.
    /// </summary>
    public int PaginaAtual { get; set; } = 1;
    public int TotalPaginas { get; set; } = 1;

    public AsyncRelayCommand SalvarEdicaoCommand { get; }
    public RelayCommand EditarCommand { get; }

    private readonly IPessoaEnderecoRepository _pessoaEnderecoRepository;
    private readonly Models.Pessoa _pessoa;

    public PessoaEnderecosViewModel(IPessoaEnderecoRepository pessoaEnderecoRepository, Models.Pessoa pessoa)
    {
        _pessoaEnderecoRepository = pessoaEnderecoRepository;
        _pessoa = pessoa;
        Titulo = "Endereços - " + pessoa.Nome;
        SalvarCommand = new AsyncRelayCommand(Salvar, PodeSalvar);
        ExcluirCommand = new AsyncRelayCommand(Excluir);
        BuscaEnderecosCommand = new AsyncRelayCommand(BuscarEnderecos);

        ProximaPaginaCommand = new RelayCommand(_ =>
        {
            if (PaginaAtual < TotalPaginas)
            {
                PaginaAtual++;
                BuscaEnderecosCommand.Execute(null);
            }
        });

        PaginaAnteriorCommand = new RelayCommand(_ =>
        {
            if (PaginaAtual > 1)
            {
                PaginaAtual--;
                BuscaEnderecosCommand.Execute(null);
            }
        });

        SalvarEdicaoCommand = new AsyncRelayCommand(SalvarEdicao);

        EditarCommand = new RelayCommand(Editar);

        // Registers SalvarCommand with ViewModelBase against Endereco, the only property
        // PodeSalvar reads. PodeSalvar rejects blank or whitespace-only text.
        RegisterCommandForProperty(nameof(Endereco), SalvarCommand);
    }


    private async Task BuscarEnderecos(object? b)
    {
        try
        {
            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));
            // Clearing before the await empties the list while the query runs, and a failed query
            // leaves it empty.
            Resultados.Clear();
            // Ele vai ao banco buscar e te devolve a lista e o total de páginas
            var response = await _pessoaEnderecoRepository.ListarTodosAsync(PaginaAtual, 50, query =>
            {
                if (_pessoa != null)
                {
                    // Restricts rows to the current person. Within that, rows are ordered by Nome
                    // and read in pages of 50.
                    query = query.Where(p => p.PessoaId == _pessoa.Id);
                }

                return query.OrderBy(p => p.Nome);
            });

            var lista = response.Items; // DESCONSTRUINDO O OBJETO DE RETORNO (Item1 e Item2)
            TotalPaginas = response.TotalPaginas;

            // Keeps PaginaAtual within range when the total shrinks, for example from 3 to 2 after
            // a delete.
            if (PaginaAtual > TotalPaginas)
            {
                PaginaAtual = TotalPaginas;
            }

            // Converte os dados do banco para o modelo editável da UI
            foreach (var endereco in lista)
            {
                // Each entity is copied into a PessoaEnderecoEditavel with EmEdicao false, so a
                // reload leaves every row out of edit mode.
                Resultados.Add(new PessoaEnderecoEditavel
                {
                    Id = endereco.Id,
                    PessoaId = endereco.PessoaId,
                    Nome = endereco.Nome,
                    Endereco = endereco.Endereco,
                    Cidade = endereco.Cidade,
                    Pessoa = endereco.Pessoa,
                    CreatedAt = endereco.CreatedAt,
                    CreatedBy = endereco.CreatedBy,
                    EmEdicao = false
                });
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "BuscarEnderecosCommand: PessoaEnderecosViewModel");
        }
        finally
        {
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
            OnPropertyChanged(nameof(PaginaAtual));
            OnPropertyChanged(nameof(TotalPaginas));
        }
    }

    private async Task Salvar(object? b)
    {
        try
        {
            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));

            // The Id is generated here, and the row is tied to the window's person both by
            // PessoaId and by the Pessoa reference.
            var novoEndereco = new PessoaEndereco
            {
                Id = Guid.NewGuid(),
                PessoaId = _pessoa.Id,
                Nome = Nome,
                Endereco = Endereco,
                Pessoa = _pessoa,
                Cidade = Cidade
            };

            await _pessoaEnderecoRepository.AdicionarAsync(novoEndereco);
            // The inputs are cleared only after AdicionarAsync completes, so a failed insert
            // leaves the typed values in place.
            Nome = string.Empty;
            Endereco = string.Empty;
            Cidade = string.Empty;
            OnPropertyChanged(nameof(Nome));
            OnPropertyChanged(nameof(Endereco));
            OnPropertyChanged(nameof(Cidade));
            // EstaCarregando is not reset on this path; the reload's finally block does it.
            BuscaEnderecosCommand.Execute(null);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "SalvarCommand: PessoaEnderecosViewModel");
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }

    private async Task Excluir(object? param)
    {
        try
        {
            if (param is not PessoaEnderecoEditavel endereco)
                return;

            var usuario = Program.Usuario;

            // Only an admin or the user who created the address may delete it. With no logged-in
            // user, or for anyone else, the method returns without a message.
            if (usuario == null || (!usuario.IsAdmin && usuario.Id != endereco.CreatedBy))
                return;

            // Se a resposta for NÃO, aborta.
            if (MessageBox.Show($"Tem certeza que deseja excluir {endereco.Endereco}?", "Confirmar exclusão", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                return;

            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));
            await _pessoaEnderecoRepository.RemoverAsync(endereco.Id);
            // Awaiting the reload keeps EstaCarregando set until the refreshed list is in.
            await BuscaEnderecosCommand.ExecuteAsync(null);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "ExcluirCommand: PessoaEnderecosViewModel");
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }

    public void Editar(object? param)
    {
        if (param is PessoaEnderecoEditavel endereco)
        {
            // Acha a posição do item na lista:
            int index = Resultados.IndexOf(endereco);

            // Desliga o modo de edição de qualquer outro item (exceto o que você clicou):
            foreach (var item in Resultados)
            {
                // Rows are matched by Id rather than by reference. The result is that only one row
                // is in edit mode after this loop and the line below.
                if (item.Id != endereco.Id)
                    item.EmEdicao = false;
            }

            // The Novo* fields are working copies. Edits go into them, and the stored Nome, Cidade
            // and Endereco change only in SalvarEdicao.
            endereco.EmEdicao = true;
            // Copio os dados guardados antes (para recuperar caso cancelar)
            endereco.NovoNome = endereco.Nome;
            endereco.NovoCidade = endereco.Cidade;
            endereco.NovoEndereco = endereco.Endereco;

            // Remove e reinsere para obrigar o ListView a desenhar o card de edição no mesmo Index
            Resultados.RemoveAt(index);
            Resultados.Insert(index, endereco);
        }
    }

    public async Task SalvarEdicao(object? param)
    {
        if (param is not PessoaEnderecoEditavel item)
            return;

        // This is the same rule as PodeSalvar. A blank new address is ignored and the row stays in
        // edit mode.
        if (string.IsNullOrWhiteSpace(item.NovoEndereco))
            return;

        int index = Resultados.IndexOf(item);

        item.Nome = item.NovoNome;
        // A null NovoCidade is stored as an empty string, while NovoNome is copied as is.
        item.Cidade = item.NovoCidade ?? string.Empty;
        item.Endereco = item.NovoEndereco;

        // The edited row object itself is handed to the repository for the update.
        await _pessoaEnderecoRepository.AtualizarAsync(item);

        item.EmEdicao = false;

        // Re-inserting at the same index redraws the row in read mode, as in Editar.
        Resultados.RemoveAt(index);
        Resultados.Insert(index, item);
    }
}
