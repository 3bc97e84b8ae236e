namespace PrinoZo.Services.Printing;

/// <summary>
/// Queue of print jobs run off the caller's thread.
/// </summary>
public interface IPrintQueue
{
    void Enfileirar(Action imprimir, string descricao);
}
