/*
 * Pages through the cash registers with the repository, fifty at a time, and fills Resultados
 * after each search. The pager commands move PaginaAtual and rerun the search, which clamps the
 * page and raises the page properties. Closing a register stamps its closing time, saves it and
 * searches again; printing and preview both build a FechamentoCaixa from the register's payment
 * summary and the configured thermal printer.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using PrinoZo.Data.Repositories.Interfaces;
using PrinoZo.Helpers;
using PrinoZo.Impressoes;
using PrinoZo.Models;
using PrinoZo.Services.Printing;

namespace PrinoZo.Views.ListaCaixa;

/// <summary>
/// Lists the festivals' cash registers, newest first, 50 per page; closes one and prints or
/// previews its closing. Users who are not admins only see the registers they opened.
/// </summary>
public class ListaCaixaViewModel : ViewModelBase
{
    private readonly IFestaCaixaRepository _festaCaixaRepository;
    private readonly IContaReceberHistoricoRepository _historicoRepository;
    private readonly IPrintQueue _printQueue;

    public ObservableCollection<FestaCaixa> Resultados { get; } = [];
    public bool EstaCarregando { get; set; }

    /// <summary>
    /// One-based page; the pager commands change it without notifying, and Buscar raises it in its
    /// finally block.
    /// </summary>
    public int PaginaAtual { get; set; } = 1;
    public int TotalPaginas { get; set; } = 1;

    public AsyncRelayCommand BuscarCommand { get; }
    public RelayCommand ProximaPaginaCommand { get; }
    public RelayCommand PaginaAnteriorCommand { get; }
    public AsyncRelayCommand FecharCaixaCommand { get; }
    public AsyncRelayCommand ImprimirCommand { get; }
    public AsyncRelayCommand VisualizarCommand { get; }

    public ListaCaixaViewModel(IFestaCaixaRepository festaCaixaRepository, IContaReceberHistoricoRepository historicoRepository, IPrintQueue printQueue)
    {
        _festaCaixaRepository = festaCaixaRepository;
        _historicoRepository = historicoRepository;
        _printQueue = printQueue;

        BuscarCommand = new AsyncRelayCommand(Buscar);
        ProximaPaginaCommand = new RelayCommand(_ =>
        {
            if (PaginaAtual < TotalPaginas)
            {
                PaginaAtual++;
                // Execute starts the search without waiting for it.
                BuscarCommand.Execute(null);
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

        // Only a register still open can be closed.
        FecharCaixaCommand = new AsyncRelayCommand(p => FecharCaixa(p as FestaCaixa), p => p is FestaCaixa { Fechamento: null });
        // Print and preview share one method; only the visualizar flag differs.
        ImprimirCommand = new AsyncRelayCommand(p => Fechamento(p as FestaCaixa, visualizar: false));
        VisualizarCommand = new AsyncRelayCommand(p => Fechamento(p as FestaCaixa, visualizar: true));
    }

    public async Task Buscar(object? b)
    {
        try
        {
            // Plain auto-property, so the change is raised by hand.
            EstaCarregando = true;
            OnPropertyChanged(nameof(EstaCarregando));

            Resultados.Clear();
            Terminal? usuario = Program.Usuario;
            // Without a logged user the list stays empty; the finally block still runs.
            if (usuario == null) return;

            // Festa is included for the festival column and the closing print.
            var (items, totalPaginas) = await _festaCaixaRepository.ListarTodosAsync(PaginaAtual, 50, query =>
            {
                // Registers marked as deleted are left out.
                query = query.Include(c => c.Festa).Where(c => c.DeletedAt == null);
                if (!usuario.IsAdmin)
                    query = query.Where(c => c.CreatedBy == usuario.Id);

                return query.OrderByDescending(c => c.CreatedAt);
            });

            // A repository count of zero still shows one page, and a page past the last is pulled
            // back, e.g. page 3 with 2 pages becomes page 2.
            TotalPaginas = Math.Max(1, totalPaginas);
            if (PaginaAtual > TotalPaginas) PaginaAtual = TotalPaginas;

            foreach (var item in items)
                Resultados.Add(item);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "BuscarCommand: ListaCaixaViewModel");
        }
        finally
        {
            EstaCarregando = false;
            OnPropertyChanged(nameof(EstaCarregando));
            // The page values are raised here because the pager commands changed them silently.
            OnPropertyChanged(nameof(PaginaAtual));
            OnPropertyChanged(nameof(TotalPaginas));
        }
    }

    private async Task FecharCaixa(FestaCaixa? caixa)
    {
        try
        {
            // A register already closed is left as it is, as in the command's CanExecute.
            if (caixa == null || caixa.Fechamento != null)
                return;

            if (MessageBox.Show($"Tem certeza que deseja fechar o caixa de {caixa.Festa.Nome}?",
                                "Fechar caixa",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Warning) == MessageBoxResult.No)
                return;

            // The closing time is the local clock; once saved, the list is searched again so it
            // shows the stored state.
            caixa.Fechamento = DateTime.Now;
            await _festaCaixaRepository.AtualizarAsync(caixa);
            await BuscarCommand.ExecuteAsync(null);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "FecharCaixaCommand: ListaCaixaViewModel");
        }
    }

    /// <summary>
    /// The closing lists the totals per payment method of this register only; printing goes
    /// through the print queue, the preview opens here.
    /// </summary>
    private async Task Fechamento(FestaCaixa? caixa, bool visualizar)
    {
        try
        {
            if (caixa == null)
                return;

            // A missing thermal printer throws here so the warning box below shows its message
            // instead of a log entry.
            if (Program.ImpressoraTermica is null)
                throw new InvalidOperationException("Impressora térmica não configurada");

            var pagamentos = await _historicoRepository.ObterResumoPorCaixaAsync(caixa.Id);
            var fechamento = new FechamentoCaixa(caixa, pagamentos, Program.ImpressoraTermica);

            // Preview runs on this thread; printing hands the Imprimir method to the queue with a
            // description.
            if (visualizar)
                fechamento.Visualizar();
            else
                _printQueue.Enfileirar(fechamento.Imprimir, "Fechamento de caixa");
        }
        catch (InvalidOperationException e)
        {
            // Any InvalidOperationException, from the printer check or the calls above, is shown
            // to the user; other errors are only logged.
            MessageBox.Show(e.Message, "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "FechamentoCaixa: ListaCaixaViewModel");
        }
    }
}
