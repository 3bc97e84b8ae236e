/*
 * Wraps one receivable as a selectable list row: person, festa leilao, value and payment date are
 * read straight from the wrapped Conta, while ValorFaltante, Total and Pago are plain settable
 * values this class never computes.
 */
using PrinoZo.Helpers;
using PrinoZo.Models;

namespace PrinoZo.Views.ContasReceber;

public class ContaReceberItemViewModel : ViewModelBase
{
    public required ContaReceber Conta { get; init; }

    private bool _selecionada;
    public bool Selecionada
    {
        get => _selecionada;
        set
        {
            // A change in selection also announces Valor, so bindings read it again even though it
            // comes unchanged from Conta.
            if (SetProperty(ref _selecionada, value))
            {
                OnPropertyChanged(nameof(Valor));
            }
        }
    }

    public Models.Pessoa? Pessoa =>
        Conta.Pessoa;

    public FestaLeilao? FestaLeilao =>
        Conta.FestaLeilao;

    public decimal Valor =>
        Conta.Valor;

    public decimal ValorFaltante { get; set; }

    public decimal Total { get; set; }

    public decimal Pago { get; set; }

    public DateTime? DataPgto =>
        Conta.DataPgto;
}
