/*
 * Pins the exact Portuguese wording of ValorExtenso.ValorPorExtenso and DataExtenso.DataPorExtenso
 * against literal strings.
 */
using PrinoZo.Helpers;

namespace PrinoZo.Tests;

/// <summary>
/// The amount and the due date in words that the promissory note prints.
/// </summary>
public class ExtensoTests
{
    /// <summary>
    /// Covers singular "real" and "centavo" for one, "zero real" for zero, no reais part when only
    /// cents are left, "cem" for exactly 100 against "cento" for 101, and a million value with only
    /// units after it.
    /// </summary>
    [Theory]
    [InlineData("1234.56", "mil, duzentos e trinta e quatro reais e cinquenta e seis centavos")]
    [InlineData("100", "cem reais")]
    [InlineData("101.01", "cento e um reais e um centavo")]
    [InlineData("1", "um real")]
    [InlineData("0.5", "cinquenta centavos")]
    [InlineData("0", "zero real")]
    [InlineData("2000015", "dois milhões e quinze reais")]
    public void ValorPorExtenso_escreve_reais_e_centavos(string valor, string esperado)
    {
        // Parsed with the invariant culture, so "." is the decimal separator whatever the
        // machine's culture.
        Assert.Equal(esperado, ValorExtenso.ValorPorExtenso(decimal.Parse(valor, System.Globalization.CultureInfo.InvariantCulture)));
    }

    [Fact]
    public void ValorPorExtenso_acima_do_limite_de_int_falha()
    {
        // Three billion is above int's maximum of about 2.1 billion, so the call throws
        // OverflowException instead of returning words.
        Assert.Throws<OverflowException>(() => ValorExtenso.ValorPorExtenso(3_000_000_000m));
    }

    /// <summary>
    /// Day 1 reads "Ao primeiro dia", while other days read "Aos … dias"; the year is written out
    /// in full.
    /// </summary>
    [Theory]
    [InlineData(2026, 3, 15, "Aos quinze dias do mês de março de dois mil e vinte e seis")]
    [InlineData(2025, 12, 1, "Ao primeiro dia do mês de dezembro de dois mil e vinte e cinco")]
    [InlineData(2031, 2, 21, "Aos vinte e um dias do mês de fevereiro de dois mil e trinta e um")]
    public void DataPorExtenso_escreve_dia_mes_e_ano(int ano, int mes, int dia, string esperado)
    {
        Assert.Equal(esperado, DataExtenso.DataPorExtenso(new DateTime(ano, mes, dia)));
    }
}
