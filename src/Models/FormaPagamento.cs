using System.ComponentModel;

namespace PrinoZo.Models;

/// <summary>
/// Payment methods; the description is the text stored in ContaReceberHistorico.FormaPgto, which
/// the reports group by.
/// </summary>
public enum FormaPagamento
{
    Dinheiro,
    [Description("Cartão de Crédito")]
    CartaoCredito,
    [Description("Cartão de Débito")]
    CartaoDebito,
    Pix,
    Cheque
}
