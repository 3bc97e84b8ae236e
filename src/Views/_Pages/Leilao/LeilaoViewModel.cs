/*
 * Drives the auction screen for one separated prize of a festa: it loads the lot, lets the
 * operator pick the winning bidder, the person the lot is donated to and the donor, and records
 * the result. CarregaLote must run first, because it sets the starting value, the lot suffix, the
 * day's sequence number and the day's summary that a save later uses. Finalizar, Guardar and
 * Releiloar all go through SalvaFestaLeilao, which writes the auction record, marks the prize as
 * auctioned, creates a receivable and queues the receipts; Pausar only stores the current bid on
 * the prize. Picking a bidder also loads that person's open receivables, which
 * FiltrarContasReceber narrows by due date. EstaCarregando is a busy flag shared by every command
 * and feeds the enable checks of the save and pause commands.
 */
using PrinoZo.Data;
using PrinoZo.Data.Repositories;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Impressoes;
using PrinoZo.Models;
using PrinoZo.Services.Navigation;
using PrinoZo.Services.Printing;
using PrinoZo.Views._Pages.FestaLeiloes;
using PrinoZo.Views._Pages.HomePage;
using PrinoZo.Views.Pessoa.Lista;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;

namespace PrinoZo.Views._Pages.Leilao
{
    public class LeilaoViewModel : ViewModelBase
    {
        // Dependências
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Several of these are only passed on: VoltarFesta hands the full set, in this order, to
        /// the FestaLeiloesViewModel it creates.
        /// </summary>
        private readonly IFestaPrendaSeparadaRepository _festaPrendaSeparadaRepository;
        private readonly IFestaLeilaoRepository _festaLeilaoRepository;
        private readonly IFestaCaixaRepository _festaCaixaRepository;
        private readonly IPessoaRepository _pessoaRepository;
        private readonly IPessoaTelefoneRepository _pessoaTelefoneRepository;
        private readonly IPessoaEnderecoRepository _pessoaEnderecoRepository;
        private readonly IContaReceberRepository _contaReceberRepository;
        private readonly IContaReceberHistoricoRepository _contaReceberHistoricoRepository;
        private readonly IPrendaRepository _prendaRepository;
        private readonly IUsuarioLogadoRepository _usuarioLogadoRepository;
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

        /// <summary>
        /// All receipts and notes are queued here rather than printed directly.
        /// </summary>
        private readonly IPrintQueue _printQueue;

        // Propriedades
        public FestaPrendaSeparada FestaPrendaSeparada { get; }

        public string Descricao { get; set; } = string.Empty;

        /// <summary>
        /// Day sequence number for this lot, set by CarregaLote to the count of today's lots of the
        /// same kind plus one, and copied into the saved FestaLeilao.
        /// </summary>
        public int Sequencia { get; set; }

        /// <summary>
        /// Day summary figures filled by CarregarResumoDia; these setters raise no notification, so
        /// that method raises it itself.
        /// </summary>
        public int QuantidadeTotalGado { get; private set; }
        public decimal ValorTotalGado { get; private set; }

        public int QuantidadeTotalDiversos { get; private set; }
        public decimal ValorTotalDiversos { get; private set; }

        /// <summary>
        /// Pending cattle lots for the whole festa, as returned by
        /// ObterQuantidadeGadoPendenteAsync.
        /// </summary>
        public int QuantidadeRestanteGado { get; private set; }

        private string _nomeArrematador = string.Empty;
        private string _nomeDoacaoPessoa = string.Empty;
        private string _nomeDoadoPor = string.Empty;
        /// <summary>
        /// The selected people; the Nome strings below are what the view shows, and each select or
        /// clear method updates a person and its name together. Only Arrematador is required for a
        /// save.
        /// </summary>
        public Models.Pessoa? Arrematador { get; set; }
        public Models.Pessoa? DoacaoPessoa { get; set; }
        public Models.Pessoa? DoadoPor { get; set; }
        public string NomeArrematador
        {
            get => _nomeArrematador;
            set
            {
                if (_nomeArrematador != value)
                {
                    _nomeArrematador = value;
                    OnPropertyChanged(nameof(NomeArrematador));
                }
            }
        }
        public string NomeDoacaoPessoa
        {
            get => _nomeDoacaoPessoa;
            set
            {
                if (_nomeDoacaoPessoa != value)
                {
                    _nomeDoacaoPessoa = value;
                    OnPropertyChanged(nameof(NomeDoacaoPessoa));
                }
            }
        }
        public string NomeDoadoPor
        {
            get => _nomeDoadoPor;
            set
            {
                if (_nomeDoadoPor != value)
                {
                    _nomeDoadoPor = value;
                    OnPropertyChanged(nameof(NomeDoadoPor));
                }
            }
        }


