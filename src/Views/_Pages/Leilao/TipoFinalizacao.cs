namespace PrinoZo.Views._Pages.Leilao;

/// <summary>
/// How a sale ends: finished, sold again (releiloada), or kept for later (three copies of the note).
/// </summary>
public enum TipoFinalizacao
{
    Finalizar,
    Releiloar,
    Guardar
}
