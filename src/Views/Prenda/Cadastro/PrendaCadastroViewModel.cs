/*
 * Backs the form that creates a Prenda or edits an existing one; the mode depends on whether an
 * instance is passed to the constructor. When editing, Salvar writes Nome and TipoSelecionado onto
 * that instance and updates it. Otherwise it builds a new Prenda with a fresh Guid and adds it. In
 * both cases PrendaSalva then receives the saved object. Failures are logged and shown in a
 * message box, and EstaCarregando is cleared in every outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using Serilog;

namespace PrinoZo.Views.Prenda.Cadastro
{
    public class PrendaCadastroViewModel : ViewModelBase
    {
        public event Action<PrinoZo.Models.Prenda>? PrendaSalva;

        public ICommand SalvarCommand { get; }
        public string Nome
        {
            get => _nome;
            set
            {
                if (_nome != value)
                {
                    _nome = value;
                    OnPropertyChanged(nameof(Nome));
                }
            }
        }

        /// <summary>
        /// Lists every value of TipoPrenda, in declaration order, for the type picker.
        /// </summary>
        public IEnumerable<TipoPrenda> Tipos => Enum.GetValues(typeof(TipoPrenda)).Cast<TipoPrenda>();

        public TipoPrenda TipoSelecionado
        {
            get => _tipoSelecionado;
            set
            {
                if (_tipoSelecionado != value)
                {
                    _tipoSelecionado = value;
                    OnPropertyChanged(nameof(TipoSelecionado));
                }
            }
        }
        public bool EstaCarregando { get; set; }
        private string _nome = "";

        private readonly IPrendaRepository _prendaRepository;
        /// <summary>
        /// The caller's own Prenda instance, which is changed in place when editing.
        /// </summary>
        private readonly Models.Prenda? _prendaOriginal;
        private readonly bool _isEdicao = false;
        private TipoPrenda _tipoSelecionado;

        public PrendaCadastroViewModel(IPrendaRepository prendaRepository, Models.Prenda? editPrenda = null)
        {
            _prendaRepository = prendaRepository;
            if (editPrenda != null)
            {
                _prendaOriginal = editPrenda;
                Nome = editPrenda.Nome;
                // A null Tipo falls back to default(TipoPrenda).
                TipoSelecionado = editPrenda.Tipo ?? default;
                _isEdicao = true;
            }
            SalvarCommand = new AsyncRelayCommand(Salvar, PodeSalvar);
            // Registers SalvarCommand under Nome, the only value PodeSalvar reads.
            RegisterCommandForProperty(nameof(Nome), SalvarCommand);
        }

        private bool PodeSalvar(object? b)
        {
            // Only Nome is required; any TipoPrenda is accepted.
            return !string.IsNullOrWhiteSpace(Nome);
        }

        private async Task Salvar(object? b)
        {
            try
            {
                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));

                if (_isEdicao && _prendaOriginal != null)
                {
                    // Atualiza
                    var anterior = (_prendaOriginal.Nome, _prendaOriginal.Tipo);
                    _prendaOriginal.Nome = Nome;
                    // The original instance is changed before the repository call; if the update
                    // throws, the caller's object gets its old values back.
                    _prendaOriginal.Tipo = TipoSelecionado;


                    try
                    {
                        await _prendaRepository.AtualizarAsync(_prendaOriginal);
                    }
                    catch
                    {
                        (_prendaOriginal.Nome, _prendaOriginal.Tipo) = anterior;
                        // Rethrown so the outer catch logs it and shows the error message.
                        throw;
                    }
                    // Raised only after the repository call returns; a failed save is logged and
                    // shown, and the event never fires.
                    PrendaSalva?.Invoke(_prendaOriginal);
                }
                else
                {
                    // Novo registro
                    var Registro = new PrinoZo.Models.Prenda
                    {
                        Id = Guid.NewGuid(),
                        Nome = Nome,
                        Tipo = TipoSelecionado,
                    };
                    // PrendaSalva fires only if AdicionarAsync returns without throwing.
                    await _prendaRepository.AdicionarAsync(Registro);
                    PrendaSalva?.Invoke(Registro);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown; the window stays open.
                Log.Error(ex, $"SalvarCommand: {this.GetType().Name}");
                MessageBox.Show("Não foi possível salvar a prenda.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
            }
        }
    }
}
