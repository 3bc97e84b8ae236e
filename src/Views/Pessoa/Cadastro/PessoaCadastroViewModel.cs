/*
 * Backs a person registration form that creates a new person or edits an existing one. When the
 * constructor receives a person, it copies that person's fields into the form and saves write back
 * into the same object through the repository update. Otherwise, saving adds a new person with a
 * fresh Guid. Saving is allowed only while Nome holds non-whitespace text. PessoaSalva fires with
 * the saved object only after the repository call succeeds. Any failure is logged and shown in a
 * message box, and EstaCarregando stays true for the whole save.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace PrinoZo.Views.Pessoa.Cadastro
{
    public class PessoaCadastroViewModel : ViewModelBase
    {
        private readonly IPessoaRepository _pessoaRepository;
        private readonly Models.Pessoa? _pessoaOriginal;
        /// <summary>
        /// True only when the constructor received a non-null person, which makes Salvar update
        /// that person instead of adding a new one.
        /// </summary>
        private readonly bool _isEdicao;
        public event Action<Models.Pessoa>? PessoaSalva;

        private string _nome = "";
        public string Nome
        {
            get => _nome;
            set { if (_nome != value) { _nome = value; OnPropertyChanged(nameof(Nome)); } }
        }

        /// <summary>
        /// Unlike Nome and CPF_CNPJ, this property raises no change notification, so changes made
        /// in code do not refresh the form.
        /// </summary>
        public string Apelido { get; set; } = "";

        private string _cpfCnpj = "";
        public string CPF_CNPJ
        {
            get => _cpfCnpj;
            set { if (_cpfCnpj != value) { _cpfCnpj = value; OnPropertyChanged(nameof(CPF_CNPJ)); } }
        }

        /// <summary>
        /// Change notifications for this flag are raised by hand in Salvar.
        /// </summary>
        public bool EstaCarregando { get; set; }
        public ICommand SalvarCommand { get; }
        public PessoaCadastroViewModel(IPessoaRepository pessoaRepository, Models.Pessoa? editPessoa = null)
        {
            _pessoaRepository = pessoaRepository;

            if (editPessoa != null)
            {
                _pessoaOriginal = editPessoa;
                _isEdicao = true;
                Nome = editPessoa.Nome;
                Apelido = editPessoa.Apelido ?? "";
                CPF_CNPJ = editPessoa.CPF_CNPJ ?? "";
            }

            SalvarCommand = new AsyncRelayCommand(Salvar, PodeSalvar);
            // Re-runs PodeSalvar whenever Nome changes; without this the save button keeps its
            // enabled state from construction.
            RegisterCommandForProperty(nameof(Nome), SalvarCommand);
        }

        /// <summary>
        /// For example, a Nome of "   " returns false and the command stays disabled.
        /// </summary>
        private bool PodeSalvar(object? b) => !string.IsNullOrWhiteSpace(Nome);

        private async Task Salvar(object? b)
        {
            try
            {
                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));

                // The edited object is changed in place before the update call; a failed update
                // puts its old values back, so callers holding it never see unsaved values.
                if (_isEdicao && _pessoaOriginal != null)
                {
                    // Snapshot of the three fields taken before they are overwritten, so they can
                    // be restored.
                    var anterior = (_pessoaOriginal.Nome, _pessoaOriginal.Apelido, _pessoaOriginal.CPF_CNPJ);
                    _pessoaOriginal.Nome = Nome;
                    _pessoaOriginal.Apelido = Apelido;
                    _pessoaOriginal.CPF_CNPJ = CPF_CNPJ;

                    try
                    {
                        await _pessoaRepository.AtualizarAsync(_pessoaOriginal);
                    }
                    catch
                    {
                        (_pessoaOriginal.Nome, _pessoaOriginal.Apelido, _pessoaOriginal.CPF_CNPJ) = anterior;
                        // Rethrown so the outer catch logs the error and shows the message, and
                        // PessoaSalva is skipped.
                        throw;
                    }
                    PessoaSalva?.Invoke(_pessoaOriginal);
                }
                else
                {
                    var Registro = new Models.Pessoa
                    {
                        Id = Guid.NewGuid(),
                        Nome = Nome,
                        Apelido = Apelido,
                        CPF_CNPJ = CPF_CNPJ
                    };

                    await _pessoaRepository.AdicionarAsync(Registro);
                    PessoaSalva?.Invoke(Registro);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SalvarCommand: PessoaCadastroViewModel");
                MessageBox.Show("Não foi possível salvar a pessoa.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success and on failure alike, so the loading state is always cleared.
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
            }
        }
    }
}
