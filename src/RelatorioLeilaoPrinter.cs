/*
 * Turns a list of auction records into a report that can be previewed, printed or exported to PDF.
 * The constructor copies the rows, sums their net amounts and tallies their payments under five
 * fixed methods. Each public output path builds a fresh PrintDocument through CriarDocumento,
 * whose PrintPage handler draws one page per call. That handler shares two counters with the
 * document's BeginPrint hook: the index of the next row and the page number. A page therefore
 * resumes where the previous one stopped, and each new print run starts again from the first row.
 * The fonts and brush are created once and must stay undisposed until printing ends.
 */
using PrinoZo.Helpers;
using PrinoZo.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.InteropServices;
using Brushes = System.Drawing.Brushes;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;
using Pen = System.Drawing.Pen;
using StringAlignment = System.Drawing.StringAlignment;
using StringFormat = System.Drawing.StringFormat;

/// <summary>
/// Lays out auction rows as a paginated A4 report, followed by totals of the amount won, receipts
/// per payment method and the balance still owed. Disposing it frees its fonts and brush.
/// </summary>
public class RelatorioLeilaoPrinter : IDisposable
{
    /// <summary>
    /// Materialised copy of the input, so row positions and the row count stay fixed across pages.
    /// </summary>
    private readonly List<LeilaoRealizadoItem> _leiloes;
    private readonly string _impressora;
    private readonly string _dataInicio;
    private readonly string _dataTermino;
    private readonly string? _festaNome;
    private readonly decimal _total;
    /// <summary>
    /// Next row to draw; OnPrintPage advances it and it carries over from one page to the next.
    /// </summary>
    private int _currentIndex = 0;
    private int _paginaAtual = 1;

    private readonly Font _fontCabecalho = new("Segoe UI", 14, FontStyle.Bold);
    private readonly Font _fontSubtitulo = new("Segoe UI", 10, FontStyle.Regular);
    private readonly Font _fontTitulo = new("Segoe UI", 10, FontStyle.Bold);
    private readonly Font _fontTexto = new("Segoe UI", 9);
    private readonly Font _fontTextoBold = new("Segoe UI", 9, FontStyle.Bold);
    private readonly Font _fontRodape = new("Segoe UI", 8, FontStyle.Italic);
    private readonly Brush _zebraBrush = new SolidBrush(Color.FromArgb(240, 240, 240));

    // Adicionando dicionário para acumular pagamentos por forma
    private readonly Dictionary<string, decimal> _meiosPgtoTotais = new()
    {
        { "Dinheiro", 0m },
        { "Cartão de Crédito", 0m },
        { "Cartão de Débito", 0m },
        { "Pix", 0m },
        { "Cheque", 0m }
    };

    public RelatorioLeilaoPrinter(
        string impressora,
        IEnumerable<LeilaoRealizadoItem> leiloes,
        string dataInicio,
        string dataTermino,
        string? festaNome)
    {
        // ToList takes a snapshot, so later changes to the caller's sequence don't shift rows
        // mid-print.
        _leiloes = leiloes.ToList();
        _impressora = impressora;
        _dataInicio = dataInicio;
        _dataTermino = dataTermino;
        _festaNome = festaNome;
        // The grand total sums net values only, so rows of 200 and 300 give 500 whatever has been
        // paid.
        _total = _leiloes.Sum(l => l.ValorLiquido);

        foreach (var leilao in _leiloes)
        {
            foreach (var pgto in leilao.Pagamentos)
            {
                // A payment whose method is not one of the five keys is skipped. It shows in
                // neither the receipt lines nor TOTAL RECEBIMENTOS, and it does not lower TOTAL A
                // RECEBER.
                if (_meiosPgtoTotais.ContainsKey(pgto.FormaPgto))
                    _meiosPgtoTotais[pgto.FormaPgto] += pgto.Valor;
            }
        }
    }

    /// <summary>
    /// OnPrintPage draws with these objects, so call this only after any preview, print or export
    /// has finished.
    /// </summary>
    public void Dispose()
    {
        _fontCabecalho.Dispose();
        _fontSubtitulo.Dispose();
        _fontTitulo.Dispose();
        _fontTexto.Dispose();
        _fontTextoBold.Dispose();
        _fontRodape.Dispose();
        _zebraBrush.Dispose();
    }

