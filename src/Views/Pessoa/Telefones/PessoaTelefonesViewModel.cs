/*
 * Backs the phone window of one person. It pages through that person's phones 50 at a time, adds a
 * new phone from Descricao and Telefone, deletes a phone after a permission check and a
 * confirmation, and edits a row in place. Each row is wrapped in a PessoaTelefoneEditavel whose
 * EmEdicao flag and Novo fields hold the edit state. After an add or a delete, the current page is
 * read again through BuscaTelefonesCommand. BuscarTelefones itself raises the notifications for
 * the loading flag and both page counters, which are plain auto-properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using Serilog;

namespace PrinoZo.Views.Pessoa.Telefones
{
    public class PessoaTelefonesViewModel : ViewModelBase
    {
        /// <summary>
        /// Plain auto-property; each method that changes it raises the change notification by hand.
        /// </summary>
        public bool EstaCarregando { get; set; }
        public string Titulo = "Telefones";
        /// <summary>
        /// Raises no notification of its own, so Salvar notifies after clearing it.
        /// </summary>
        public string Descricao { get; set; } = "";
        public string Telefone
        {
            get => _telefone;
            set
            {
                if (_telefone != value)
                {
                    _telefone = value;
                    OnPropertyChanged(nameof(Telefone));
                }
            }
        }
        /// <summary>
        /// Only Telefone is required; an empty Descricao is allowed.
        /// </summary>
        private bool PodeSalvar(object? b)
        {
            return !string.IsNullOrWhiteSpace(Telefone);
        }



        public AsyncRelayCommand SalvarCommand { get; }
        public AsyncRelayCommand ExcluirCommand { get; }
        public AsyncRelayCommand BuscaTelefonesCommand { get; }
        public ICommand ProximaPaginaCommand { get; }
        public ICommand PaginaAnteriorCommand { get; }
        public AsyncRelayCommand SalvarEdicaoCommand { get; }
        public RelayCommand EditarCommand { get; }


        /// <summary>
        /// One-based. The paging commands keep it between 1 and TotalPaginas, and BuscarTelefones
        /// pulls it back into range after a read.
        /// </summary>
        public int PaginaAtual { get; set; } = 1;
        public int TotalPaginas { get; set; } = 1;
        public ObservableCollection<PessoaTelefoneEditavel> Resultados { get; set; } = new ObservableCollection<PessoaTelefoneEditavel>();


        private string _telefone = "";

        private readonly Data.Repositories.Interfaces.IPessoaTelefoneRepository _pessoaTelefoneRepository;
        private readonly PrinoZo.Models.Pessoa _pessoa;
        public PessoaTelefonesViewModel(Data.Repositories.Interfaces.IPessoaTelefoneRepository pessoaTelefoneRepository, PrinoZo.Models.Pessoa pessoa)
        {
            _pessoaTelefoneRepository = pessoaTelefoneRepository;
            _pessoa = pessoa;
            Titulo = "Telefones - " + pessoa.Nome;

            SalvarCommand = new AsyncRelayCommand(Salvar, PodeSalvar);
            ExcluirCommand = new AsyncRelayCommand(Excluir);
            BuscaTelefonesCommand = new AsyncRelayCommand(BuscarTelefones);
            // Advances only while pages remain. The new page number reaches the view when
            // BuscarTelefones raises PaginaAtual in its finally block.
            ProximaPaginaCommand = new RelayCommand(_ =>
            {
                if (PaginaAtual < TotalPaginas)
                {
                    PaginaAtual++;
                    BuscaTelefonesCommand.Execute(null);
                }
            });
            PaginaAnteriorCommand = new RelayCommand(_ =>
            {
                if (PaginaAtual > 1)
                {
                    PaginaAtual--;
                    BuscaTelefonesCommand.Execute(null);
                }
            });
            SalvarEdicaoCommand = new AsyncRelayCommand(SalvarEdicao);
            EditarCommand = new RelayCommand(Editar!);

            // Registers SalvarCommand under the Telefone property name, the only value PodeSalvar
            // reads.
            RegisterCommandForProperty(nameof(Telefone), SalvarCommand);
        }

        private async Task BuscarTelefones(object? b)
        {
            try
            {
                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));
                // The list is emptied before the read, so if the repository call throws, the
                // window shows no rows.
                Resultados.Clear();


                // The second value is the row count; the page count is worked out from it below.
                var (itens, total) = await _pessoaTelefoneRepository.ListarTodosAsync(PaginaAtual, 50,
                    query =>
                    {
                        // Restricts the rows to the person this view model was built for.
                        if (_pessoa != null)
                            query = query.Where(p => p.PessoaId == _pessoa.Id);
                        return query.OrderBy(p => p.Descricao);
                    });



                // Example: 120 rows give Math.Ceiling(2.4) = 3 pages. 0 rows give 0, which is
                // raised to 1 so there is always a page 1 to show.
                TotalPaginas = Math.Max(1, (int)Math.Ceiling(total / 50.0));
                // Keeps the current page in range when rows were removed, for example after
                // deleting the last phone on the last page, and reads that page instead.
                if (PaginaAtual > TotalPaginas)
                {
                    PaginaAtual = TotalPaginas;
                    // Example: page 3 is requested but 100 rows remain, so TotalPaginas is 2. This
                    // second pass reads page 2, where the range check no longer triggers.
                    await BuscarTelefones(b);
                    return;
                }

                foreach (var Registro in itens)
                {
                    // Each stored phone is copied into an editable wrapper that starts outside
                    // edit mode; the list shows these copies.
                    Resultados.Add(new PessoaTelefoneEditavel
                    {
                        Id = Registro.Id,
                        PessoaId = Registro.PessoaId,
                        Telefone = Registro.Telefone,
                        Descricao = Registro.Descricao,
                        Pessoa = Registro.Pessoa,
                        CreatedAt = Registro.CreatedAt,
                        CreatedBy = Registro.CreatedBy,
                        EmEdicao = false
                    });
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"BuscarTelefonesCommand: {this.GetType().Name}");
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
                // A new phone gets a fresh Guid and is tied to the person given to the
                // constructor.
                var Registro = new PrinoZo.Models.PessoaTelefone
                {
                    Id = Guid.NewGuid(),
                    PessoaId = _pessoa.Id,
                    Descricao = Descricao,
                    Telefone = Telefone,
                    Pessoa = _pessoa
                };
                await _pessoaTelefoneRepository.AdicionarAsync(Registro);
                Descricao = string.Empty;
                Telefone = string.Empty;
                OnPropertyChanged(nameof(Descricao));
                OnPropertyChanged(nameof(Telefone));
                // On success EstaCarregando stays true here; the finally block of BuscarTelefones,
                // run by this command, clears it.
                BuscaTelefonesCommand.Execute(null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"SalvarCommand: {this.GetType().Name}");
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
            }
        }
        private async Task Excluir(object? param)
        {
            try
            {
                if (param is PessoaTelefoneEditavel Registro)
                {
                    var Usuario = Program.Usuario;
                    // Only an administrator or the user who created the phone may delete it.
                    // Anyone else, or a missing user, returns without a message.
                    if(Usuario is null || (!Usuario.IsAdmin && Usuario.Id != Registro.CreatedBy))
                        return;

                    var result = MessageBox.Show($"Tem certeza que deseja excluir {Registro.Telefone}?", "Confirmar exclusão", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    // With Yes/No buttons, any answer other than No goes on to delete.
                    if (result == MessageBoxResult.No)
                    {
                        return;
                    }
                    EstaCarregando = true;
                    OnPropertyChanged(nameof(EstaCarregando));
                    await _pessoaTelefoneRepository.RemoverAsync(Registro.Id);
                    // The page is read again after removal, and BuscarTelefones clears
                    // EstaCarregando when it finishes.
                    await BuscaTelefonesCommand.ExecuteAsync(null);

                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"ExcluirCommand: {this.GetType().Name}");
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
                MessageBox.Show("Não foi possível excluir o telefone.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void Editar(object param)
        {
            if (param is PessoaTelefoneEditavel Registro)
            {
                // Registro must be in Resultados, because this index is used to put it back at the
                // same position.
                var index = Resultados.IndexOf(Registro);

                // Iniciar edição do selecionado
                foreach (var p in Resultados)
                {
                    // Every other row leaves edit mode, so only one row is edited at a time.
                    if (p.Id != Registro.Id)
                        p.EmEdicao = false;
                }

                Registro.EmEdicao = true;
                // The edit fields start from the stored values, so saving without changes writes
                // the same data back.
                Registro.NovoTelefone = Registro.Telefone;
                Registro.NovaDescricao = Registro.Descricao;
                // Removing and reinserting the same object at its index makes the collection raise
                // change notifications for that row, so the list redraws it in edit mode.
                Resultados.RemoveAt(index);
                Resultados.Insert(index, Registro);
            }
        }

        public async Task SalvarEdicao(object? param)
        {
            if (param is PessoaTelefoneEditavel item)
            {
                // A blank new number is ignored and the row stays in edit mode; a blank
                // description is accepted.
                if (string.IsNullOrWhiteSpace(item.NovoTelefone)) return;

                var index = Resultados.IndexOf(item);
                var anterior = (item.Telefone, item.Descricao);
                item.Telefone = item.NovoTelefone;
                item.Descricao = item.NovaDescricao;

                // Telefone and Descricao are overwritten before this call; if it throws they get
                // their stored values back and the row stays in edit mode.
                try
                {
                    await _pessoaTelefoneRepository.AtualizarAsync(item);
                }
                catch (Exception ex)
                {
                    (item.Telefone, item.Descricao) = anterior;
                    Log.Error(ex, $"SalvarEdicaoCommand: {this.GetType().Name}");
                    MessageBox.Show("Não foi possível salvar o telefone.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Reached only after a successful update. The row leaves edit mode and is
                // reinserted at its old index so the list redraws it.
                item.EmEdicao = false;
                Resultados.RemoveAt(index);
                Resultados.Insert(index, item);
            }
        }
    }
}
