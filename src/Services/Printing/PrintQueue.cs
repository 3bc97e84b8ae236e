/*
 * Runs print jobs one at a time, in arrival order, on a single background thread that the
 * constructor starts. Enfileirar only queues, so callers never wait for printing, and pending jobs
 * don't keep the process alive.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Serilog;

namespace PrinoZo.Services.Printing;

public sealed class PrintQueue : IPrintQueue
{
    private readonly BlockingCollection<(Action Imprimir, string Descricao)> _fila = new();
    private readonly Thread _thread;

    public PrintQueue()
    {
        _thread = new Thread(ProcessarFila)
        {
            IsBackground = true,
            Name = "Fila de impressão"
        };
        // STA lets jobs create WPF objects, which require it.
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
    }

    public void Enfileirar(Action imprimir, string descricao)
    {
        ArgumentNullException.ThrowIfNull(imprimir);
        _fila.Add((imprimir, descricao));
    }

    private void ProcessarFila()
    {
        foreach (var item in _fila.GetConsumingEnumerable())
        {
            try
            {
                item.Imprimir();
            }
            catch (Exception ex)
            {
                // A failing job is logged with its description, and the thread moves on to the
                // next one.
                Log.Error(ex, "Falha na fila de impressão: {Descricao}", item.Descricao);
            }
        }
    }
}
