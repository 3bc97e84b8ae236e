/*
 * Lists the auction lots of a chosen festa for cattle delivery, lets the user fill in addresses
 * and notes, saves them in one batch and previews or exports a report. Picking a festa through the
 * dialog sets FestaSelecionada, whose setter starts a paged reload that refills Entregas; each row
 * remembers any delivery already stored. Saving turns rows that have an address into new or
 * updated EntregaGado records and stores them through SalvarLoteAsync. It then builds a
 * RelatorioEntregaGadoPrinter to preview or write a PDF, and reloads. EstaCarregando does not
 * notify by itself, so every change to it is followed by an explicit OnPropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Models;
using PrinoZo.Relatorios;
using PrinoZo.Services.Navigation;
using PrinoZo.Views.Festa.Lista;
using Serilog;

namespace PrinoZo.Views.EntregaGado;


public class EntregaGadoViewModel : ViewModelBase
{

    /// <summary>
    /// The collection is cleared and refilled in place rather than replaced, so bindings keep the
    /// same instance.
    /// </summary>
    public ObservableCollection<EntregaGadoDto> Entregas { get; set; } = [];

    public bool EstaCarregando { get; set; }

    private readonly INavigationService _navigationService;

    private readonly IFestaRepository _festaRepository;
    private readonly IFestaPrendaSeparadaRepository _festaPrendaSeparadaRepository;
    private readonly IPrendaRepository _prendaRepository;
    private readonly IFestaLeilaoRepository _festaLeilaoRepository;
    private readonly IEntregaGadoRepository _entregaGadoRepository;

    private PrinoZo.Models.Festa _festaSelecionada;
    // Numbers each load, so a load overtaken by a newer one stops adding its rows.
    private int _carga;
    public Models.Festa FestaSelecionada
    {
        get => _festaSelecionada;
        set
        {
            // Every new festa starts a reload without awaiting it; errors are caught and logged
            // inside CarregarEntregasAsync, and an older load still paging gives way to it.
            if (SetProperty(ref _festaSelecionada, value))
            {
                _ = CarregarEntregasAsync();
            }
        }
    }

    public AsyncRelayCommand SalvarCommand { get; }
    public AsyncRelayCommand ExportarPdfCommand { get; }
    public AsyncRelayCommand SelecionarFestaCommand { get; }

    public EntregaGadoViewModel(
        INavigationService navigationService, 
        IFestaPrendaSeparadaRepository festaPrendaSeparadaRepository, 
        IPrendaRepository prendaRepository, 
        IFestaRepository festaRepository, 
        IFestaLeilaoRepository festaLeilaoRepository, 
        IEntregaGadoRepository entregaGadoRepository)
    {
        _navigationService = navigationService;
        _festaPrendaSeparadaRepository = festaPrendaSeparadaRepository;
        _prendaRepository = prendaRepository;
        _festaRepository = festaRepository;
        _festaLeilaoRepository = festaLeilaoRepository;
        _entregaGadoRepository = entregaGadoRepository;

        SalvarCommand = new AsyncRelayCommand(SalvarAsync,
            _ => Entregas.Any());

        ExportarPdfCommand = new AsyncRelayCommand(ExportarPdfAsync,
            _ => Entregas.Any());

        SelecionarFestaCommand = new AsyncRelayCommand(SelecionarFesta);

        // Save and export can execute only while Entregas has items; they are re-evaluated when
        // the Entregas notification is raised at the end of a load.
        RegisterCommandForProperty(nameof(Entregas), SalvarCommand);
        RegisterCommandForProperty(nameof(Entregas), ExportarPdfCommand);
    }

    private async Task SelecionarFesta(object b)
    {
        try
        {
            // Opens the festa list in selection mode; a null result means the user chose nothing.
            var result = await _navigationService.AbrirDialogAsync<Models.Festa>(() =>
                new FestaListaView(
                    new FestaListaViewModel( _festaRepository , _festaPrendaSeparadaRepository, _prendaRepository, _navigationService), IsSelecao: true));

            if (result == null)
                return;

            FestaSelecionada = result;

            // The setter notifies and reloads only when the value changes, so choosing the same
            // festa again just raises this notification without reloading.
            OnPropertyChanged(nameof(FestaSelecionada));
        }
        catch (Exception ex)
        {
            Log.Error(ex, "SelecionarFestaCommand: EntregaGadoViewModel");
        }
    }

    private async Task CarregarEntregasAsync()
    {
        try
        {
            // The festa and user are read once, so the whole load uses the same pair even if the
            // selection changes during the awaits.
            var festa = FestaSelecionada;
            var usuario = Program.Usuario;

            if (festa is null || usuario is null)
                return;

            // Example: load 1 is waiting on a page when load 2 starts and sets _carga to 2; when
            // that page returns, 1 != 2, so load 1 returns without adding rows.
            var carga = ++_carga;
            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));

            Entregas.Clear();

            var pagina = 1;

            while (true)
            {
                // Pages hold 250 rows and start at 1; admins pass null as the user filter, and
                // everyone else passes their own Id.
                var resultado = await _festaLeilaoRepository.ListarParaEntregaGadoAsync(
                    festa.Id,
                    usuario.IsAdmin ? null : usuario.Id,
                    pagina,
                    250);
                if (carga != _carga)
                    return;

                foreach (var item in resultado.Itens)
                {
                    // Only the first stored delivery of a lot is used. Its address and notes
                    // prefill the row, and JaSalvoNoBanco makes a later save update it instead of
                    // inserting a new one.
                    var entregaExistente = item.EntregasGado?.FirstOrDefault();

                    Entregas.Add(new EntregaGadoDto
                    {
                        FestaLeilao = item,
                        LoteSufixo = item.LoteSufixo,
                        PrendaDescricao = item.Prenda.Prenda.Nome + " - Lote: " + item.Prenda.Lote,
                        Arrematador = item.Arrematador,
                        DoadoPara = item.DoadoPara,
                        Endereco = entregaExistente?.Endereco ?? string.Empty,
                        Observacoes = entregaExistente?.Observacoes,
                        JaSalvoNoBanco = entregaExistente != null,
                        EntregaExistente = entregaExistente
                    });
                }

                // Example: TotalPaginas 3 loads pages 1, 2 and 3, then stops. With TotalPaginas 0
                // the loop ends after page 1, since 1 >= 0.
                if (pagina >= resultado.TotalPaginas)
                    break;

                pagina++;
            }

            // Raised once after all pages, so the commands' CanExecute is checked against the full
            // list.
            OnPropertyChanged(nameof(Entregas));
        }
        catch (Exception ex)
        {
            Log.Error(ex, "CarregarEntregasAsync: EntregaGadoViewModel");
        }
        finally
        {
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }

    private Task SalvarAsync(object arg)
    {
        return SalvarEEmitirRelatorioAsync(false);
    }

    private Task ExportarPdfAsync(object arg)
    {
        return SalvarEEmitirRelatorioAsync(true);
    }

    private async Task SalvarEEmitirRelatorioAsync(bool exportarPdf)
    {
        try
        {
            var festa = FestaSelecionada;
            var usuario = Program.Usuario;

            if (festa is null || usuario is null)
                return;

            string? caminhoArquivo = null;

            if (exportarPdf)
            {
                // The path is asked for before anything is saved, so cancelling the dialog returns
                // without touching the database.
                caminhoArquivo = PdfExportHelper.SolicitarCaminhoArquivo("Entrega-de-Gado-" + festa.Nome);

                if (caminhoArquivo == null)
                    return;
            }

            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));

            // entregasSalvas gathers both new and updated records for the report, while the
            // repository receives them in two separate lists.
            var entregasSalvas = new List<PrinoZo.Models.EntregaGado>();

            var entregasNovas = new List<PrinoZo.Models.EntregaGado>();
            var entregasExistentes = new List<PrinoZo.Models.EntregaGado>();

            var entregasSemEndereco = 0;

            foreach (var entregaDto in Entregas)
            {
                // A row with no address is counted for the warning below and not saved.
                if (string.IsNullOrWhiteSpace(entregaDto.Endereco))
                {
                    entregasSemEndereco++;
                    continue;
                }

                // A row marked as saved but with no EntregaExistente goes neither to the
                // repository nor to the report.
                if (entregaDto.JaSalvoNoBanco)
                {
                    if (entregaDto.EntregaExistente is not null)
                    {
                        var entrega = entregaDto.EntregaExistente;

                        entrega.Observacoes = entregaDto.Observacoes;
                        entrega.Endereco = entregaDto.Endereco;
                        entrega.UpdatedAt = DateTime.Now;

                        // The navigation objects are attached so the report can order the records
                        // by Pessoa.Nome.
                        entrega.Festa = festa;
                        entrega.Pessoa = entregaDto.Arrematador;
                        entrega.FestaLeilao = entregaDto.FestaLeilao;

                        entregasExistentes.Add(entrega);
                        entregasSalvas.Add(entrega);
                    }

                    continue;
                }

                // Each new record gets a fresh Guid and keys taken from the festa, the lot and the
                // bidder, and carries the same navigation objects as an update.
                var novaEntrega = new PrinoZo.Models.EntregaGado
                {
                    Id = Guid.NewGuid(),

                    FestaId = festa.Id,
                    FestaLeilaoId = entregaDto.FestaLeilao.Id,
                    PessoaId = entregaDto.Arrematador.Id,

                    Observacoes = entregaDto.Observacoes,

                    Endereco = entregaDto.Endereco,

                    CreatedBy = usuario.Id,
                    CreatedAt = DateTime.Now,

                    Festa = festa,
                    Pessoa = entregaDto.Arrematador,
                    FestaLeilao = entregaDto.FestaLeilao
                };

                entregasNovas.Add(novaEntrega);
                entregasSalvas.Add(novaEntrega);
            }

            // New and existing records are stored in one call, before any report work, so a later
            // report failure leaves them saved.
            await _entregaGadoRepository.SalvarLoteAsync(entregasNovas, entregasExistentes);

            if (entregasSemEndereco > 0)
            {
                MessageBox.Show(
                    $"Foram encontradas {entregasSemEndereco} entregas sem endereço selecionado. Elas não foram salvas.",
                    "Atenção",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }

            // For a preview with no A4 printer set, the method stops after saving and reloads.
            // Export continues, falling back to the "Microsoft Print to PDF" printer name.
            if (!exportarPdf && Program.ImpressoraA4 == null)
            {
                MessageBox.Show("Impressora A4 não configurada", "Atenção",
                MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                await CarregarEntregasAsync();
                return;
            }

            // The report lists the saved deliveries sorted by bidder name; using disposes the
            // printer when the method ends, after the reload.
            using var printer = new RelatorioEntregaGadoPrinter(Program.ImpressoraA4 ?? "Microsoft Print to PDF", entregasSalvas
                .OrderBy(e => e.Pessoa.Nome)
                .ToList(), festa.Nome);

            if (exportarPdf)
            {
                // When exportarPdf is true the path is never null here, because a cancelled dialog
                // already returned.
                printer.ExportarPdf(caminhoArquivo ?? throw new InvalidOperationException("O caminho do PDF não foi informado."));

                MessageBox.Show(
                    $"PDF exportado com sucesso:\n{caminhoArquivo}",
                    "Exportar PDF",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            else
            {
                printer.Visualizar();
            }

            // The reload marks the rows just inserted as JaSalvoNoBanco, so the next save updates
            // them instead of inserting duplicates.
            await CarregarEntregasAsync();
        }
        catch (InvalidOperationException ex)
        {
            // InvalidOperationException, such as Exportar's missing-printer error, is shown to the
            // user as a warning and is not logged.
            MessageBox.Show(
                ex.Message,
                "Atenção",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);

            // The deliveries were saved before the report failed: reloading marks the new rows as
            // saved, so the next save does not insert them again.
            await CarregarEntregasAsync();
        }
        catch (Exception ex)
        {
            // Any other failure is logged and shown with a message chosen by mode. No reload
            // follows here, so the list keeps its earlier state.
            Log.Error(ex, "SalvarEEmitirRelatorioAsync: EntregaGadoViewModel");

            MessageBox.Show(
                exportarPdf
                    ? "Não foi possível exportar o relatório em PDF."
                    : "Não foi possível salvar as entregas.",
                "Erro",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
        }
    }
}