        /// <summary>
        /// Text form of the bid as typed, in Brazilian format; every change is parsed into
        /// ValorArrematadoDecimal, which is the value the checks and the save use.
        /// </summary>
        private string _valorArrematado = "0,00";
        public string ValorArrematado
        {
            get => _valorArrematado;
            set
            {
                if (_valorArrematado != value)
                {
                    _valorArrematado = value;
                    OnPropertyChanged(nameof(ValorArrematado));

                    // A null value skips parsing and leaves the previous decimal in place.
                    if (value != null)
                    {
                        // pt-BR with NumberStyles.Any makes the comma the decimal mark and the dot
                        // a thousands separator: "1.234,56" gives 1234.56.
                        if (decimal.TryParse(value, NumberStyles.Any, new CultureInfo("pt-BR"), out var resultDecimal))
                        {
                            ValorArrematadoDecimal = resultDecimal;
                        }
                        // A cleared or unparsable amount counts as zero, so no amount other than
                        // the one on screen can be saved.
                        else
                        {
                            ValorArrematadoDecimal = 0;
                        }
                    }
                }
            }
        }

        private decimal _valorArrematadoDecimal = 0;
        /// <summary>
        /// Numeric bid; PodeSalvar and PodePausar require it to be above zero.
        /// </summary>
        public decimal ValorArrematadoDecimal
        {
            get => _valorArrematadoDecimal;
            set
            {
                if (_valorArrematadoDecimal != value)
                {
                    _valorArrematadoDecimal = value;
                    OnPropertyChanged(nameof(ValorArrematadoDecimal));
                }
            }
        }
        /// <summary>
        /// Busy flag shared by all commands; it has no notifying setter, so every method that
        /// writes it raises EstaCarregando itself.
        /// </summary>
        public bool EstaCarregando { get; set; } = false;

        public bool MostraInformacoes { get; set; } = false;

        /// <summary>
        /// Toggled by MostraContasReceberCommand and reset to false by CarregaLote and
        /// BuscaContasReceber.
        /// </summary>
        public bool MostraContasReceber { get; set; } = false;

        private FiltroContaReceber _filtroSelecionado;
        /// <summary>
        /// Changing the filter reruns FiltrarContasReceber at once; assigning the value already
        /// selected does nothing.
        /// </summary>
        public FiltroContaReceber FiltroSelecionado
        {
            get => _filtroSelecionado;
            set
            {
                if (_filtroSelecionado != value)
                {
                    _filtroSelecionado = value;
                    OnPropertyChanged(nameof(FiltroSelecionado));
                    FiltrarContasReceber();
                }
            }
        }

        /// <summary>
        /// TodasContasReceber holds every open receivable loaded for the bidder; ContasReceber is
        /// the filtered subset and TotalContasReceber is its sum.
        /// </summary>
        public ObservableCollection<ContaReceber> TodasContasReceber { get; set; } = [];
        public ObservableCollection<ContaReceber> ContasReceber { get; set; } = [];
        public decimal TotalContasReceber { get; set; } = 0;

        public AsyncRelayCommand SelecionarArrematadorCommand { get; }
        public AsyncRelayCommand SelecionarDoarParaCommand { get; }
        public AsyncRelayCommand SelecionarDoadoPorCommand { get; }
        public RelayCommand LimpaArrematadorCommand { get; }
        public RelayCommand LimpaDoarParaCommand { get; }
        public RelayCommand LimpaDoadoPorCommand { get; }
        public RelayCommand VoltarFestaCommand { get; }
        public RelayCommand VoltarHomePageCommand { get; }
        public AsyncRelayCommand FinalizarCommand { get; }
        public AsyncRelayCommand ReleiloarCommand { get; }
        public AsyncRelayCommand PausarCommand { get; }
        public AsyncRelayCommand GuardarCommand { get; }
        public RelayCommand MostraContasReceberCommand { get; }
        public AsyncRelayCommand CarregaLoteCommand { get; }
        public RelayCommand FiltroContasCommand { get; }
        public RelayCommand AutoDescricaoCommand { get; }

        /// <summary>
        /// Enables Finalizar, Releiloar and Guardar: a bidder name, no load in progress, and a bid
        /// above zero. It checks the name text, while those methods check the Arrematador object,
        /// so the select and clear methods always set both.
        /// </summary>
        private bool PodeSalvar(object? _) => !string.IsNullOrWhiteSpace(NomeArrematador) && !EstaCarregando && ValorArrematadoDecimal > 0;

