using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using Serilog;

namespace PrinoZo.Views.Prenda.Cadastro
{
    /// <summary>
    /// Form for creating or editing a Prenda; the constructor's optional argument decides which,
    /// and PrendaSalva reports the saved instance to whoever opened the form.
    /// </summary>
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
        /// Lists every TipoPrenda value, so a newly added enum member shows up in the picker
        /// without further changes.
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
                // A Prenda with no Tipo shows the enum's default value, and saving writes that
                // value back, so a null Tipo does not survive an edit.
                TipoSelecionado = editPrenda.Tipo ?? default;
                _isEdicao = true;
            }
            SalvarCommand = new AsyncRelayCommand(Salvar, PodeSalvar);
            // Re-evaluates PodeSalvar whenever Nome changes, so the save button follows the text
            // box.
            RegisterCommandForProperty(nameof(Nome), SalvarCommand);
        }

        private bool PodeSalvar(object? b)
        {
            // A name of only spaces counts as empty.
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
                    _prendaOriginal.Nome = Nome;
                    // The original instance is changed before the repository call, so if the
                    // update throws, the caller's object already holds the new values.
                    _prendaOriginal.Tipo = TipoSelecionado;


                    await _prendaRepository.AtualizarAsync(_prendaOriginal);
                    // Raised only after the repository call returns; a failed save is logged and
                    // the event never fires.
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
                    await _prendaRepository.AdicionarAsync(Registro);
                    PrendaSalva?.Invoke(Registro);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, the window gets no message and stays open.
                Log.Error(ex, $"SalvarCommand: {this.GetType().Name}");
            }
            finally
            {
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
            }
        }
    }
}
