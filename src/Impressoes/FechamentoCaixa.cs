/*
 * Prints or previews a closing report for a festa's cash register. The report shows the opening
 * amount, start and close times, one line per payment-method total, the amount received and a
 * grand total that includes the opening amount. Imprimir sends it straight to the named printer.
 * Visualizar sizes custom paper from an estimated line count and shows a print preview dialog.
 * Both attach the same PrintPage handler, whose local helpers advance a shared vertical cursor.
 */
using PrinoZo.Models;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace PrinoZo.Impressoes
{
    public class FechamentoCaixa
    {
        private readonly FestaCaixa _festaCaixa;
        private readonly IReadOnlyList<ResumoPagamentoCaixa> _pagamentos;
        private readonly string _impressora;

        public FechamentoCaixa(FestaCaixa festaCaixa, IReadOnlyList<ResumoPagamentoCaixa> pagamentos, string impressora)
        {
            _festaCaixa = festaCaixa;
            _pagamentos = pagamentos;
            _impressora = impressora;
        }

        public void Imprimir()
        {
            using PrintDocument pd = new();
            pd.PrinterSettings.PrinterName = _impressora;
            pd.OriginAtMargins = false;
            pd.PrintPage += PrintPage;
            pd.Print();
        }

        public void Visualizar()
        {
            using PrintDocument pd = new();
            pd.PrinterSettings.PrinterName = _impressora;
            pd.OriginAtMargins = false;
            pd.PrintPage += PrintPage;

            // The measurement Graphics comes from the selected printer's settings, so the height
            // estimate uses that printer's font metrics.
            using (var g = pd.PrinterSettings.CreateMeasurementGraphics())
            {
                int alturaCalculada = CalcularAlturaNecessaria(g);
                // PaperSize takes hundredths of an inch, so 280 means 2.8 inches wide. Only the
                // preview gets this size; Imprimir keeps the printer's default paper.
                pd.DefaultPageSettings.PaperSize = new PaperSize("Custom", 280, alturaCalculada); // largura fixa, altura dinâmica
            }

            using PrintPreviewDialog preview = new()
            {
                Document = pd,
                Width = 800,
                Height = 600
            };

            // ShowDialog blocks until the preview is closed. Only then do the using declarations
            // dispose the dialog and the document.
            preview.ShowDialog();
        }
        private int CalcularAlturaNecessaria(Graphics g)
        {
            using var fonteCorpo = new Font("Arial", 10);
            var sz = g.MeasureString("A", fonteCorpo);
            float alturaLinha = sz.Height;
            // Estimates 25 fixed lines plus one per payment at body-font height. For example, 3
            // payments with a line height of 16 give 16 × 28 + 100 = 548.
            int linhas = 20 + _pagamentos.Count + 5;
            return (int)(alturaLinha * linhas) + 100; // 100 extra de segurança
        }
        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            using var fontTitulo = new Font("Arial", 14, FontStyle.Bold);
            using var fontTexto = new Font("Arial", 10);
            using var fontNegrito = new Font("Arial", 10, FontStyle.Bold);
            using var fontTotal = new Font("Arial", 12, FontStyle.Bold);

            // This running Y position is shared by the local helpers below, so the order of calls
            // sets the order on paper.
            float linhaY = 10;
            Graphics g = e.Graphics ?? throw new InvalidOperationException("Não foi possível obter o contexto de impressão.");
            float larguraUtil = 283.5f; // 10cm em pontos

            // Cabeçalho
            DesenharTexto("FECHAMENTO DE CAIXA", fontTitulo, true);
            DesenharTexto(_festaCaixa.Festa.Nome, fontTotal, true);
            DesenharTexto(DateTime.Now.ToString("dd/MM/yyyy HH:mm"), fontTexto, true);
            DesenharLinha(tracejada: true);

            // Informações do caixa
            DesenharTexto($"Abertura: R$ {_festaCaixa.ValorAbertura:N2}", fontTexto);
            DesenharTexto($"Iniciado em: {_festaCaixa.CreatedAt:dd/MM/yyyy HH:mm}", fontTexto);
            // The close time is printed only once the register has a Fechamento value.
            if (_festaCaixa.Fechamento.HasValue)
                DesenharTexto($"Fechado em: {_festaCaixa.Fechamento:dd/MM/yyyy HH:mm}", fontTexto);

            DesenharLinha();

            // Pagamentos
            DesenharTexto($"Pagamentos Recebidos:", fontTotal, false);
            foreach (var pagamento in _pagamentos)
            {
                DesenharTexto($"• {pagamento.FormaPagamento}: R$ {pagamento.Total:N2}", fontTexto, false);
            }

            DesenharLinha();

            // Total
            decimal total = _pagamentos.Sum(x => x.Total);
            decimal totalGeral = total + _festaCaixa.ValorAbertura;

            DesenharTexto($"Total Recebido: R$ {total:N2}", fontTotal, true);
            DesenharTexto($"Total Geral: R$ {totalGeral:N2}", fontTotal, true);

            // Assinatura
            linhaY += 30;

            // Rodapé
            DesenharTexto("Sistema desenvolvido por", fontTexto, true);
            DesenharTexto("Exemplo Sistemas Ltda", fontNegrito, true);
            DesenharTexto("(00) 0000-0000 | (00) 90000-0000", fontTexto, true);
            linhaY += 20;
            DesenharTexto(".", fontTexto);

            // Marks this page as the last one.
            e.HasMorePages = false;

            void DesenharTexto(string texto, Font fonte, bool centralizar = false)
            {
                // The width limit wraps long text, such as a long festa name, over several lines,
                // and the cursor advances by the full wrapped height.
                SizeF sz = g.MeasureString(texto, fonte, (int)larguraUtil);

                RectangleF rect = new(
                    centralizar ? (larguraUtil - sz.Width) / 2 : 10,
                    linhaY,
                    centralizar ? sz.Width : larguraUtil,
                    sz.Height
                );

                g.DrawString(texto, fonte, Brushes.Black, rect);
                linhaY += sz.Height;
            }

            // Draws a rule 4 units below the cursor and moves the cursor 6 units past it.
            void DesenharLinha(bool tracejada = false)
            {
                using Pen pen = tracejada ? new Pen(Color.Black, 1) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash }
                                          : new Pen(Color.Black);

                float y = linhaY + 4;
                g.DrawLine(pen, 10, y, larguraUtil - 10, y);
                linhaY = y + 6;
            }
        }
    }
}
