/*
 * Prints a one-page release receipt for one auction sale. It shows the item and lot centred in
 * large type, then the date, sequence, value, buyer and phone, an optional recipient and
 * description, and the festival's due date. After that come a delivery-location label with blank
 * space below it and a signature line. Imprimir validates the printer, sets the copy count and
 * prints. PrintPage draws the whole page through two local helpers that share the cursor linhaY
 * and advance it after each block.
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
    public class ComprovanteArrematePrincipal
    {
        /// <summary>
        /// Festa, Prenda.Prenda and Arrematador are used without null checks while the page is
        /// drawn, so they must be set before Imprimir.
        /// </summary>
        private FestaLeilao _festaLeilao;
        private string _impressora;

        public ComprovanteArrematePrincipal(string Impressora, FestaLeilao FestaLeilao)
        {
            _festaLeilao = FestaLeilao;
            _impressora = Impressora;
        }   

        public void Imprimir(short copias = 1)
        {
            // Disposed when Imprimir returns. The copy count below cannot drop under 1, so copias
            // of 0 still prints one receipt.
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
        /// Fonts live only for this call. linhaY starts 10 units from the top, and every helper
        /// call moves it down.
        /// </summary>
        private void PrintPage(object? sender, PrintPageEventArgs e)
        {
            using var fTitulo = new Font("Arial", 14, FontStyle.Bold);
            using var fTextoSimples = new Font("Arial", 10, FontStyle.Regular);
            using var fTextoNegrito = new Font("Arial", 10, FontStyle.Bold);
            using var fPrendaGrande = new Font("Arial", 12, FontStyle.Bold);

            var linhaY = 10f;
            var g = e.Graphics ?? throw new InvalidOperationException("Não foi possível obter o contexto de impressão.");
            var larguraUtil = 100f * 2.835f;   // largura de 100mm convertida para pontos

            // ================================================================
            // 0. Logotipo (centralizado no topo, em largura menor)
            // ================================================================
            if (_festaLeilao.Festa.Logotipo != null)
            {
                // The image depends on this stream, which is disposed only after the image because
                // it was declared first.
                using var ms = new MemoryStream(_festaLeilao.Festa.Logotipo);
                using var logo = Image.FromStream(ms);

                // Redimensiona para caber na largura do cupom (menor que a impressão grande)
                float maxLogoWidth = larguraUtil - 20;
                float maxLogoHeight = 100f;
                // Scales into 263.5 × 100 keeping proportions. A 400×400 logo gives min(0.659,
                // 0.25) = 0.25, is drawn 100×100, and is centred at x = (283.5 − 100) / 2 = 91.75.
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
            AdicionarTexto("RECIBO/LIBERAÇÃO", fTitulo, true);
            // ToUpper follows the current culture.
            AdicionarTexto(_festaLeilao.Festa.Nome.ToUpper(), fPrendaGrande, true);
            AdicionarLinha(g, larguraUtil, 10, true);

            // ================================================================
            // 2. Dados do lote e arrematador
            // ================================================================
            AdicionarTexto("PRENDA: " + _festaLeilao.Prenda.Prenda.Nome, fTitulo, true);
            AdicionarTexto("LOTE: " + _festaLeilao.Prenda.Lote + " - " + _festaLeilao.LoteSufixo, fTitulo, true);

            AdicionarLinha(g, larguraUtil, 10, true);

            AdicionarTexto($"Data: {_festaLeilao.Data:dd/MM/yyyy HH:mm}", fTextoSimples, false);
            AdicionarTexto($"Sequência: {_festaLeilao.Sequencia}", fTextoSimples, false);
            // N2 prints two decimals with the current culture's separators; 2350.5 becomes
            // 2.350,50 under pt-BR.
            AdicionarTexto($"Valor: R$ {_festaLeilao.ValorArrematado:N2}", fPrendaGrande, false);
            AdicionarTexto("Arrematado por: " + _festaLeilao.Arrematador.Nome, fTitulo, false);

            // Only the first phone appears. With no phones, the label is still printed alone.
            if (_festaLeilao.Arrematador.Telefones != null && _festaLeilao.Arrematador.Telefones.Count > 0)
                AdicionarTexto("Telefone: " + _festaLeilao.Arrematador.Telefones.First().Telefone, fTextoSimples, false);
            else
                AdicionarTexto("Telefone: ", fTextoSimples, false);

            // The recipient block takes two lines, a bold label and then the name; a null name
            // prints an empty line.
            if (_festaLeilao.DoadoPara != null)
            {
                AdicionarTexto("Doado para/Entrega:", fTextoNegrito, false);
                AdicionarTexto(_festaLeilao.DoadoPara.Nome ?? "", fTextoSimples, false);
            }


            // A whitespace-only description skips both the heading and the text, including the
            // 5-unit gap before them.
            if (!string.IsNullOrWhiteSpace(_festaLeilao.Descricao))
            {
                linhaY = linhaY + 5;
                AdicionarTexto("DESCRIÇÃO", fTextoNegrito, false);
                AdicionarTexto(_festaLeilao.Descricao ?? string.Empty,  fPrendaGrande, false);
            }

            // Always printed, even when the festival has no due date set.
            AdicionarTexto($"Vencimento: {_festaLeilao.Festa.VencimentoPromossoria:dd/MM/yyyy}", fTextoSimples, false);
            linhaY = linhaY + 5;
            AdicionarTexto("Local de Entrega:", fPrendaGrande, false);

            // Leaves 100 units of empty space under the delivery label before the dashed rule.
            linhaY += 100;
            AdicionarLinha(g, larguraUtil, 10, true);

            // ================================================================
            // 3. Assinatura e Rodapé
            // ================================================================
            linhaY += 100;
            // After another 100-unit gap, this solid rule is inset 20 units on each side, from 20
            // to 263.5. The buyer's name is centred beneath it.
            AdicionarLinha(g, larguraUtil, 20, false);
            AdicionarTexto(_festaLeilao.Arrematador.Nome, fTextoSimples, true);

            linhaY += 50;

            AdicionarTexto("Sistema desenvolvido por", fTextoSimples, true);
            AdicionarTexto("Nortec Sistemas", fTextoNegrito, true);
            AdicionarTexto("(00) 0000-0000 | (00) 00000-0000", fTextoSimples, true);

            linhaY += 20;
            // HasMorePages is never set here, so it keeps its default of false and each copy is a
            // single page.
            AdicionarTexto(".", fTextoSimples);

            // Wraps the text at 283 units and measures its height. Centred text is boxed at its
            // own width in the middle of 283.5; other text starts at x = 10. linhaY then grows by
            // that height.
            void AdicionarTexto(string texto, Font fonte, bool centralizar = false)
            {
                var tamanhoTexto = g.MeasureString(texto, fonte, (int)larguraUtil);
                var rect = new RectangleF(centralizar ? (larguraUtil - tamanhoTexto.Width) / 2 : 10, linhaY, centralizar ? tamanhoTexto.Width : larguraUtil, tamanhoTexto.Height);
                g.DrawString(texto, fonte, Brushes.Black, rect);
                linhaY = linhaY + tamanhoTexto.Height;
            }

            // Draws the rule 4 units below linhaY, spanning margemX to largura − margemX, and
            // leaves linhaY 10 units lower.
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
