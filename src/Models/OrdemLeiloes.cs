namespace PrinoZo.Models;

/// <summary>
/// Order of the auctions-done list and report.
/// </summary>
public enum OrdemLeiloes
{
    Sequência,
    Arrematador,
    Lote
}
