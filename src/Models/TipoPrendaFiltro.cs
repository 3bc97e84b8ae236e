namespace PrinoZo.Models;

/// <summary>
/// Prize kind filter of the lists; Ambos leaves the kind unrestricted.
/// </summary>
public enum TipoPrendaFiltro
{
    Ambos,
    Principal,
    Diversos
}