        /// <summary>
        /// Pausar needs no bidder, only a positive bid while nothing is loading.
        /// </summary>
        private bool PodePausar(object? _) => !EstaCarregando && ValorArrematadoDecimal > 0;

        /// <summary>
        /// Letter suffix of this lot, from SufixoLetra.GerarSufixo given the number of earlier
        /// auction records of the same prize.
        /// </summary>
        public string LoteSufixo { get; set; } = "";


        /// <summary>
        /// Fixed when the view model is built; it does not move on if the screen stays open past
        /// midnight.
        /// </summary>
        public DateTime DataResumo { get; } = DateTime.Today;

        public LeilaoViewModel(
            INavigationService navigationService,
            IFestaPrendaSeparadaRepository festaPrendaSeparadaRepository,
            IFestaLeilaoRepository festaLeilaoRepository,
            IFestaCaixaRepository festaCaixaRepository,
            IPessoaRepository pessoaRepository,
            IPessoaTelefoneRepository pessoaTelefoneRepository,
            IPessoaEnderecoRepository pessoaEnderecoRepository,
            IContaReceberRepository contaReceberRepository,
            IContaReceberHistoricoRepository contaReceberHistoricoRepository,
            IPrendaRepository prendaRepository,
            IUsuarioLogadoRepository usuarioLogadoRepository,
            IDbContextFactory<AppDbContext> dbContextFactory,
            FestaPrendaSeparada festaPrendaSeparada,
            IPrintQueue? printQueue = null)
        {
            _navigationService = navigationService;
            _festaPrendaSeparadaRepository = festaPrendaSeparadaRepository;
            _festaLeilaoRepository = festaLeilaoRepository;
            _festaCaixaRepository = festaCaixaRepository;
            _pessoaRepository = pessoaRepository;
            _pessoaTelefoneRepository = pessoaTelefoneRepository;
            _pessoaEnderecoRepository = pessoaEnderecoRepository;
            _contaReceberRepository = contaReceberRepository;
            _contaReceberHistoricoRepository = contaReceberHistoricoRepository;
            _prendaRepository = prendaRepository;
            _usuarioLogadoRepository = usuarioLogadoRepository;
            _dbContextFactory = dbContextFactory;
            // A missing print queue falls back to a new PrintQueue, so _printQueue is never null.
            _printQueue = printQueue ?? new PrintQueue();

            FestaPrendaSeparada = festaPrendaSeparada;

            SelecionarArrematadorCommand = new AsyncRelayCommand(SelecionarArrematador);
            SelecionarDoarParaCommand = new AsyncRelayCommand(SelecionarDoarPara);
            SelecionarDoadoPorCommand = new AsyncRelayCommand(SelecionarDoadoPor);
            LimpaArrematadorCommand = new RelayCommand(LimpaArrematador);
            LimpaDoarParaCommand = new RelayCommand(LimpaDoarPara);
            LimpaDoadoPorCommand = new RelayCommand(LimpaDoadoPor);
            // A null parameter means false, so the user is asked to confirm; Finalizar, Guardar
            // and Pausar pass true to skip the question. A parameter that is neither null nor a
            // bool makes the cast throw.
            VoltarFestaCommand = new RelayCommand(b => VoltarFesta(b != null && (bool)b));
            CarregaLoteCommand = new AsyncRelayCommand(CarregaLote);
            // Only string parameters reach AutoDescricao; anything else is ignored.
            AutoDescricaoCommand = new RelayCommand(e => { if (e is string texto) AutoDescricao(texto); });
            VoltarHomePageCommand = new RelayCommand(_ =>
            {
                var resultado = MessageBox.Show(
                    "Deseja voltar para a home page?",
                    "Voltar Festa",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (resultado == MessageBoxResult.No) return;

                _navigationService.NavegarPara<HomePageView>();
            });
            MostraContasReceberCommand = new RelayCommand(_ =>
            {
                MostraContasReceber = !MostraContasReceber;
                OnPropertyChanged(nameof(MostraContasReceber));
            });
            // Goes through the FiltroSelecionado setter, so the list is refiltered only when the
            // choice changes.
            FiltroContasCommand = new RelayCommand(f =>
            {
                if (f is FiltroContaReceber filtro)
                    FiltroSelecionado = filtro;
            });

            // The three save commands share PodeSalvar; the pause command uses PodePausar.
            FinalizarCommand = new AsyncRelayCommand(Finalizar, PodeSalvar);
            ReleiloarCommand = new AsyncRelayCommand(Releiloar, PodeSalvar);
            PausarCommand = new AsyncRelayCommand(Pausar, PodePausar);
            GuardarCommand = new AsyncRelayCommand(Guardar, PodeSalvar);

            // Each command is registered against exactly the properties its predicate reads: three
            // for PodeSalvar, two for PodePausar. A new condition in a predicate needs a matching
            // registration here.
            RegisterCommandForProperty(nameof(NomeArrematador), FinalizarCommand);
            RegisterCommandForProperty(nameof(ValorArrematadoDecimal), FinalizarCommand);
            RegisterCommandForProperty(nameof(EstaCarregando), FinalizarCommand);

            RegisterCommandForProperty(nameof(NomeArrematador), ReleiloarCommand);
            RegisterCommandForProperty(nameof(ValorArrematadoDecimal), ReleiloarCommand);
            RegisterCommandForProperty(nameof(EstaCarregando), ReleiloarCommand);

            RegisterCommandForProperty(nameof(NomeArrematador), GuardarCommand);
            RegisterCommandForProperty(nameof(ValorArrematadoDecimal), GuardarCommand);
            RegisterCommandForProperty(nameof(EstaCarregando), GuardarCommand);

            RegisterCommandForProperty(nameof(ValorArrematadoDecimal), PausarCommand);
            RegisterCommandForProperty(nameof(EstaCarregando), PausarCommand);

        }

        /// <summary>
        /// Resets the screen for a new lot and computes its suffix, sequence and day summary.
        /// Releiloar calls it again after a save, so the next round of the prize gets fresh
        /// numbers.
        /// </summary>
        private async Task CarregaLote(object? _)
        {
            try
            {
                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));

                // A paused auction resumes at the stored value, so a pause at 1500 shows
                // "1.500,00"; otherwise the bid starts at zero.
                if (FestaPrendaSeparada.ValorPausado.HasValue)
                {
                    ValorArrematado = FestaPrendaSeparada.ValorPausado.Value.ToString("N2", new CultureInfo("pt-BR"));
                    // Assigned explicitly so the decimal matches the stored value even when the
                    // text setter sees no change and skips parsing.
                    ValorArrematadoDecimal = FestaPrendaSeparada.ValorPausado.Value;
                }
                else
                {
                    ValorArrematado = "0,00";
                    ValorArrematadoDecimal = 0;
                }

                // The bidder and the donee are cleared, but DoadoPor and NomeDoadoPor keep their
                // values and carry over to the next lot.
                NomeArrematador = string.Empty;
                NomeDoacaoPessoa = string.Empty;
                Descricao = string.Empty;

                MostraInformacoes = false;
                MostraContasReceber = false;
                Arrematador = null;
                DoacaoPessoa = null;

                // Several of these properties have no notifying setter, so notifications for all
                // of them are raised here after the reset.
                OnPropertyChanged(nameof(ValorArrematado));
                OnPropertyChanged(nameof(ValorArrematadoDecimal));
                OnPropertyChanged(nameof(NomeArrematador));
                OnPropertyChanged(nameof(NomeDoacaoPessoa));
                OnPropertyChanged(nameof(Descricao));
                OnPropertyChanged(nameof(MostraInformacoes));
                OnPropertyChanged(nameof(MostraContasReceber));
                OnPropertyChanged(nameof(Arrematador));
                OnPropertyChanged(nameof(DoacaoPessoa));

                // Pega a letra do sufixo
                var totalArrematadas = await _festaLeilaoRepository.CountAsync(
                    FestaPrendaSeparada.FestaId, q => q.Where(e => e.PrendaSeparadaId == FestaPrendaSeparada.Id));

                // The count covers every auction record of this prize in the festa on any day, so
                // each save through Releiloar moves the next round on to another suffix.
                LoteSufixo = SufixoLetra.GerarSufixo(totalArrematadas);

                OnPropertyChanged(nameof(LoteSufixo));


                // Pega a sequencia da festa
                DateTime dataHojeInicio = DateTime.Today;
                // The end of today is one tick before midnight, so the <= comparison takes in the
                // whole day and nothing of the next.
                DateTime dataHojeFim = DateTime.Today.AddDays(1).AddTicks(-1);
                // Only lots of the same kind are counted: LeilaoPrincipal is stored as the
                // opposite of Diversos, so a cattle lot counts main lots and a diversos lot counts
                // diversos lots.
                var totalArrematadasHoje = await _festaLeilaoRepository.CountAsync(
                    FestaPrendaSeparada.FestaId, q => q.Where(e => e.LeilaoPrincipal == !FestaPrendaSeparada.Diversos && e.Data >= dataHojeInicio && e.Data <= dataHojeFim));

                // With four lots of this kind already saved today, the new lot gets Sequencia 5.
                Sequencia = totalArrematadasHoje + 1;

                OnPropertyChanged(nameof(Sequencia));
                // A failure in the summary lands in the catch below, is only logged, and the flag
                // is still cleared.
                await CarregarResumoDia();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "CarregaLoteCommand: LeilaoViewModel");
            }
            finally
            {
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
            }
        }

        /// <summary>
        /// Loads today's totals per kind for the festa and the number of cattle lots still pending.
        /// Both queries finish before any property changes, so a failure leaves the previous
        /// figures on screen.
        /// </summary>
        private async Task CarregarResumoDia()
        {
            DateTime dataInicio = DateTime.Today;
            // The upper bound here is next midnight itself, not the one-tick-earlier bound used in
            // CarregaLote.
            DateTime dataFim = DateTime.Today.AddDays(1);

            (int totalGado, decimal valorGado, int totalDiversos, decimal valorDiversos) =
            await _festaLeilaoRepository.ObterResumoDiaAsync(FestaPrendaSeparada.FestaId, dataInicio, dataFim);

            int qtdGado = await _festaPrendaSeparadaRepository.ObterQuantidadeGadoPendenteAsync(FestaPrendaSeparada.FestaId);

            QuantidadeTotalGado = totalGado;
            ValorTotalGado = valorGado;
            QuantidadeTotalDiversos = totalDiversos;
            ValorTotalDiversos = valorDiversos;
            QuantidadeRestanteGado = qtdGado;
            OnPropertyChanged(nameof(QuantidadeTotalGado));
            OnPropertyChanged(nameof(ValorTotalGado));
            OnPropertyChanged(nameof(QuantidadeTotalDiversos));
            OnPropertyChanged(nameof(ValorTotalDiversos));
            OnPropertyChanged(nameof(QuantidadeRestanteGado));
        }

        /// <summary>
        /// Saves the lot as finished and returns to the festa without asking again.
        /// </summary>
        private async Task Finalizar(object? _)
        {
            try
            {
                // PodeSalvar only checks the name text, so the object is checked here; when it is
                // missing, the method returns without any message.
                if (Arrematador == null || ValorArrematadoDecimal <= 0)
                    return;

                var resultado = MessageBox.Show(
                    "Deseja finalizar esse leilão?",
                    "Finalizar Leilão",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (resultado == MessageBoxResult.No) return;

                // The busy flag is raised only after confirmation, so a declined dialog leaves the
                // commands enabled.
                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));

                await SalvaFestaLeilao();

                // Navigation happens only if the save did not throw; an exception skips it and the
                // user stays on the lot.
                VoltarFestaCommand.Execute(true);

            }
            catch (Exception ex)
            {
                Log.Error(ex, "FinalizarCommand: LeilaoViewModel");
            }
            finally
            {
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
            }
        }

        /// <summary>
        /// Saves the lot with Releiloada set, then reloads this same screen for another round of
        /// the prize instead of leaving.
        /// </summary>
        private async Task Releiloar(object? _)
        {
            try
            {
                if (Arrematador == null || ValorArrematadoDecimal <= 0)
                    return;

                var resultado = MessageBox.Show(
                    "Deseja relançar o leilão?",
                    "Relançar Leilão",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (resultado == MessageBoxResult.No) return;

                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));

                await SalvaFestaLeilao(TipoFinalizacao.Releiloar);

                // CarregaLote clears the busy flag in its own finally, and this method's finally
                // clears it again.
                await CarregaLoteCommand.ExecuteAsync(null);

            }
            catch (Exception ex)
            {
                Log.Error(ex, "ReleiloarCommand: LeilaoViewModel");
            }
            finally
            {
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
            }
        }

        /// <summary>
        /// Same flow as Finalizar, but it saves with TipoFinalizacao.Guardar, which makes a
        /// diversos lot print three receipt copies instead of two.
        /// </summary>
        private async Task Guardar(object? _)
        {
            try
            {
                if (Arrematador == null || ValorArrematadoDecimal <= 0)
                    return;

                var resultado = MessageBox.Show(
                    "Deseja finalizar o leilão?",
                    "Finalizar Leilão",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (resultado == MessageBoxResult.No) return;

                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));

                await SalvaFestaLeilao(TipoFinalizacao.Guardar);

                VoltarFestaCommand.Execute(true);

            }
            catch (Exception ex)
            {
                Log.Error(ex, "GuardarCommand: LeilaoViewModel");
            }
            finally
            {
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
            }
        }

        /// <summary>
        /// Stores the current bid on the prize and creates no auction record, receivable or print;
        /// CarregaLote later restores the value.
        /// </summary>
        private async Task Pausar(object? _)
        {
            try
            {
                if (ValorArrematadoDecimal <= 0)
                    return;

                var resultado = MessageBox.Show(
                    "Deseja pausar esse leilão?",
                    "Pausar Leilão",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (resultado == MessageBoxResult.No) return;

                EstaCarregando = true;
                OnPropertyChanged(nameof(EstaCarregando));

                // The prize object is changed before the update call, so it holds the new
                // ValorPausado in memory even if the update throws.
                FestaPrendaSeparada.ValorPausado = ValorArrematadoDecimal;

                await _festaPrendaSeparadaRepository.AtualizarAsync(FestaPrendaSeparada);

                VoltarFestaCommand.Execute(true);

            }
            catch (Exception ex)
            {
                Log.Error(ex, "PausarCommand: LeilaoViewModel");
            }
            finally
            {
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
            }
        }

        /// <summary>
        /// Records one sale in this order: an optional add of the prize, the auction record, the
        /// prize flagged as Leiloada, a receivable for the bidder, then the queued prints. Errors
        /// are logged and rethrown to the calling command.
        /// </summary>
        private async Task<FestaLeilao> SalvaFestaLeilao(TipoFinalizacao tipoFinalizacao = TipoFinalizacao.Finalizar)
        {
            try
            {
                // Throws when no bidder is chosen; the catch below logs the error and rethrows it.
                var arrematador = Arrematador ?? throw new InvalidOperationException("Selecione um arrematador antes de salvar o leilão.");

                // Salva prenda como vendida
                if (FestaPrendaSeparada.Diversos && LoteSufixo == "A")
                    await _festaPrendaSeparadaRepository.AdicionarAsync(FestaPrendaSeparada);

                // Both ids and navigation objects are set. LeilaoPrincipal is the inverse of
                // Diversos and decides both the sequence count in CarregaLote and the documents
                // printed below. Data is local time, so it falls inside the day bounds used for
                // counting.
                FestaLeilao FestaLeilaoItem = new()
                {
                    Id = Guid.NewGuid(),
                    PrendaSeparadaId = FestaPrendaSeparada.Id,
                    Prenda = FestaPrendaSeparada,
                    FestaId = FestaPrendaSeparada.FestaId,
                    Festa = FestaPrendaSeparada.Festa,
                    ArrematadorId = arrematador.Id,
                    Arrematador = arrematador,
                    LoteSufixo = LoteSufixo,
                    ValorArrematado = ValorArrematadoDecimal,
                    DoacaoPessoaId = DoacaoPessoa?.Id,
                    DoadoPara = DoacaoPessoa,
                    DoadoPorId = DoadoPor?.Id,
                    DoadoPor = DoadoPor,
                    Descricao = Descricao,
                    Releiloada = tipoFinalizacao == TipoFinalizacao.Releiloar,
                    Data = DateTime.Now,
                    Sequencia = Sequencia,
                    LeilaoPrincipal = !FestaPrendaSeparada.Diversos
                };

                // The record is added before the receivable because the receivable refers to its
                // Id.
                await _festaLeilaoRepository.AdicionarAsync(FestaLeilaoItem);

                // The prize is flagged as auctioned only after its record is stored.
                FestaPrendaSeparada.Leiloada = true;
                await _festaPrendaSeparadaRepository.AtualizarAsync(FestaPrendaSeparada);

                // Cria conta a receber
                await _contaReceberRepository.AdicionarAsync(new()
                {
                    Id = Guid.NewGuid(),
                    PessoaId = arrematador.Id,
                    Pessoa = arrematador,
                    FestaLeilaoId = FestaLeilaoItem.Id,
                    FestaLeilao = FestaLeilaoItem,
                    Valor = ValorArrematadoDecimal,
                    Vencimento = FestaPrendaSeparada.Diversos ? DateTime.Now : FestaPrendaSeparada.Festa.VencimentoPromossoria
                });

                // A diversos lot prints one thermal receipt; a main lot prints a promissory note
                // on A4 plus a thermal receipt. A missing printer only shows a message, because
                // the sale is already stored by this point.
                if (FestaLeilaoItem.LeilaoPrincipal == false)
                {
                    if (Program.ImpressoraTermica != null)
                    {
                        var print = new ComprovanteArremate(Program.ImpressoraTermica, FestaLeilaoItem);
                        // Guardar gives three copies; Finalizar and Releiloar give two.
                        var vias = tipoFinalizacao == TipoFinalizacao.Guardar ? (short)3 : (short)2;
                        _printQueue.Enfileirar(() => print.Imprimir(vias), "Comprovante de arremate");
                    }
                    else
                    {
                        MessageBox.Show("Impressora térmica não configurada.", "Erro de Impressão", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    if (Program.ImpressoraA4 != null)
                    {
                        var print = new PromissoriaArremate(Program.ImpressoraA4, FestaLeilaoItem);
                        _printQueue.Enfileirar(() => print.Imprimir(1), "Promissória de arremate");
                    }
                    else
                    {
                        MessageBox.Show("Impressora A4 não configurada.", "Erro de Impressão", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    // Checked apart from the A4 printer, so the thermal receipt is still queued
                    // when the A4 printer is missing.
                    if (Program.ImpressoraTermica != null)
                    {
                        var print = new ComprovanteArrematePrincipal(Program.ImpressoraTermica, FestaLeilaoItem);
                        _printQueue.Enfileirar(() => print.Imprimir(2), "Comprovante de arremate principal");
                    }
                    else
                    {
                        MessageBox.Show("Impressora térmica não configurada.", "Erro de Impressão", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

                return FestaLeilaoItem;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SalvaFestaLeilao: LeilaoViewModel");
                // Rethrown so Finalizar, Releiloar and Guardar reach their own catch and skip the
                // navigation or reload that follows.
                throw;
            }
        }

        /// <summary>
        /// Opens the person list as a picker dialog; any result that is not a Pessoa leaves the
        /// selection unchanged.
        /// </summary>
        private async Task SelecionarArrematador(object? _)
        {
            try
            {
                var resultado = await _navigationService.AbrirDialogAsync<Models.Pessoa>(() =>
                {
                    var viewModel = new PessoaListaViewModel(_pessoaRepository, _pessoaTelefoneRepository, _pessoaEnderecoRepository, _navigationService);
                    return new PessoaListaView(viewModel, true);
                });

                if (resultado is Models.Pessoa pessoaSelecionada)
                {
                    // The picker's list has no phones; the receipts print the bidder's phone.
                    Arrematador = await _pessoaRepository.BuscarPorIdAsync(pessoaSelecionada.Id) ?? pessoaSelecionada;
                    // The name comes from the picked item, even when the full record was reloaded.
                    NomeArrematador = pessoaSelecionada.Nome;
                    OnPropertyChanged(nameof(NomeArrematador));
                    OnPropertyChanged(nameof(Arrematador));

                    // Loading the bidder's open receivables also shows the information panel.
                    await BuscaContasReceber(pessoaSelecionada);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SelecionarArrematadorCommand: LeilaoViewModel");
            }
        }
        /// <summary>
        /// Clears only the bidder; the receivables and panel loaded for that bidder stay as they
        /// were.
        /// </summary>
        private void LimpaArrematador(object? _)
        {
            Arrematador = null;
            NomeArrematador = string.Empty;
            OnPropertyChanged(nameof(NomeArrematador));
            OnPropertyChanged(nameof(Arrematador));
        }
        /// <summary>
        /// Same picker as for the bidder, but the chosen person is kept as returned, with no reload
        /// and no receivables lookup.
        /// </summary>
        private async Task SelecionarDoarPara(object? _)
        {
            try
            {
                var resultado = await _navigationService.AbrirDialogAsync<Models.Pessoa>(() =>
                {
                    var viewModel = new PessoaListaViewModel(_pessoaRepository, _pessoaTelefoneRepository, _pessoaEnderecoRepository, _navigationService);
                    return new PessoaListaView(viewModel, true);
                });

                if (resultado is Models.Pessoa pessoaSelecionada)
                {
                    DoacaoPessoa = pessoaSelecionada;
                    NomeDoacaoPessoa = pessoaSelecionada.Nome;
                    OnPropertyChanged(nameof(NomeDoacaoPessoa));
                    OnPropertyChanged(nameof(DoacaoPessoa));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SelecionarDoarParaCommand: LeilaoViewModel");
            }
        }
        private void LimpaDoarPara(object? _)
        {
            DoacaoPessoa = null;
            NomeDoacaoPessoa = string.Empty;
            OnPropertyChanged(nameof(NomeDoacaoPessoa));
            OnPropertyChanged(nameof(DoacaoPessoa));
        }
        private async Task SelecionarDoadoPor(object? _)
        {
            try
            {
                var resultado = await _navigationService.AbrirDialogAsync<Models.Pessoa>(() =>
                {
                    var viewModel = new PessoaListaViewModel(_pessoaRepository, _pessoaTelefoneRepository, _pessoaEnderecoRepository, _navigationService);
                    return new PessoaListaView(viewModel, true);
                });

                if (resultado is Models.Pessoa pessoaSelecionada)
                {
                    DoadoPor = pessoaSelecionada;
                    NomeDoadoPor = pessoaSelecionada.Nome;
                    OnPropertyChanged(nameof(NomeDoadoPor));
                    OnPropertyChanged(nameof(DoadoPor));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SelecionarDoadoPorCommand: LeilaoViewModel");
            }
        }
        private void LimpaDoadoPor(object? _)
        {
            DoadoPor = null;
            NomeDoadoPor = string.Empty;
            OnPropertyChanged(nameof(NomeDoadoPor));
            OnPropertyChanged(nameof(DoadoPor));
        }
        /// <summary>
        /// Returns to the festa's lot list by building a new FestaLeiloesViewModel for
        /// FestaPrendaSeparada.Festa with the same repositories.
        /// </summary>
        private void VoltarFesta(bool vaiDireto = false)
        {
            try
            {
                if (!vaiDireto)
                {
                    var resultado = MessageBox.Show(
                        "Deseja voltar para a festa?",
                        "Voltar Festa",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question);

                    if (resultado == MessageBoxResult.No) return;

                }
                var viewModel = new FestaLeiloesViewModel(_navigationService, _festaPrendaSeparadaRepository, _festaLeilaoRepository, _festaCaixaRepository, _pessoaRepository, _pessoaTelefoneRepository, _pessoaEnderecoRepository, _contaReceberRepository, _contaReceberHistoricoRepository, _prendaRepository, _usuarioLogadoRepository, _dbContextFactory, FestaPrendaSeparada.Festa);
                _navigationService.NavegarPara<FestaLeiloesView>(viewModel);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "VoltarFestaCommand: LeilaoViewModel");
            }
        }

        /// <summary>
        /// Loads the person's receivables that have no DataPgto and no DeletedAt. Only the first
        /// page of 50 is read, so receivables beyond it are neither listed nor summed.
        /// </summary>
        private async Task BuscaContasReceber(Models.Pessoa pessoa)
        {
            try
            {
                EstaCarregando = true;
                MostraContasReceber = false;

                OnPropertyChanged(nameof(EstaCarregando));
                OnPropertyChanged(nameof(MostraContasReceber));

                // The previous list and total are cleared before the query, so nothing from an
                // earlier bidder remains if the query fails.
                TodasContasReceber.Clear();
                TotalContasReceber = 0;
                OnPropertyChanged(nameof(TotalContasReceber));

                var (contas, _) = await _contaReceberRepository.ListarTodosAsync(1, 50, q => q.Where(c => c.PessoaId == pessoa.Id && c.DataPgto == null && c.DeletedAt == null));

                MostraInformacoes = true;
                OnPropertyChanged(nameof(MostraInformacoes));

                foreach (var conta in contas)
                    TodasContasReceber.Add(conta);

                _filtroSelecionado = FiltroContaReceber.Todos;
                OnPropertyChanged(nameof(FiltroSelecionado));
                FiltrarContasReceber();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "BuscaContasReceber: LeilaoViewModel");
            }
            finally
            {
                EstaCarregando = false;
                OnPropertyChanged(nameof(EstaCarregando));
            }
        }

        private void FiltrarContasReceber()
        {
            ContasReceber.Clear();

            // Any other filter value falls back to the full list.
            var filtradas = FiltroSelecionado switch
            {
                FiltroContaReceber.Vencidas => TodasContasReceber.Where(c => c.Vencimento.Date < DateTime.Today),
                FiltroContaReceber.AVencer => TodasContasReceber.Where(c => c.Vencimento.Date >= DateTime.Today),
                _ => TodasContasReceber
            };
            decimal somaTotal = 0;

            foreach (var conta in filtradas)
            {
                ContasReceber.Add(conta);
                somaTotal += conta.Valor;
            }

            TotalContasReceber = somaTotal;
            OnPropertyChanged(nameof(TotalContasReceber));
        }

        /// <summary>
        /// Replaces the description with the string sent by the view, overwriting any typed text.
        /// </summary>
        private void AutoDescricao(String text)
        {
            Descricao = text;
            OnPropertyChanged(nameof(Descricao));
        }
    }
}
