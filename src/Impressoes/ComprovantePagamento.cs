/*
 * Prints a payment receipt on a named printer using System.Drawing. The constructor only stores
 * the accounts, the amount paid per account id, the payment entries and a total. Imprimir
 * validates the printer, sets the copy count and prints one page. Its PrintPage handler lays out
 * the header, paid accounts, payment methods, total and footer from top to bottom. Local helpers
 * share a running vertical cursor, and each one advances it by what it drew, so call order is the
 * order on paper.
 */
using PrinoZo.Models;
using PrinoZo.Views.ContasReceber;
using PrinoZo.Views.ReceberPagamento;
using System.Drawing;
using System.Drawing.Printing;

namespace PrinoZo.Impressoes
{
    public class ComprovantePagamento
    {
        private readonly Dictionary<Guid, decimal> _valoresPagosPorConta;
        private readonly List<ContaReceberItemViewModel> _contas;
        private readonly List<PagamentoParcial> _pagamentos;
        private readonly string _impressora;
        private readonly decimal _totalReceber;

        public ComprovantePagamento(List<ContaReceberItemViewModel> contas,
                                    Dictionary<Guid, decimal> valoresPagosPorConta,
                                    List<PagamentoParcial> pagamentos,
                                    string impressora,
                                    decimal totalReceber)
        {
            _contas = contas;
            _valoresPagosPorConta = valoresPagosPorConta;
            _pagamentos = pagamentos;
            _impressora = impressora;
            _totalReceber = totalReceber;
        }

        public void Imprimir(short copias = 1)
        {
            using var pd = new PrintDocument();
            pd.PrinterSettings.PrinterName = _impressora;

            // IsValid reflects the name just assigned, so an unknown printer fails here before any
            // page is rendered.
            if (!pd.PrinterSettings.IsValid)
                throw new InvalidOperationException($"A impressora '{_impressora}' não está disponível.");

            // suportar cópias (algumas impressoras ignoram; aqui deixamos configurado)
            pd.PrinterSettings.Copies = Math.Max((short)1, copias);

            pd.OriginAtMargins = false;
            // The handler is attached before Print, which raises PrintPage to render the page.
            pd.PrintPage += PrintPage;
            pd.Print();
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            using (var fontTitulo = new Font("Arial", 14, FontStyle.Bold))
            using (var fontTexto = new Font("Arial", 10))
            using (var fontNegrito = new Font("Arial", 10, FontStyle.Bold))
            using (var fontTotal = new Font("Arial", 12, FontStyle.Bold))
            {
                // This is the vertical cursor in page units. DesenharTexto and DesenharLinha both
                // read it and move it down.
                float linhaY = 10;
                Graphics gl = e.Graphics ?? throw new InvalidOperationException("Não foi possível obter o contexto de impressão.");
                float larguraUtil = 283.5f; // 10cm em pontos

                // ==== Cabeçalho ====
                DesenharTexto("COMPROVANTE DE", fontTitulo, true);
                DesenharTexto("PAGAMENTO", fontTitulo, true);
                DesenharTexto(DateTime.Now.ToString("dd/MM/yyyy HH:mm"), fontTexto, true);
                DesenharLinha(tracejada: true);

                // ==== Contas pagas ====
                DesenharTexto("Contas Pagas:", fontTotal, false);
                foreach (var conta in _contas)
                {
                    // Only accounts with a positive amount in the dictionary are listed. An
                    // account missing from the dictionary or paid zero is skipped, and dictionary
                    // entries with no matching account are never printed.
                    if (_valoresPagosPorConta.TryGetValue(conta.Conta.Id, out decimal valorPago) && valorPago > 0)
                    {
                        var nomeFesta = conta.FestaLeilao.Festa.Nome;
                        var nomePrenda = conta.FestaLeilao.Prenda.Prenda.Nome;
                        // A null lot prints as "Sem lote".
                        var lote = conta.FestaLeilao.Prenda.Lote ?? "Sem lote";

                        DesenharTexto($"• {conta.Pessoa.Nome}", fontTexto, false);
                        DesenharTexto($"  Festa: {nomeFesta}", fontTexto, false);
                        DesenharTexto($"  Prenda: {nomePrenda}", fontTexto, false);
                        DesenharTexto($"  Lote: {lote}", fontTexto, false);
                        DesenharTexto($"  Valor Pago: R$ {valorPago:N2}", fontTexto, false);
                        // Adds a small 4-unit gap between account blocks.
                        linhaY += 4;
                    }
                }
                DesenharLinha(tracejada: false);

                // ==== Formas de Pagamento ====
                DesenharTexto("Formas de Pagamento:", fontTotal, false);
                foreach (var pagamento in _pagamentos)
                {
                    // A payment with no Forma prints "-" as its name.
                    DesenharTexto($"• {pagamento.Forma?.DisplayName ?? "-"}: R$ {pagamento.ValorDecimal:N2}", fontTexto, false);
                }
                // The total printed next sums the payment entries, not the per-account amounts
                // listed above.
                DesenharLinha(tracejada: false);

                // ==== Total Geral ====
                DesenharTexto($"Total Pago: R$ {_pagamentos.Sum(p => p.ValorDecimal):N2}", fontTotal, true);

                linhaY += 5;

                // ==== Rodapé ====
                linhaY += 50;
                DesenharTexto("Sistema desenvolvido por", fontTexto, true);
                DesenharTexto("Exemplo Sistemas Ltda", fontNegrito, true);
                DesenharTexto("(00) 0000-0000 | (00) 90000-0000", fontTexto, true);
                linhaY += 20;
                DesenharTexto(".", fontTexto);

                // Setting this to false ends printing after this single page.
                e.HasMorePages = false;

                // ==== Métodos auxiliares ====
                void DesenharTexto(string texto, Font fonte, bool centralizar = false)
                {
                    // Measuring with a width limit wraps long text inside larguraUtil, so
                    // sz.Height can cover several lines.
                    var sz = gl.MeasureString(texto, fonte, (int)larguraUtil);

                    // Centered text starts at (283.5 − width) / 2. For example, a string 100 units
                    // wide starts at 91.75. Left-aligned text starts at 10 and gets the full
                    // width.
                    var rect = new RectangleF(
                        centralizar ? (larguraUtil - sz.Width) / 2 : 10,
                        linhaY,
                        centralizar ? sz.Width : larguraUtil,
                        sz.Height
                    );

                    gl.DrawString(texto, fonte, Brushes.Black, rect);
                    linhaY += sz.Height;
                }

                void DesenharLinha(bool tracejada = false)
                {
                    using var pen = tracejada ? new Pen(Color.Black, 1) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash }
                                              : new Pen(Color.Black);

                    // Leaves 4 units above the rule and 6 below it, so each rule moves the cursor
                    // down by 10.
                    float y = linhaY + 4;
                    gl.DrawLine(pen, 10, y, larguraUtil - 10, y);
                    linhaY = y + 6;
                }
            }
        }
    }
}
