namespace PrinoZo.Views._Pages.Leilao;

/// <summary>
/// Filter of the bidder's open receivables shown on the auction page.
/// </summary>
public enum FiltroContaReceber
{
    Todos,
    Vencidas,
    AVencer
}
