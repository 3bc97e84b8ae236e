/*
 * Backs the festival form for both creating and editing. Dates are held as dd/MM/yyyy text and
 * parsed with the invariant culture only when saving. SalvarCommand is enabled only when every
 * required field is filled and each date has ten characters. It is re-checked whenever one of the
 * registered properties changes. Saving either writes the form into the festival passed to the
 * constructor and updates it, putting the old values back if the update fails, or inserts a new
 * festival. FestaSalva is raised only after the repository call succeeds.
 */
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Views.Festa.Lista;
using Microsoft.Win32;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace PrinoZo.Views.Festa.Cadastro
{
    public class FestaCadastroViewModel : ViewModelBase
    {
        private readonly IFestaRepository _festaRepository;
        /// <summary>
        /// Set, together with _isEdicao, only when the constructor gets a festival. In edit mode
        /// this same instance is changed in place and handed back through FestaSalva.
        /// </summary>
        private readonly Models.Festa? _festaOriginal;
        private readonly bool _isEdicao;

        /// <summary>
        /// Text fields start empty, so a new form begins with saving disabled.
        /// </summary>
        private string _nome = "";
        private string _dataInicio = "";
        private string _dataTermino = "";
        private string _vencimentoPromossoria = "";
        private string _responsavelPromossoria = "";
        private byte[]? _logotipo;

        /// <summary>
        /// Carries the saved instance. It is raised once per successful save and never after a
        /// failure.
        /// </summary>
        public event Action<Models.Festa>? FestaSalva;
        /// <summary>
        /// Plain property. Salvar raises its change notification by hand around the save.
        /// </summary>
        public bool EstaCarregando { get; set; } = false;

        public string Nome
        {
            get => _nome;
            // The value is compared first, so assigning the same text does not raise a
            // notification or re-check SalvarCommand.
            set { if (_nome != value) { _nome = value; OnPropertyChanged(nameof(Nome)); } }
        }

        /// <summary>
        /// Local does not notify. Cidade notifies, so SalvarCommand re-checks PodeSalvar.
        /// </summary>
        public string Local { get; set; } = "";
        private string _cidade = "";
        public string Cidade
        {
            get => _cidade;
            set { if (_cidade != value) { _cidade = value; OnPropertyChanged(nameof(Cidade)); } }
        }

        public string DataInicio
        {
            get => _dataInicio;
            set { if (_dataInicio != value) { _dataInicio = value; OnPropertyChanged(nameof(DataInicio)); } }
        }

        public string DataTermino
        {
            get => _dataTermino;
            set { if (_dataTermino != value) { _dataTermino = value; OnPropertyChanged(nameof(DataTermino)); } }
        }

        public string VencimentoPromossoria
        {
            get => _vencimentoPromossoria;
            set { if (_vencimentoPromossoria != value) { _vencimentoPromossoria = value; OnPropertyChanged(nameof(VencimentoPromossoria)); } }
        }

        public string ResponsavelPromossoria
        {
            get => _responsavelPromossoria;
            set { if (_responsavelPromossoria != value) { _responsavelPromossoria = value; OnPropertyChanged(nameof(ResponsavelPromossoria)); } }
        }

        public byte[]? Logotipo
        {
            get => _logotipo;
            // Notifies on every assignment, even when the same array is set again.
            set { _logotipo = value; OnPropertyChanged(nameof(Logotipo)); }
        }

        public ICommand SalvarCommand { get; }
        public ICommand SelecionarLogotipoCommand { get; }

        /// <summary>
        /// In edit mode the dates are formatted as dd/MM/yyyy with the invariant culture, which is
        /// the same pattern ParseExact uses in Salvar. Unchanged dates therefore parse back to the
        /// same day. A four-digit year gives exactly the ten characters PodeSalvar requires.
        /// </summary>
        public FestaCadastroViewModel(IFestaRepository festaRepository, Models.Festa? editFesta = null)
        {
            _festaRepository = festaRepository;

            if (editFesta != null)
            {
                _festaOriginal = editFesta;
                _isEdicao = true;

                Nome = editFesta.Nome;
                Local = editFesta.Local;
                // Null Cidade and ResponsavelPromossoria become empty strings, so PodeSalvar keeps
                // saving disabled until they are filled.
                Cidade = editFesta.Cidade ?? "";
                DataInicio = editFesta.DataInicio.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                DataTermino = editFesta.DataTermino.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                VencimentoPromossoria = editFesta.VencimentoPromossoria.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                ResponsavelPromossoria = editFesta.ResponsavelPromossoria ?? "";
                Logotipo = editFesta.Logotipo;
            }

            SelecionarLogotipoCommand = new RelayCommand(SelecionarLogotipo);
            // PodeSalvar is the command's can-execute check. Save stays disabled while it returns
            // false.
            SalvarCommand = new AsyncRelayCommand(Salvar, PodeSalvar);

            // Ties each field that PodeSalvar reads to SalvarCommand, so editing that field
            // re-evaluates whether saving is allowed. Local is not in this list because PodeSalvar
            // does not read it.
            RegisterCommandForProperty(nameof(Nome), SalvarCommand);
            RegisterCommandForProperty(nameof(DataInicio), SalvarCommand);
            RegisterCommandForProperty(nameof(DataTermino), SalvarCommand);
            RegisterCommandForProperty(nameof(Cidade), SalvarCommand);
            RegisterCommandForProperty(nameof(VencimentoPromossoria), SalvarCommand);
            RegisterCommandForProperty(nameof(ResponsavelPromossoria), SalvarCommand);
        }

        /// <summary>
        /// Checks only presence and length, not the calendar. For example, a date typed with a
        /// one-digit day and month is eight characters, so saving stays disabled. A ten-character
        /// value that is not a real day passes here and is rejected later by ParseExact in Salvar.
        /// </summary>
        private bool PodeSalvar(object? b) =>
            !string.IsNullOrWhiteSpace(Nome) &&
            !string.IsNullOrWhiteSpace(DataInicio) &&
            !string.IsNullOrWhiteSpace(DataTermino) &&
            !string.IsNullOrWhiteSpace(VencimentoPromossoria) &&
            !string.IsNullOrWhiteSpace(ResponsavelPromossoria) &&
            !string.IsNullOrWhiteSpace(Cidade) &&
            DataInicio.Length == 10 && DataTermino.Length == 10 && VencimentoPromossoria.Length == 10;

        /// <summary>
        /// Reads the whole chosen image into memory. If the dialog is cancelled, Logotipo is left
        /// unchanged. Errors are only logged, and the user sees no message.
        /// </summary>
        private void SelecionarLogotipo(object? b)
        {
            try
            {
                var dlg = new OpenFileDialog { Filter = "Imagens|*.jpg;*.jpeg;*.png;*.bmp" };
                if (dlg.ShowDialog() == true)
                    Logotipo = File.ReadAllBytes(dlg.FileName);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "SelecionarLogotipoCommand: FestaCadastroViewModel");
            }
        }

        /// <summary>
        /// Sets the busy flag, parses all three dates before touching any festival, then takes the
        /// edit branch or the insert branch. A bad date therefore stops the save before any object
        /// or repository call is changed.
        /// </summary>
        private async Task Salvar(object? b)
        {
            try
            {
                EstaCarregando = true;
                OnPropertyChanged("EstaCarregando");

                // ParseExact uses InvariantCulture so the dd/MM/yyyy pattern does not depend on
                // the machine's locale. A parse failure lands in its catch block, which tells the
                // user, and FestaSalva is not raised.
                var dataInicio = DateTime.ParseExact(DataInicio, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                var dataTermino = DateTime.ParseExact(DataTermino, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                var vencimento = DateTime.ParseExact(VencimentoPromossoria, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                // Editing writes straight into the instance the caller passed in, so a list
                // already showing it reflects the new values without a reload.
                if (_isEdicao && _festaOriginal != null)
                {
                    // A failed update puts the caller's instance back as it was.
                    var anterior = (_festaOriginal.Nome, _festaOriginal.Local, _festaOriginal.Cidade, _festaOriginal.Logotipo,
                        _festaOriginal.DataInicio, _festaOriginal.DataTermino, _festaOriginal.VencimentoPromossoria, _festaOriginal.ResponsavelPromossoria);
                    // The snapshot above is taken before these writes, so the catch below can
                    // restore all eight fields together.
                    _festaOriginal.Nome = Nome;
                    _festaOriginal.Local = Local;
                    _festaOriginal.Cidade = Cidade;
                    _festaOriginal.Logotipo = Logotipo;
                    _festaOriginal.DataInicio = dataInicio;
                    _festaOriginal.DataTermino = dataTermino;
                    _festaOriginal.VencimentoPromossoria = vencimento;
                    _festaOriginal.ResponsavelPromossoria = ResponsavelPromossoria;

                    try
                    {
                        await _festaRepository.AtualizarAsync(_festaOriginal);
                    }
                    catch
                    {
                        (_festaOriginal.Nome, _festaOriginal.Local, _festaOriginal.Cidade, _festaOriginal.Logotipo,
                            _festaOriginal.DataInicio, _festaOriginal.DataTermino, _festaOriginal.VencimentoPromossoria, _festaOriginal.ResponsavelPromossoria) = anterior;
                        // Rethrows after the restore so the outer handler logs the error and shows
                        // the failure message. FestaSalva is skipped.
                        throw;
                    }
                    FestaSalva?.Invoke(_festaOriginal);
                }
                else
                {
                    // The Id is generated here, before the repository call, so the object raised
                    // through FestaSalva already has its key.
                    var festa = new Models.Festa
                    {
                        Id = Guid.NewGuid(),
                        Nome = Nome,
                        Local = Local,
                        Cidade = Cidade,
                        Logotipo = Logotipo,
                        DataInicio = dataInicio,
                        DataTermino = dataTermino,
                        VencimentoPromossoria = vencimento,
                        ResponsavelPromossoria = ResponsavelPromossoria,
                    };

                    await _festaRepository.AdicionarAsync(festa);
                    // Raised only when AdicionarAsync completes without throwing.
                    FestaSalva?.Invoke(festa);
                }
            }
            catch (FormatException)
            {
                // Reached when any of the three dates does not match dd/MM/yyyy or is not a real
                // day, for example day 31 in month 2. The form stays open with its input
                // unchanged.
                MessageBox.Show("Informe datas válidas no formato dd/MM/aaaa.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "SalvarCommand: FestaCadastroViewModel");
                MessageBox.Show("Não foi possível salvar a festa.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success and on every failure, so the busy indicator is always cleared.
                EstaCarregando = false;
                OnPropertyChanged("EstaCarregando");
            }
        }
    }
}
