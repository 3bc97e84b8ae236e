/*
 * Builds a PDF report of auctioned items: the constructor groups auction records by item id and
 * name into rows with a count and a net-value sum, sorted by name. ExportarPdf draws each page
 * onto a 180 dpi GDI+ bitmap through an XGraphics wrapper and places that bitmap as the whole
 * content of an A4 PDF page. Rows are laid out until the next one would cross the content limit,
 * and the shared row index carries the rest to the next page. The totals block is drawn once every
 * row is placed and 30 points remain. Fonts are recreated before each page is drawn, and the saved
 * file is checked for a PDF header.
 */
using System.IO;
using System.Drawing;
using PrinoZo.Models;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using XPens = PdfSharp.Drawing.XPens;
using XBrushes = PdfSharp.Drawing.XBrushes;
using XRect = PdfSharp.Drawing.XRect;
using XGraphics = PdfSharp.Drawing.XGraphics;
using XImage = PdfSharp.Drawing.XImage;
using XBrush = PdfSharp.Drawing.XBrush;
using XSolidBrush = PdfSharp.Drawing.XSolidBrush;

namespace PrinoZo;

public class RelatorioPrendasPrinter
{
    /// <summary>
    /// Sizes are in points; 595 by 842 points is A4 at 72 points per inch, which matches the page
    /// size set on each PDF page.
    /// </summary>
    private const double Margem = 28;
    private const double EspacoRodape = 34;
    private const double LarguraPagina = 595;
    private const double AlturaPagina = 842;
    /// <summary>
    /// Bitmap dots per inch; 595 * 180 / 72 = 1487.5, rounded up to 1488 pixels wide, and 842 * 180
    /// / 72 = 2105 pixels high.
    /// </summary>
    private const float Resolucao = 180f;
    private readonly List<RelatorioPrendaItem> _prendas;
    private readonly string _descricaoFiltros;
    private readonly XBrush _zebraBrush = new XSolidBrush(XColor.FromArgb(240, 240, 240));

