/*
 * Prints a promissory note for an auction lot won at a festa, on A4 paper with small margins. The
 * constructor keeps the lot, the printer name and the festa logo bytes. Imprimir validates the
 * printer, sets copies, paper and margins, and prints one page. PrintPage draws, in order: an
 * optional logo at the top right, a centered title block, the lot and note value, the promise
 * text, the recipient, an optional description, payer and guarantor signature rows and a dashed
 * cut line. A running vertical cursor, moved by local helpers, positions everything.
 */
using PrinoZo.Helpers;
using PrinoZo.Models;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;

namespace PrinoZo.Impressoes
{
    public class PromissoriaArremate
    {
        private FestaLeilao _festaLeilao;
        private string _impressora;
        private byte[] _imagemTopo;

        public PromissoriaArremate(string Impressora, FestaLeilao FestaLeilao)
        {
            _festaLeilao = FestaLeilao;
            _impressora = Impressora;
            // The logo bytes are captured once here. When they are null, no image is drawn.
            _imagemTopo = FestaLeilao.Festa.Logotipo;
        }

        public void Imprimir(short copias = 1)
        {
            using var pd = new PrintDocument();
            pd.PrinterSettings.PrinterName = _impressora;

            if (!pd.PrinterSettings.IsValid)
                throw new InvalidOperationException($"Impressora inválida ou indisponível: {_impressora}");

            // suportar cópias
            pd.PrinterSettings.Copies = Math.Max((short)1, copias);
            pd.DefaultPageSettings.PaperSize = new PaperSize("A4", 827, 1169); // Largura: 827, Altura: 1169
            pd.PrinterSettings.DefaultPageSettings.PaperSize = new PaperSize("A4", 840, 1188); // A4 em centésimos de polegada

            // Margins are in hundredths of an inch. PrintPage takes its width from MarginBounds,
            // for example 827 − 20 − 20 = 787.
            pd.DefaultPageSettings.Margins = new Margins(20, 20, 20, 20);

            // With OriginAtMargins false, drawing coordinates start at the printable area's corner
            // rather than at the margin.
            pd.OriginAtMargins = false;
            pd.PrintPage += PrintPage;
            pd.Print();
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            var g = e.Graphics ?? throw new InvalidOperationException("Não foi possível obter o contexto de impressão.");
            float largura = e.MarginBounds.Width;
            // With margemX at 0, text starts at the graphics origin, while the usable width still
            // comes from MarginBounds.
            float margemX = 0;
            float linhaY = 50;

            using var fonteTitulo = new Font("Times New Roman", 14, FontStyle.Bold | FontStyle.Italic);
            using var fonteSubtitulo = new Font("Arial", 12, FontStyle.Bold);
            using var fonteRodape = new Font("Arial", 10, FontStyle.Bold);
            using var fonteCorpo = new Font("Arial", 10);

            // The logo is drawn at Y 50, the same starting Y as the cursor. DesenharImagem does
            // not move the cursor, so the title block is drawn alongside the right-aligned image.
            if (_imagemTopo is not null)
                // Imagem pequena à direita
                DesenharImagem(altura: 110);

            DesenharTexto("NOTA PROMISSÓRIA", fonteTitulo, centralizar: true);
            DesenharTexto(_festaLeilao.Festa.Nome, fonteSubtitulo, centralizar: true);
            DesenharTexto($"{_festaLeilao.Data:dd/MM/yyyy}", fonteCorpo, centralizar: true);

            linhaY += 10;

            // Dados iniciais
            DesenharTexto($"Lote: {_festaLeilao.Prenda.Prenda.Nome} {_festaLeilao.Prenda.Lote} - {_festaLeilao.LoteSufixo}", fonteCorpo);
            DesenharTexto($"Valor da Nota: R$ {_festaLeilao.ValorArrematado:N2} Vencimento {_festaLeilao.Festa.VencimentoPromossoria:dd/MM/yyyy}", fonteRodape);

            linhaY += 6;
            // Builds the promise text from the results of DataExtenso.DataPorExtenso and
            // ValorExtenso.ValorPorExtenso (the latter uppercased), plus the festa's responsible
            // party and city. The text is long, so it wraps within largura.
            DesenharTexto($"{DataExtenso.DataPorExtenso(_festaLeilao.Festa.VencimentoPromossoria)}, pagarei por esta única via de NOTA PROMISSÓRIA à {_festaLeilao.Festa.ResponsavelPromossoria} ou à sua ordem, a quantia de: " +
                            $"{ValorExtenso.ValorPorExtenso(_festaLeilao.ValorArrematado).ToUpper()} em moeda corrente deste país, pagável em {_festaLeilao.Festa.Cidade}", fonteCorpo);
            linhaY += 12;

            // Descrição
            var doadoPara = _festaLeilao.DoadoPara != null ? _festaLeilao.DoadoPara.Nome : _festaLeilao.Arrematador.Nome;

            // The recipient is DoadoPara when set; otherwise it is the winning bidder.
            DesenharTexto($"Doado para/Entrega: {doadoPara}", fonteCorpo);
            linhaY += 10;

            // The description row and its spacing appear only when there is non-blank text.
            if (!string.IsNullOrWhiteSpace(_festaLeilao.Descricao))
            {
                DesenharTexto($"Descrição: {_festaLeilao.Descricao}", fonteCorpo);
                linhaY += 10;
            }

            // Dados do pagador
            var telefone = _festaLeilao.Arrematador.Telefones?.Count > 0
                ? _festaLeilao.Arrematador.Telefones.First().Telefone
                : "________________________________";

            // The first phone is used when the list has entries. A null or empty phone list, or an
            // empty or null CPF_CNPJ, prints an underline to be filled in by hand.
            var cpf = _festaLeilao.Arrematador.CPF_CNPJ?.Length > 0 ? _festaLeilao.Arrematador.CPF_CNPJ : "________________________________";
            DesenharLinhaEsquerdaDireita("Eminente: " + _festaLeilao.Arrematador.Nome, "Assinatura: ____________________________", fonteCorpo);
            DesenharLinhaEsquerdaDireita("CPF: " + cpf, "Fone: " + telefone, fonteCorpo);

            linhaY += 25;

            // Avalista
            DesenharLinhaEsquerdaDireita("Avalista: _____________________________", "Assinatura: ____________________________", fonteCorpo);
            linhaY += 15;
            DesenharLinhaEsquerdaDireita("CPF: ________________________________", "Fone: ________________________________", fonteCorpo);

            // Linha final de corte
            linhaY += 20;
            // The helper's margemX of 10 overrides the outer 0, so the cut line runs from x 10 to
            // largura − 10.
            DesenharLinhaHorizontal(g, largura, 10, tracejada: true);

            // Only one page is ever produced.
            e.HasMorePages = false;

            void DesenharTexto(string texto, Font fonte, bool centralizar = false)
            {
                // Measuring with the full width wraps long lines, such as the promise text, and
                // returns their total height.
                var tamanho = g.MeasureString(texto, fonte, (int)largura);

                // Centered x is (largura − textWidth) / 2 + margemX. For example, a width of 787
                // and text 200 wide give 293.5. The rectangle width is always the full usable
                // width.
                RectangleF area = new RectangleF(
                    centralizar ? (largura - tamanho.Width) / 2 + margemX : margemX,
                    linhaY,
                    largura - margemX * 2,
                    tamanho.Height
                );

                g.DrawString(texto, fonte, Brushes.Black, area);
                // Adds 2 units of spacing after every text block.
                linhaY += tamanho.Height + 2;
            }

            void DesenharImagem(float altura)
            {
                // This repeats the caller's null check, so the helper is safe to call on its own.
                if (_imagemTopo == null) return;

                using var ms = new MemoryStream(_imagemTopo);
                using var imgOriginal = Image.FromStream(ms);

                // Calcula a proporção mantendo o aspecto da imagem
                float escala = altura / imgOriginal.Height;
                // Scales the logo to the requested height while keeping its aspect ratio. For
                // example, a 400×220 image at altura 110 gives escala 0.5 and is drawn at 200×110.
                float larguraDesejada = imgOriginal.Width * escala;
                float alturaDesejada = imgOriginal.Height * escala;
                // Right-aligns the image against the usable width and leaves the cursor where it
                // is.
                float posicaoX = largura - larguraDesejada;
                float posicaoY = 50;

                // Desenha a imagem proporcional na parte superior direita
                g.DrawImage(imgOriginal, posicaoX, posicaoY, larguraDesejada, alturaDesejada);
            }

            // The parameters g, largura and margemX hide the outer variables of the same names,
            // but linhaY is still the shared cursor.
            void DesenharLinhaHorizontal(Graphics g, float largura, float margemX = 10, bool tracejada = false)
            {
                Pen p;
                if (tracejada)
                {
                    p = new Pen(Color.Black, 1)
                    {
                        DashStyle = System.Drawing.Drawing2D.DashStyle.Dash
                    };
                }
                else
                {
                    p = new Pen(Color.Black);
                }

                // The using block disposes whichever pen was chosen above.
                using (p)
                {
                    var y = linhaY + 4;
                    g.DrawLine(p, margemX, y, margemX + largura - margemX * 2, y);
                    linhaY = y + 6; // Atualiza a linha Y após a linha
                }
            }

            void DesenharLinhaEsquerdaDireita(string textoEsquerda, string textoDireita, Font fonte)
            {
                // Each column is half the width minus 10. The right column starts at margemX +
                // largura / 2, which leaves a 10-unit gap between the two.
                float larguraMetade = largura / 2 - 10;

                // Medir alturas reais dos textos
                var alturaEsquerda = g.MeasureString(textoEsquerda, fonte, (int)larguraMetade).Height;
                var alturaDireita = g.MeasureString(textoDireita, fonte, (int)larguraMetade).Height;

                // Desenhar usando a maior altura das duas metades
                float alturaMaxima = Math.Max(alturaEsquerda, alturaDireita);

                // Both columns use the taller of the two measured heights, so a wrapped cell on
                // either side keeps the row aligned. The cursor then moves down by that height
                // plus 4.
                RectangleF areaEsquerda = new RectangleF(
                    margemX,
                    linhaY,
                    larguraMetade,
                    alturaMaxima);
                g.DrawString(textoEsquerda, fonte, Brushes.Black, areaEsquerda);

                RectangleF areaDireita = new RectangleF(
                    margemX + (largura / 2),
                    linhaY,
                    larguraMetade,
                    alturaMaxima);
                g.DrawString(textoDireita, fonte, Brushes.Black, areaDireita);

                // Atualizar linhaY
                linhaY += alturaMaxima + 4;
            }
        }
    }
}
