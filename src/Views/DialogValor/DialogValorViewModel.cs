/*
 * Holds the text and parsed value for the amount dialog. The constructor chooses the title, the
 * height and whether the note is shown from TipoValor: Desconto gives height 160, while any other
 * type gets the "Acréscimo" title and 220. Every change to Valor is parsed with pt-BR rules into
 * ValorDecimal.
 */
using System.Globalization;
using PrinoZo.Helpers;

namespace PrinoZo.Views.DialogValor;

public class DialogValorViewModel : ViewModelBase
{

    public string Titulo { get; } = string.Empty;
    public int Height { get; } = 160;
    public bool MostraObs { get; }
    public string Observacao { get; set; } = string.Empty;
    public string Valor
    {
        get => _valor;
        set
        {
            if (_valor != value)
            {
                _valor = value;
                OnPropertyChanged(nameof(Valor));

                if (value is not null)
                {
                    // With pt-BR rules, "1.234,56" parses to 1234.56; text that fails to parse
                    // leaves ValorDecimal unchanged.
                    if (decimal.TryParse(
                            value,
                            NumberStyles.Any,
                            new CultureInfo("pt-BR"),
                            out decimal valor))
                    {

                        ValorDecimal = valor;
                    }
                }
            }
        }
    }
    public decimal ValorDecimal = 0.00m;
    private string _valor = "0,00";

    public DialogValorViewModel(TipoValor Tipo, decimal valorPadrao = 0.00m, string obs = "")
    {
        Titulo = Tipo == TipoValor.Desconto ? "Digite o Desconto" : "Digite o Acréscimo";
        // "N2" in pt-BR turns 1234.5 into "1.234,50", and the setter parses that text back into
        // ValorDecimal.
        Valor = valorPadrao.ToString("N2", new CultureInfo("pt-BR"));
        Observacao = obs;
        MostraObs = Tipo == TipoValor.Acrescimo;
        Height = Tipo == TipoValor.Desconto ? 160 : 220;
    }
}
