/*
 * Prints, previews or exports a paginated A4 table of cattle deliveries, with one row per buyer
 * and address. Each output method builds a fresh PrintDocument from CriarDocumento. Its BeginPrint
 * handler rewinds the row index and page number, and OnPrintPage draws rows from that index until
 * the page is full. The fonts and brush are fields shared by every document, so Dispose must run
 * only after printing ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using PrinoZo.Helpers;
using PrinoZo.Models;
using System.Windows.Forms;

namespace PrinoZo.Relatorios
{
    /// <summary>
    /// Builds the delivery report: one row per buyer and address, with pagination kept in fields so
    /// that each PrintPage call resumes where the last one stopped. Disposing it frees its fonts
    /// and brush.
    /// </summary>
    public class RelatorioEntregaGadoPrinter : IDisposable
    {
        private readonly string _impressora;
        private readonly List<EntregaGado> _entregas;
        private readonly string _nomeFesta;
        /// <summary>
        /// Index into the grouped rows of the next row to draw. It advances only after a row is
        /// drawn and is reset in BeginPrint.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// Page number printed in the footer. It is raised only when another page follows.
        /// </summary>
        private int _paginaAtual;

        private readonly Font _fontCabecalho = new("Segoe UI", 14, FontStyle.Bold);
        private readonly Font _fontTitulo = new("Segoe UI", 10, FontStyle.Bold);
        private readonly Font _fontTexto = new("Segoe UI", 9);
        private readonly Font _fontRodape = new("Segoe UI", 8, FontStyle.Italic);
        private readonly Brush _zebraBrush = new SolidBrush(Color.FromArgb(240, 240, 240));

        public RelatorioEntregaGadoPrinter(string impressora, List<EntregaGado> entregas, string nomeFesta)
        {
            _impressora = impressora;
            _entregas = entregas;
            _nomeFesta = nomeFesta;
            _paginaAtual = 1;
        }

        /// <summary>
        /// Called after Visualizar, Imprimir or ExportarPdf has returned, because every document
        /// built here draws with these objects.
        /// </summary>
        public void Dispose()
        {
            _fontCabecalho.Dispose();
            _fontTitulo.Dispose();
            _fontTexto.Dispose();
            _fontRodape.Dispose();
            _zebraBrush.Dispose();
        }

        /// <summary>
        /// Blocks until the preview closes. Printing from the preview starts a new run, and
        /// BeginPrint rewinds the state again.
        /// </summary>
        public void Visualizar()
        {
            using var doc = CriarDocumento(_impressora);
            using var ppd = new PrintPreviewDialog { Document = doc, Width = 800, Height = 600 };
            ppd.ShowDialog();
        }

        public void Imprimir()
        {
            using var doc = CriarDocumento(_impressora);
            doc.Print();
        }

        public void ExportarPdf(string caminhoArquivo)
        {
            using var doc = CriarDocumento("Microsoft Print to PDF"); // nome da impressora virtual de PDF no Windows
            PdfExportHelper.Exportar(doc, caminhoArquivo);
        }

        /// <summary>
        /// Sizes are in hundredths of an inch: 827 × 1169 is A4. The margins leave 10 on the top
        /// and sides and 40 at the bottom.
        /// </summary>
        private PrintDocument CriarDocumento(string impressora)
        {
            var doc = new PrintDocument
            {
                DocumentName = "Entrega de Gado",
                PrinterSettings = { PrinterName = impressora },
                DefaultPageSettings =
                {
                    Landscape = false,
                    PaperSize = new PaperSize("A4", 827, 1169),
                    Margins = new Margins(10, 10, 10, 40)
                },
                OriginAtMargins = false
            };

            // Without this reset, a second run on the same object, such as printing after a
            // preview, would start past the last group and print only headers and footers.
            doc.BeginPrint += (_, _) =>
            {
                _currentIndex = 0;
                _paginaAtual = 1;
            };

            doc.PrintPage += OnPrintPage;
            return doc;
        }

        private void OnPrintPage(object? sender, PrintPageEventArgs e)
        {
            var g = e.Graphics ?? throw new InvalidOperationException("Não foi possível obter o contexto de impressão.");

            // With the A4 size and margins above, MarginBounds is 807 wide and ends at 1129. So
            // the usable width is 766.65, the rows stop at 1069, and the 60 units left below hold
            // the footer.
            float larguraUtil = e.MarginBounds.Width * 0.95f;
            float left = e.MarginBounds.Left;
            float top = e.MarginBounds.Top;
            float bottom = e.MarginBounds.Bottom - 60;

            // Cabeçalho
            var titulo = $"ENTREGA DE GADO - {_nomeFesta}";
            var sizeTitulo = g.MeasureString(titulo, _fontCabecalho);
            g.DrawString(titulo, _fontCabecalho, Brushes.Black, left + (larguraUtil - sizeTitulo.Width) / 2, top);
            top += sizeTitulo.Height + 10;

            // Colunas
            float[] colWidths = { larguraUtil * 0.30f, larguraUtil * 0.35f, larguraUtil * 0.15f, larguraUtil * 0.20f };
            float x0 = left;
            float x1 = x0 + colWidths[0];
            float x2 = x1 + colWidths[1];
            float x3 = x2 + colWidths[2];

            g.DrawString("ARREMATADOR", _fontTitulo, Brushes.Black, new RectangleF(x0, top, colWidths[0], 20));
            g.DrawString("LOTES", _fontTitulo, Brushes.Black, new RectangleF(x1, top, colWidths[1], 20));
            g.DrawString("TELEFONE", _fontTitulo, Brushes.Black, new RectangleF(x2, top, colWidths[2], 20));
            g.DrawString("ENTREGA", _fontTitulo, Brushes.Black, new RectangleF(x3, top, colWidths[3], 20));
            // The header row advances by the body font's height plus 6 and then a rule. The title
            // and column heads repeat on every page.
            top += _fontTexto.GetHeight(g) + 6;
            g.DrawLine(Pens.Black, left, top, left + larguraUtil, top);
            top += 2;

            // Agrupar por Pessoa
            var grupos = _entregas
                .GroupBy(entrega => new { entrega.PessoaId, entrega.Endereco })
                .ToList();
            // Groups are rebuilt on every page. GroupBy keeps the order of first appearance, so
            // _currentIndex points at the same group each time as long as _entregas does not
            // change during printing. topoLinhas records where the rows begin on this page.
            float topoLinhas = top;

            while (_currentIndex < grupos.Count)
            {
                var grupo = grupos[_currentIndex];
                var primeiraEntrega = grupo.First();
                var arrematador = primeiraEntrega.Pessoa;

                // Only the buyer's first phone is shown, and "-" when there are none.
                var telefones = primeiraEntrega.Pessoa.Telefones;
                var telefone = telefones != null && telefones.Count > 0 ? telefones.First().Telefone : "-";

                var lotes = new List<string>();
                // Numeric lots are ordered by number, so "2" comes before "10"; other lots follow,
                // as text.
                foreach (var entrega in grupo
                    .OrderBy(entrega => int.TryParse(entrega.FestaLeilao.Prenda.Lote, out var numero) ? numero : int.MaxValue)
                    .ThenBy(entrega => entrega.FestaLeilao.Prenda.Lote))
                {
                    var lote = entrega.FestaLeilao.Prenda.Lote;
                    // Blank lots are left out. A donated lot is written as the recipient's name, a
                    // colon and the lot, such as "Name: 7".
                    if (!string.IsNullOrWhiteSpace(lote))
                    {
                        if (entrega.FestaLeilao.DoadoPara != null)
                        {
                            lotes.Add(entrega.FestaLeilao.DoadoPara.Nome + ": " + lote);
                        }
                        else
                        {
                            lotes.Add(lote);
                        }
                    }
                }

                float altNome = g.MeasureString(arrematador.Nome, _fontTexto, (int)colWidths[0]).Height;
                float altEndereco = g.MeasureString(primeiraEntrega.Endereco ?? "", _fontTexto, (int)colWidths[3]).Height;
                float altTelefone = g.MeasureString(telefone ?? "", _fontTexto, (int)colWidths[2]).Height;
                float altLotes = g.MeasureString(string.Join(", ", lotes) ?? "", _fontTexto, (int)colWidths[1]).Height;
                // The row is as tall as its tallest wrapped cell, plus 4 units of padding.
                float altura = new[] { altNome, altEndereco, altTelefone, altLotes }.Max() + 4;

                // A row that does not fit is deferred to the next page without advancing
                // _currentIndex; the footer below is still drawn on this page. A single row taller
                // than a whole page is drawn cut at the footer reserve, so printing moves on.
                if (top + altura > bottom)
                {
                    if (top > topoLinhas)
                        break;
                    altura = bottom - top;
                }

                // Zebra
                if (_currentIndex % 2 == 1)
                {
                    // Odd indexes are shaded. The index runs across pages, so the stripes continue
                    // from one page to the next.
                    g.FillRectangle(_zebraBrush, left, top, larguraUtil, altura);
                }

                float x = x0;
                g.DrawString(arrematador.Nome, _fontTexto, Brushes.Black, new RectangleF(x, top, colWidths[0], altura));
                x += colWidths[0];
                g.DrawString(string.Join(", ", lotes) ?? "", _fontTexto, Brushes.Black, new RectangleF(x, top, colWidths[1], altura));
                x += colWidths[1];
                g.DrawString(telefone ?? "", _fontTexto, Brushes.Black, new RectangleF(x, top, colWidths[2], altura));
                x += colWidths[2];
                g.DrawString(primeiraEntrega.Endereco ?? "", _fontTexto, Brushes.Black, new RectangleF(x, top, colWidths[3], altura));

                top += altura;
                _currentIndex++;
            }

            // --- Rodapé ---
            var rodapeTextoCentral = "Sistema desenvolvido por Nortec Sistemas  |  (00) 0000-0000  |  (00) 00000-0000";
            var rodapeTextoDireito = $"Página {_paginaAtual}";

            var sizeCentral = g.MeasureString(rodapeTextoCentral, _fontRodape);
            var sizeDireito = g.MeasureString(rodapeTextoDireito, _fontRodape);

            // The footer sits one footer-font line plus 5 units above the margin bottom, inside
            // the 60 units kept clear of rows.
            float rodapeY = e.MarginBounds.Bottom - _fontRodape.GetHeight(g) - 5;

            // Centralizado
            g.DrawString(rodapeTextoCentral, _fontRodape, Brushes.Gray,
                         left + (larguraUtil - sizeCentral.Width) / 2,
                         rodapeY);

            // Direita
            g.DrawString(rodapeTextoDireito, _fontRodape, Brushes.Gray,
                         left + larguraUtil - sizeDireito.Width,
                         rodapeY);

            // Pages follow while groups remain; the next one gets the next number.
            e.HasMorePages = _currentIndex < grupos.Count;
            if (e.HasMorePages)
                _paginaAtual++;
        }

    }
}