    public RelatorioPrendasPrinter(IEnumerable<LeilaoRealizadoItem> leiloes, string descricaoFiltros)
    {
        _descricaoFiltros = descricaoFiltros;
        // The key pairs id and name, so records sharing an id but with different names become
        // separate rows. Rows are sorted case-insensitively under the current culture.
        _prendas = leiloes
            .GroupBy(leilao => new { leilao.PrendaId, Nome = leilao.PrendaNome })
            .Select(grupo => new RelatorioPrendaItem(
                grupo.Key.Nome,
                grupo.Count(),
                grupo.Sum(leilao => leilao.ValorLiquido)))
            .OrderBy(item => item.Prenda, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    public void ExportarPdf(string caminhoArquivo)
    {
        // The resolved absolute path is used for the folder check, for Save and for ValidarPdf, so
        // all three refer to the same file.
        var caminhoCompleto = Path.GetFullPath(caminhoArquivo);
        var pasta = Path.GetDirectoryName(caminhoCompleto);
        if (string.IsNullOrWhiteSpace(pasta) || !Directory.Exists(pasta))
        {
            throw new DirectoryNotFoundException("A pasta selecionada para o PDF não existe.");
        }

        using var documento = new PdfDocument();
        documento.Info.Title = "Relatório de Prendas";
        documento.Info.Creator = "MELVATIA - Gerenciador de Leilões";
        // indiceItem lives outside the page loop, so each page resumes at the first row the
        // previous page could not fit.
        var indiceItem = 0;
        var paginaAtual = 1;
        var relatorioFinalizado = false;
        var larguraBitmap = (int)Math.Ceiling(LarguraPagina * Resolucao / 72.0);
        var alturaBitmap = (int)Math.Ceiling(AlturaPagina * Resolucao / 72.0);

        // Each pass renders and appends exactly one page. With no rows, the first page holds only
        // the headers and the totals.
        while (!relatorioFinalizado)
        {
            // Must run before DesenharCabecalho, which measures text with these fonts.
            CriarFontesDaPagina();
            using var bitmap = new Bitmap(larguraBitmap, alturaBitmap, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bitmap.SetResolution(Resolucao, Resolucao);
            using (var graficoBitmap = Graphics.FromImage(bitmap))
            {
                graficoBitmap.Clear(System.Drawing.Color.White);
                graficoBitmap.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graficoBitmap.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graficoBitmap.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graficoBitmap.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            // The XGraphics works in points over the bitmap; scaling by 180 / 72 = 2.5 makes the
            // 595-point page fill the 1488-pixel width.
            using var g = XGraphics.FromGraphics(graficoBitmap, new XSize(LarguraPagina, AlturaPagina), XGraphicsUnit.Point, new PdfSharp.Events.RenderEvents());
            g.ScaleTransform(Resolucao / 72.0);

            // Content width is 595 - 56 = 539 points; rows stop at 842 - 34 - 16 = 792, leaving
            // space above the footer at 808.
            var largura = LarguraPagina - (Margem * 2);
            var limiteConteudo = AlturaPagina - EspacoRodape - 16;

            var posicaoY = DesenharCabecalho(g, largura);

            // Shares add up to 100 percent: about 247.9, 97.0, 102.4 and 91.6 points. The left
            // edges start at 28, 275.9, 373.0 and 475.4.
            var colunas = new[] { largura * .46, largura * .18, largura * .19, largura * .17 };
            var posicoes = new[]
            {
                Margem,
                Margem + colunas[0],
                Margem + colunas[0] + colunas[1],
                Margem + colunas[0] + colunas[1] + colunas[2]
            };
            posicaoY = DesenharCabecalhoColunas(g, posicoes, colunas, posicaoY, largura);

            while (indiceItem < _prendas.Count)
            {
                var item = _prendas[indiceItem];
                var linhasPrenda = QuebrarTexto(g, item.Prenda, _fontTexto, colunas[0] - 6);
                // 11 points per wrapped line plus 6 of padding, at least 18. One line gives 17,
                // raised to 18; two lines give 28.
                var alturaLinha = Math.Max(18, (linhasPrenda.Count * 11) + 6);

                // Leaving the loop without incrementing keeps this row for the next page.
                if (posicaoY + alturaLinha > limiteConteudo)
                {
                    break;
                }

                // The global index is used, so shading keeps alternating across page breaks.
                if (indiceItem % 2 == 1)
                {
                    g.DrawRectangle(_zebraBrush, Margem, posicaoY, largura, alturaLinha);
                }

                DesenharLinhas(g, linhasPrenda, _fontTexto, posicoes[0] + 3, posicaoY + 3, colunas[0] - 6);
                // N0 and C format with the current culture: thousands separators with no decimals,
                // and the local currency.
                DesenharTextoDireita(g, item.Quantidade.ToString("N0"), posicoes[1], posicaoY + 3, colunas[1] - 3, alturaLinha);
                DesenharTextoDireita(g, item.ValorTotal.ToString("C"), posicoes[2], posicaoY + 3, colunas[2] - 3, alturaLinha);
                DesenharTextoDireita(g, item.Media.ToString("C"), posicoes[3], posicaoY + 3, colunas[3] - 3, alturaLinha);
                posicaoY += alturaLinha;
                indiceItem++;
            }

            // 30 points cover the 8-point gap, the 5-point offset and the 16-point total row. If
            // the rows end too close to the limit, one more page is made with only the headers and
            // the totals.
            if (indiceItem == _prendas.Count && posicaoY + 30 <= limiteConteudo)
            {
                DesenharTotalizador(g, posicoes, colunas, posicaoY + 8, largura);
                relatorioFinalizado = true;
            }

            DesenharRodape(g, AlturaPagina, paginaAtual, largura);
            }

            // The bitmap is stretched to the page's full width and height, so the page content is
            // a single raster image.
            var pagina = documento.AddPage();
            pagina.Size = PdfSharp.PageSize.A4;
            pagina.Orientation = PdfSharp.PageOrientation.Portrait;
            using var imagemPdf = XImage.FromGdiPlusImage(bitmap);
            using var graficoPdf = XGraphics.FromPdfPage(pagina);
            graficoPdf.DrawImage(imagemPdf, 0, 0, pagina.Width.Point, pagina.Height.Point);
            paginaAtual++;
        }

        // Saved only after every page has been added.
        documento.Save(caminhoCompleto);
        ValidarPdf(caminhoCompleto);
    }

    /// <summary>
    /// Assigned by CriarFontesDaPagina; null until its first call.
    /// </summary>
    private XFont _fontCabecalho;
    private XFont _fontSubtitulo;
    private XFont _fontTitulo;
    private XFont _fontTexto;
    private XFont _fontTextoBold;
    private XFont _fontRodape;

    private sealed class RelatorioPrendaItem
    {
        public RelatorioPrendaItem(string prenda, int quantidade, decimal valorTotal)
        {
            Prenda = prenda;
            Quantidade = quantidade;
            ValorTotal = valorTotal;
        }

        public string Prenda { get; }
        public int Quantidade { get; }
        public decimal ValorTotal { get; }
        /// <summary>
        /// Three records totaling 150 give 50. Grouping makes Quantidade at least 1, so the zero
        /// guard never triggers here.
        /// </summary>
        public decimal Media => Quantidade == 0 ? 0 : ValorTotal / Quantidade;
    }

    private void CriarFontesDaPagina()
    {
        _fontCabecalho = new XFont("Segoe UI", 14, XFontStyleEx.Bold);
        _fontTexto = new XFont("Segoe UI", 9, XFontStyleEx.Regular);
        // The subtitle shares the body font, and the bold text shares the column-title font.
        _fontSubtitulo = _fontTexto;
        _fontTitulo = new XFont("Arial", 9, XFontStyleEx.Bold);
        _fontTextoBold = _fontTitulo;
        _fontRodape = new XFont("Segoe UI", 8, XFontStyleEx.Italic);
    }

    /// <summary>
    /// Draws the centered title at its measured height, then the filter description wrapped at 11
    /// points per line. Returns the y where the column headers start; a two-line description adds
    /// 32 points below the title block.
    /// </summary>
    private double DesenharCabecalho(XGraphics g, double largura)
    {
        double y = Margem;
        var alturaTitulo = g.MeasureString("RELATÓRIO DE PRENDAS", _fontCabecalho).Height;
        DesenharTexto(g, "RELATÓRIO DE PRENDAS", _fontCabecalho, XBrushes.Black,
            new XRect(Margem, y, largura, alturaTitulo), CentralizadoNoTopo);
        y += alturaTitulo + 10;

        var linhasSubtitulo = QuebrarTexto(g, _descricaoFiltros, _fontSubtitulo, largura);
        DesenharLinhas(g, linhasSubtitulo, _fontSubtitulo, Margem, y, largura);
        y += linhasSubtitulo.Count * 11 + 10;

        return y;
    }

    /// <summary>
    /// QUANTIDADE and LEILOADA are stacked at y and y + 11 inside a 25-point band. A rule follows,
    /// and the first data row starts 27 points below the given y.
    /// </summary>
    private double DesenharCabecalhoColunas(XGraphics g, double[] posicoes, double[] larguras, double y, double largura)
    {
        DesenharTexto(g, "PRENDA", _fontTitulo, XBrushes.Black, new XRect(posicoes[0] + 3, y, larguras[0] - 6, 25), AlinhadoNoTopo);
        DesenharTexto(g, "QUANTIDADE", _fontTitulo, XBrushes.Black, new XRect(posicoes[1], y, larguras[1] - 3, 11), AlinhadoADireita);
        DesenharTexto(g, "LEILOADA", _fontTitulo, XBrushes.Black, new XRect(posicoes[1], y + 11, larguras[1] - 3, 11), AlinhadoADireita);
        DesenharTexto(g, "VALOR TOTAL", _fontTitulo, XBrushes.Black, new XRect(posicoes[2], y, larguras[2] - 3, 25), AlinhadoADireita);
        DesenharTexto(g, "MÉDIA", _fontTitulo, XBrushes.Black, new XRect(posicoes[3], y, larguras[3] - 3, 25), AlinhadoADireita);
        y += 25;
        g.DrawLine(XPens.Black, Margem, y, Margem + largura, y);
        return y + 2;
    }

    /// <summary>
    /// Totals use every row, not just this page's rows. The overall average is weighted by count:
    /// rows (1, 100) and (3, 60) give 160 / 4 = 40, not the mean of 100 and 20.
    /// </summary>
    private void DesenharTotalizador(XGraphics g, double[] posicoes, double[] larguras, double y, double largura)
    {
        var quantidadeTotal = _prendas.Sum(item => item.Quantidade);
        var valorTotal = _prendas.Sum(item => item.ValorTotal);
        var mediaGeral = quantidadeTotal == 0 ? 0 : valorTotal / quantidadeTotal;
        g.DrawLine(XPens.Black, Margem, y, Margem + largura, y);
        y += 5;

        DesenharTexto(g, "TOTAL", _fontTextoBold, XBrushes.Black, new XRect(posicoes[0] + 3, y, larguras[0] - 6, 16), AlinhadoNoTopo);
        DesenharTexto(g, quantidadeTotal.ToString("N0"), _fontTextoBold, XBrushes.Black, new XRect(posicoes[1], y, larguras[1] - 3, 16), AlinhadoADireita);
        DesenharTexto(g, valorTotal.ToString("C"), _fontTextoBold, XBrushes.Black, new XRect(posicoes[2], y, larguras[2] - 3, 16), AlinhadoADireita);
        DesenharTexto(g, mediaGeral.ToString("C"), _fontTextoBold, XBrushes.Black, new XRect(posicoes[3], y, larguras[3] - 3, 16), AlinhadoADireita);
    }

    /// <summary>
    /// The credit line is centered and the page number is right-aligned in the same rectangle at
    /// 842 - 34 = 808.
    /// </summary>
    private void DesenharRodape(XGraphics g, double alturaPagina, int paginaAtual, double largura)
    {
        var textoPagina = $"Página {paginaAtual}";
        var y = alturaPagina - EspacoRodape;
        DesenharTexto(g, "Sistema desenvolvido por Fornecedor Exemplo  |  (00) 0000-0000  |  (00) 00000-0000", _fontRodape,
            XBrushes.Gray, new XRect(Margem, y, largura, 12), CentralizadoNoTopo);
        DesenharTexto(g, textoPagina, _fontRodape, XBrushes.Gray, new XRect(Margem, y, largura, 12), AlinhadoADireita);
    }

    private void DesenharTextoDireita(XGraphics g, string texto, double x, double y, double largura, double altura)
    {
        DesenharTexto(g, texto, _fontTexto, XBrushes.Black, new XRect(x, y, largura, altura), AlinhadoADireita);
    }

    /// <summary>
    /// Each line goes 11 points below the previous one, matching the row-height arithmetic in
    /// ExportarPdf.
    /// </summary>
    private static void DesenharLinhas(XGraphics g, IEnumerable<string> linhas, XFont fonte, double x, double y, double largura)
    {
        foreach (var linha in linhas)
        {
            DesenharTexto(g, linha, fonte, XBrushes.Black, new XRect(x, y, largura, 11), AlinhadoNoTopo);
            y += 11;
        }
    }

    private static void DesenharTexto(XGraphics g, string texto, XFont fonte, XBrush brush, XRect area, XStringFormat formato)
    {
        g.DrawString(texto, fonte, brush, area, formato);
    }

    /// <summary>
    /// Greedy wrap on spaces: a word is appended while the measured line fits, otherwise the line
    /// is closed and the word starts a new one. A single word wider than the limit stays whole on
    /// its own line. Repeated spaces collapse into one.
    /// </summary>
    private static List<string> QuebrarTexto(XGraphics g, string texto, XFont fonte, double larguraMaxima)
    {
        var linhas = new List<string>();
        var palavras = texto.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var linhaAtual = string.Empty;

        foreach (var palavra in palavras)
        {
            var teste = string.IsNullOrEmpty(linhaAtual) ? palavra : linhaAtual + " " + palavra;
            if (g.MeasureString(teste, fonte).Width <= larguraMaxima)
            {
                linhaAtual = teste;
                continue;
            }

            if (!string.IsNullOrEmpty(linhaAtual))
            {
                linhas.Add(linhaAtual);
            }

            linhaAtual = palavra;
        }

        if (!string.IsNullOrEmpty(linhaAtual))
        {
            linhas.Add(linhaAtual);
        }

        // Blank text still yields one line, so callers reserve a line's height.
        if (linhas.Count == 0)
        {
            linhas.Add(string.Empty);
        }

        return linhas;
    }

    /// <summary>
    /// Reads the first five bytes and compares them with the "%PDF-" signature. A file shorter than
    /// five bytes fails the length check.
    /// </summary>
    private static void ValidarPdf(string caminhoArquivo)
    {
        if (!File.Exists(caminhoArquivo))
        {
            throw new IOException("O arquivo PDF não foi criado.");
        }

        using var stream = File.OpenRead(caminhoArquivo);
        Span<byte> cabecalho = stackalloc byte[5];
        if (stream.Read(cabecalho) != cabecalho.Length || !cabecalho.SequenceEqual("%PDF-"u8))
        {
            throw new IOException("O arquivo gerado não é um PDF válido.");
        }
    }

    /// <summary>
    /// Near/Near is left and top; Far gives right alignment and Center centers horizontally, both
    /// anchored at the top of the rectangle.
    /// </summary>
    private static readonly XStringFormat AlinhadoNoTopo = new()
    {
        Alignment = XStringAlignment.Near,
        LineAlignment = XLineAlignment.Near
    };

    private static readonly XStringFormat AlinhadoADireita = new()
    {
        Alignment = XStringAlignment.Far,
        LineAlignment = XLineAlignment.Near
    };

    private static readonly XStringFormat CentralizadoNoTopo = new()
    {
        Alignment = XStringAlignment.Center,
        LineAlignment = XLineAlignment.Near
    };
}
