namespace PrinoZo.Models;

/// <summary>
/// Kind of prize: a Principal prize goes to the main auction (cattle, with promissory note), a
/// Diversos prize to the various-items auction.
/// </summary>
public enum TipoPrenda
{
    Principal,
    Diversos
}
