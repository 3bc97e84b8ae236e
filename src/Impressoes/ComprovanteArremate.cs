/*
 * Prints a one-page receipt for a single auction sale on a named printer, inside one column 283.5
 * units wide. Imprimir checks the printer, sets the copy count and starts printing. The PrintPage
 * handler then draws the page from top to bottom. Its two local helpers and the logo step share
 * one vertical cursor, linhaY, and each moves it down past what it drew, so the order of the calls
 * is the order on paper.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using PrinoZo.Models;

namespace PrinoZo.Impressoes
{
    /// <summary>
    /// Impressão compacta (estilo cupom) do comprovante de arremate do leilão para entrega dos animais.
    /// Sem dependência de ImageUtils — centraliza logo inline.
    /// </summary>
    public class ComprovanteArremate
    {
        /// <summary>
        /// Read only while the page is drawn. Festa, Prenda.Prenda and Arrematador are dereferenced
        /// without checks, so they must be set before Imprimir runs.
        /// </summary>
        private FestaLeilao _festaLeilao;
        private string _impressora;

        public ComprovanteArremate(string Impressora, FestaLeilao FestaLeilao)
        {
            _festaLeilao = FestaLeilao;
            _impressora = Impressora;
        }

        /// <param name="copias">Número de cópias a imprimir. 1 (padrão) = via única.</param>
        public void Imprimir(short copias = 1)
        {
            // The document is disposed when Imprimir returns. The copy count is copias raised to
            // at least 1: 0 or -2 become 1, and 3 stays 3.
            using var pd = new PrintDocument();
            pd.PrinterSettings.PrinterName = _impressora;

            // Validar impressora antes de qualquer coisa
            if (!pd.PrinterSettings.IsValid)
                throw new InvalidOperationException($"Impressora inválida ou indisponível: {_impressora}");

            // Alocar as cópias antes de disparar o Print — o driver gera cada uma
            // atraves de uma chamada interna à PrintPage
            pd.PrinterSettings.Copies = Math.Max((short)1, copias);
            pd.OriginAtMargins = false;
            pd.PrintPage += PrintPage;
            pd.Print();
        }

        /// <summary>
        /// Draws the whole receipt on one page. Fonts are created on each call and disposed when
        /// the handler returns.
        /// </summary>
        private void PrintPage(object? sender, PrintPageEventArgs e)
        {
            using var fTitulo = new Font("Arial", 14, FontStyle.Bold);
            using var fTextoSimples = new Font("Arial", 10, FontStyle.Regular);
            using var fTextoNegrito = new Font("Arial", 10, FontStyle.Bold);
            using var fPrendaGrande = new Font("Arial", 12, FontStyle.Bold);

            // Top of the next block. The helpers and the logo step advance it, and the blank gaps
            // below are added to it directly.
            var linhaY = 10f;
            var g = e.Graphics ?? throw new InvalidOperationException("Não foi possível obter o contexto de impressão.");
            // 100 × 2.835 = 283.5. The same value is the wrap width for text and the span used to
            // centre text, the logo and the rules.
            var larguraUtil = 100f * 2.835f;   // largura de 100mm convertida para pontos

            // ================================================================
            // 0. Logotipo (centralizado no topo, em largura menor)
            // ================================================================
            if (_festaLeilao.Festa.Logotipo != null)
            {
                // The stream is declared before the image, so it is disposed after it;
                // Image.FromStream needs the stream to stay open while the image is used.
                using var ms = new MemoryStream(_festaLeilao.Festa.Logotipo);
                using var logo = Image.FromStream(ms);

                // Redimensiona para caber na largura do cupom (menor que a impressão grande)
                float maxLogoWidth = larguraUtil - 20;
                float maxLogoHeight = 100f;
                // Taking the smaller ratio keeps the aspect ratio within 263.5 × 100. A 527×100
                // logo gives min(0.5, 1.0) = 0.5 and is drawn 263.5×50. A 50×50 logo gives
                // min(5.27, 2) = 2 and is enlarged to 100×100.
                float factor = Math.Min(maxLogoWidth / logo.Width, maxLogoHeight / logo.Height);

                float drawWidth = logo.Width * factor;
                float drawHeight = logo.Height * factor;
                float drawX = (larguraUtil - drawWidth) / 2f;

                g.DrawImage(logo, drawX, linhaY, drawWidth, drawHeight);
                linhaY += drawHeight + 10;
            }

            // ================================================================
            // 1. Cabeçalho
            // ================================================================
            AdicionarTexto("COMPROVANTE", fTitulo, true);
            AdicionarTexto(_festaLeilao.Festa.Nome.ToUpper(), fPrendaGrande, true);
            AdicionarTexto($"SEQUÊNCIA: {_festaLeilao.Sequencia}", fTitulo, true);
            AdicionarLinha(g, larguraUtil, 10, true);

            // ================================================================
            // 2. Dados do lote e arrematador
            // ================================================================
            AdicionarTexto("Prenda: " + _festaLeilao.Prenda.Prenda.Nome, fPrendaGrande, false);
            // N2 prints two decimals with the current culture's separators, so 1500 prints as
            // 1.500,00 under pt-BR.
            AdicionarTexto($"Valor: R$ {_festaLeilao.ValorArrematado:N2}", fPrendaGrande, false);
            AdicionarTexto("Arrematado por: " + _festaLeilao.Arrematador.Nome, fTitulo, false);

            // Only the first phone is printed. A null or empty list still prints the label, with
            // nothing after it.
            if (_festaLeilao.Arrematador.Telefones != null && _festaLeilao.Arrematador.Telefones.Count > 0)
                AdicionarTexto("Telefone: " + _festaLeilao.Arrematador.Telefones.First().Telefone, fTextoSimples, false);
            else
                AdicionarTexto("Telefone: ", fTextoSimples, false);

            AdicionarTexto("Lote: " + _festaLeilao.Prenda.Lote + " - " + _festaLeilao.LoteSufixo, fTextoSimples, false);

            if (_festaLeilao.DoadoPara != null)
                AdicionarTexto("Doado a: " + _festaLeilao.DoadoPara.Nome, fTextoSimples, false);

            AdicionarTexto($"Data: {_festaLeilao.Data:dd/MM/yyyy HH:mm}", fTextoSimples, false);
            AdicionarLinha(g, larguraUtil, 10, true);

            if (!string.IsNullOrWhiteSpace(_festaLeilao.Descricao))
            {
                AdicionarTexto(_festaLeilao.Descricao ?? string.Empty, fPrendaGrande, false);
                AdicionarLinha(g, larguraUtil, 10, true);
            }
            // ================================================================
            // 3. Assinatura e Rodapé
            // ================================================================
            linhaY += 70;
            // The 70 units added above leave blank space for the signature. This solid rule uses a
            // 20-unit inset, so it runs from 20 to 263.5.
            AdicionarLinha(g, larguraUtil, 20, false);
            AdicionarTexto(_festaLeilao.Arrematador.Nome, fTextoSimples, true);

            linhaY += 50;

            AdicionarTexto("Sistema desenvolvido por", fTextoSimples, true);
            AdicionarTexto("Nortec Sistemas", fTextoNegrito, true);
            AdicionarTexto("(00) 0000-0000 | (00) 00000-0000", fTextoSimples, true);

            linhaY += 20;
            AdicionarTexto(".", fTextoSimples);

            // The page count is always one, so the copy count set in Imprimir alone decides how
            // many receipts come out.
            e.HasMorePages = false;

            // Measures the text wrapped to 283 units, the width cut to an int, and draws it in a
            // box of the measured height. Centred text gets a box of exactly its measured width at
            // x = (283.5 − width) / 2. Other text starts at x = 10 with the full width. linhaY
            // then moves down by the measured height, so wrapped lines push down everything after
            // them.
            void AdicionarTexto(string texto, Font fonte, bool centralizar = false)
            {
                var tamanhoTexto = g.MeasureString(texto, fonte, (int)larguraUtil);
                var rect = new RectangleF(centralizar ? (larguraUtil - tamanhoTexto.Width) / 2 : 10, linhaY, centralizar ? tamanhoTexto.Width : larguraUtil, tamanhoTexto.Height);
                g.DrawString(texto, fonte, Brushes.Black, rect);
                linhaY = linhaY + tamanhoTexto.Height;
            }

            // Draws the rule 4 units below linhaY, from margemX to largura − margemX; with 283.5
            // and 10 that is 10 to 273.5. linhaY ends 10 units lower than it started.
            void AdicionarLinha(Graphics g, float largura, float margemX = 10, bool tracejada = false)
            {
                using var pen = tracejada
                    ? new Pen(Color.Black, 1) { DashStyle = DashStyle.Dash }
                    : new Pen(Color.Black);

                var y = linhaY + 4;
                g.DrawLine(pen, margemX, y, margemX + largura - (margemX * 2), y);
                linhaY = y + 6;
            }
        }
    }
}
