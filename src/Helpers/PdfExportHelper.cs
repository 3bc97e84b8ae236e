/*
 * Asks the user where to save a PDF and prints a PrintDocument to that file. The suggested name
 * has characters that are invalid in file names replaced before ".pdf" is appended. Exportar then
 * takes the chosen path, or the caller stops when the dialog is cancelled and null comes back.
 */
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace PrinoZo.Helpers;

public static class PdfExportHelper
{
    public static string? SolicitarCaminhoArquivo(string nomeArquivoSugerido)
    {
        var dialog = new SaveFileDialog
        {
            Title = "Exportar relatório em PDF",
            Filter = "PDF|*.pdf",
            DefaultExt = ".pdf",
            AddExtension = true,
            FileName = SanitizarNomeArquivo(nomeArquivoSugerido) + ".pdf"
        };

        // ShowDialog returns bool?, so comparing with true treats both false and null as a cancel.
        return dialog.ShowDialog() == true
            ? dialog.FileName
            : null;
    }

    /// <summary>
    /// Prints the document without dialogs to the PDF file, through the printer it names ("Microsoft
    /// Print to PDF"); a missing printer throws InvalidOperationException.
    /// </summary>
    public static void Exportar(PrintDocument documento, string caminhoArquivo)
    {
        if (!documento.PrinterSettings.IsValid)
            throw new InvalidOperationException($"A impressora \"{documento.PrinterSettings.PrinterName}\" não está instalada.");

        // PrintToFile together with PrintFileName sends the printer's output to the given path
        // instead of to the device.
        documento.PrinterSettings.PrintToFile = true;
        documento.PrinterSettings.PrintFileName = caminhoArquivo;
        documento.PrintController = new StandardPrintController();
        documento.Print();
    }

    private static string SanitizarNomeArquivo(string nome)
    {
        var invalidos = Path.GetInvalidFileNameChars();

        // Each invalid character becomes '_'; for example "Festa 1/2" becomes "Festa 1_2".
        return string.Concat(nome.Select(c => invalidos.Contains(c) ? '_' : c));
    }
}