    public void Visualizar()
    {
        using var pd = CriarDocumento(_impressora);

        // The picker starts from the document's configured printer settings.
        using var dialog = new System.Windows.Forms.PrintDialog
        {
            AllowSomePages = false,
            AllowSelection = false,
            UseEXDialog = true,         // Só para diálogos Windows Vista+
            PrinterSettings = pd.PrinterSettings
        };

        // AQUI: valida o resultado!
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            // The user's choice is copied back before the preview, so printing from the preview
            // goes to the chosen printer.
            pd.PrinterSettings = dialog.PrinterSettings; // Impressora escolhida pelo usuário
            using var preview = new System.Windows.Forms.PrintPreviewDialog
            {
                Document = pd,
                Width = 800,
                Height = 600
            };
            // The preview opens only when the dialog returns OK; cancelling ends here with nothing
            // rendered.
            preview.ShowDialog();
        }
    }

    public void Imprimir()
    {
        using var pd = CriarDocumento(_impressora);
        // Prints straight to the configured printer, with no dialog.
        pd.Print();
    }

    public void ExportarPdf(string caminhoArquivo)
    {
        // Renders through the platform's built-in PDF printer and hands the document and target
        // path to PdfExportHelper.
        using var pd = CriarDocumento("Microsoft Print to PDF");
        PdfExportHelper.Exportar(pd, caminhoArquivo);
    }

    private PrintDocument CriarDocumento(string impressora)
    {
        // Sizes are in hundredths of an inch, so 827 by 1169 is A4 portrait. With these margins
        // the usable width is 807 and the margin area ends 1129 from the top.
        var pd = new PrintDocument
        {
            DocumentName = "Relatório de Leilões",
            PrinterSettings = { PrinterName = impressora },
            DefaultPageSettings = {
            Landscape = false,
            PaperSize = new PaperSize("A4", 827, 1169),
            Margins = new Margins(left: 10, right: 10, top: 10, bottom: 40)  // RODAPÉ MAIOR!
        },
            OriginAtMargins = false
        };

        // The counters are reset because one instance can run more than once, for example a
        // preview followed by a print. Without the reset, a second run would start past the last
        // row and continue the old page numbers.
        pd.BeginPrint += (_, _) =>
        {
            _currentIndex = 0;
            _paginaAtual = 1;
        };
        pd.PrintPage += OnPrintPage;

        return pd;
    }

    private void OnPrintPage(object sender, PrintPageEventArgs e)
    {
        var g = e.Graphics ?? throw new InvalidOperationException("Não foi possível obter o contexto de impressão.");
        // The table spans 95% of the margin width, which is 807 × 0.95 ≈ 766.65 with these
        // margins.
        var largura = e.MarginBounds.Width * 0.95f;
        float x = e.MarginBounds.Left;
        float y = e.MarginBounds.Top;
        // Rows stop 60 units above the bottom margin, leaving room for the footer.
        float altura = e.MarginBounds.Bottom - 60;
        using var centro = new StringFormat { Alignment = StringAlignment.Center };
        using var esquerda = new StringFormat { Alignment = StringAlignment.Near };

        // Cabeçalho
        var titulo = "RELATÓRIO DE LEILÕES";
        var tamanho = g.MeasureString(titulo, _fontCabecalho);
        g.DrawString(titulo, _fontCabecalho, Brushes.Black,
            x + (largura - tamanho.Width) / 2, y);
        y += tamanho.Height + 10;

        var subtitulo = $"Período: {_dataInicio} a {_dataTermino}";
        if (!string.IsNullOrWhiteSpace(_festaNome))
            subtitulo += $" | Festa: {_festaNome}";
        g.DrawString(subtitulo, _fontSubtitulo, Brushes.Black, x, y);
        y += _fontSubtitulo.GetHeight(g) + 10;

        // The fractions add up to 1, so the columns fill largura exactly; 766.65 gives about 230,
        // 38, 230, 130 and 138.
        var colWidths = new float[]
        {
            largura * 0.30f,  // Arrematador
            largura * 0.05f,  // Seq
            largura * 0.30f,  // Prenda/Lote
            largura * 0.17f,  // Valor
            largura * 0.18f   // Pgto
        };

        // Cabeçalhos das colunas
        float xCol = x;
        // Each column's left edge is the previous edge plus that column's width.
        float seqCol = xCol + colWidths[0];
        float prendaCol = seqCol + colWidths[1];
        float valorCol = prendaCol + colWidths[2];
        float pgtoCol = valorCol + colWidths[3];

        g.DrawString("ARREMATADOR", _fontTitulo, Brushes.Black, new RectangleF(xCol, y, colWidths[0], 20));
        g.DrawString("SEQ.", _fontTitulo, Brushes.Black, new RectangleF(seqCol, y, colWidths[1], 20));
        g.DrawString("PRENDA", _fontTitulo, Brushes.Black, new RectangleF(prendaCol, y, colWidths[2], 20));
        g.DrawString("VALOR", _fontTitulo, Brushes.Black, new RectangleF(valorCol, y, colWidths[3], 20),
            centro);
        g.DrawString("PGTO", _fontTitulo, Brushes.Black, new RectangleF(pgtoCol, y, colWidths[4], 20),
            centro);

        // The column headers take one line of body-text height plus 6 units before the rule.
        y += _fontTexto.GetHeight(g) + 6;
        g.DrawLine(Pens.Black, x, y, x + largura, y);
        y += 2;

        // Linhas da tabela
        while (_currentIndex < _leiloes.Count)
        {
            var leilao = _leiloes[_currentIndex];
            // D3 pads the sequence to three digits, so 7 becomes "007".
            var seq = leilao.Sequencia.ToString("D3");
            // Main auctions add the lot and its suffix after the item name; other auctions show
            // the name alone.
            var prenda = leilao.LeilaoPrincipal ? $"{leilao.PrendaNome}: {leilao.Lote} - {leilao.LoteSufixo}" : $"{leilao.PrendaNome}";
            var arrematador = leilao.ArrematadorNome;
            var valorStr = leilao.ValorLiquido.ToString("C");

            // Pagamento: soma ou lista
            string pgtoStr = string.Empty;
            // Rows without payments leave the column empty. Payments of 50 Pix and 30 Dinheiro
            // show 80 in the current culture's currency format, with "Pix, Dinheiro" on the next
            // line.
            if (leilao.Pagamentos.Count > 0)
            {
                var total = leilao.Pagamentos.Sum(h => h.Valor);
                var meios = string.Join(", ", leilao.Pagamentos.Select(h => h.FormaPgto));
                pgtoStr = $"{total:C}{Environment.NewLine}{meios}";
            }

            // Each text is measured wrapped to its own column width, so a long name makes the row
            // taller instead of spilling into the next column.
            var height1 = g.MeasureString(arrematador, _fontTexto, (int)colWidths[0]).Height;
            var height2 = g.MeasureString(seq, _fontTexto, (int)colWidths[1]).Height;
            var height3 = g.MeasureString(prenda, _fontTexto, (int)colWidths[2]).Height;
            var height4 = g.MeasureString(valorStr, _fontTexto, (int)colWidths[3]).Height;
            var height5 = g.MeasureString(pgtoStr, _fontTexto, (int)colWidths[4]).Height;

            // The tallest cell plus 4 units of padding sets the height of the shared row band.
            float rowHeight = new[] { height2, height3, height1, height4, height5 }.Max() + 4;

            // A row that would cross altura waits for the next page. _currentIndex is not
            // advanced, so that row is drawn first there, under a repeated title and column
            // headers.
            if (y + rowHeight > altura)
                break;

            // Zebra
            if (_currentIndex % 2 == 1)
                g.FillRectangle(_zebraBrush, x, y, largura, rowHeight);

            // Desenha as colunas
            g.DrawString(arrematador, _fontTexto, Brushes.Black, new RectangleF(xCol, y, colWidths[0], rowHeight));
            g.DrawString(seq, _fontTexto, Brushes.Black, new RectangleF(seqCol, y, colWidths[1], rowHeight));
            g.DrawString(prenda, _fontTexto, Brushes.Black, new RectangleF(prendaCol, y, colWidths[2], rowHeight));
            g.DrawString(valorStr, _fontTexto, Brushes.Black, new RectangleF(valorCol, y, colWidths[3], rowHeight),
                centro);
            g.DrawString(pgtoStr, _fontTexto, Brushes.Black, new RectangleF(pgtoCol, y, colWidths[4], rowHeight),
                centro);

            y += rowHeight;
            // The index counts across pages and rises only after a row is drawn, so the zebra
            // shading on odd rows alternates without a break at page boundaries.
            _currentIndex++;
        }

        // The totals follow the last row when their block (about 170 units: rules, five payment
        // methods and two totals) fits above the footer; else the next page carries them.
        var rodapeY = e.MarginBounds.Bottom - _fontRodape.GetHeight(g) - 5;
        // When the rows end near the bottom, the following page carries only the title, the column
        // headers and this totals block.
        bool totais = _currentIndex >= _leiloes.Count && y + 170 <= rodapeY;
        if (totais)
        {
            // Totais
            y += 10;
            g.DrawLine(Pens.Black, x, y, x + largura, y);
            y += 5;

            // This line and the next share one y, so the grand total is centred and the row count
            // is left-aligned on the same line.
            g.DrawString($"TOTAL ARREMATADO: {_total:C}", _fontTextoBold, Brushes.Black,
                new RectangleF(x, y, largura, _fontTexto.GetHeight(g)),
                centro);

            g.DrawString($"TOTAL LINHAS: {_leiloes.Count}", _fontTextoBold, Brushes.Black,
                new RectangleF(x, y, largura, _fontTexto.GetHeight(g)),
                esquerda);

            // Meios de pagamento
            y += 20;

            g.DrawString("RECEBIMENTOS", _fontTextoBold, Brushes.Black,
                new RectangleF(x, y, largura, _fontTexto.GetHeight(g)),
                centro);
            // Every tallied method is listed, including those that are still zero.
            foreach (var par in _meiosPgtoTotais)
            {
                y += 17;
                g.DrawString($"{par.Key}: {par.Value:C}", _fontTexto, Brushes.Black,
                    new RectangleF(x, y, largura, _fontTexto.GetHeight(g)),
                    centro);
            }

            y += 17;
            // Sums only the five tallied methods, not every payment on the rows.
            var totalRecebidos = _meiosPgtoTotais.Sum(p => p.Value);
            g.DrawString($"TOTAL RECEBIMENTOS: {totalRecebidos:C}", _fontTextoBold, Brushes.Black,
                new RectangleF(x, y, largura, _fontTexto.GetHeight(g)),
                centro);

            y += 17;
            // For example, a 500 total with 320 received prints 180. The value turns negative if
            // the tallied payments exceed the net total.
            g.DrawString($"TOTAL A RECEBER: {_total - totalRecebidos:C}", _fontTextoBold, Brushes.Black,
                new RectangleF(x, y, largura, _fontTexto.GetHeight(g)),
                centro);
        }

        // Rodapé com mais espaço e centralização correta
        var rodape = "Sistema desenvolvido por Exemplo Sistemas  |  (00) 0000-0000  |  (00) 00000-0000";
        var paginaStr = $"Página {_paginaAtual}";
        var s1 = g.MeasureString(rodape, _fontRodape);
        var s2 = g.MeasureString(paginaStr, _fontRodape);

        // The footer, on every page, sits just above the bottom margin, inside the 40-unit bottom
        // margin area reserved by the page settings.
        g.DrawString(rodape, _fontRodape, Brushes.Gray, x + (largura - s1.Width) / 2, rodapeY);
        // The page number is right-aligned to the table's right edge, on the same baseline as the
        // centred footer text.
        g.DrawString(paginaStr, _fontRodape, Brushes.Gray, x + largura - s2.Width, rodapeY);

        // Printing stops once the totals are drawn; the next page gets the next number.
        e.HasMorePages = !totais;
        if (e.HasMorePages)
            _paginaAtual++;
    }

}
