using System.Globalization;

namespace PrinoZo.Helpers;

/// <summary>
/// Writes a date in Brazilian Portuguese words, as a promissory note opens: 15/03/2026 gives "Aos
/// quinze dias do mês de março de dois mil e vinte e seis".
/// </summary>
public static class DataExtenso
{
    public static string DataPorExtenso(DateTime data)
    {
        var dia = data.Day == 1 ? "Ao primeiro dia" : $"Aos {ValorExtenso.NumeroPorExtenso(data.Day)} dias";
        var mes = CultureInfo.GetCultureInfo("pt-BR").DateTimeFormat.GetMonthName(data.Month).ToLower();
        return $"{dia} do mês de {mes} de {ValorExtenso.NumeroPorExtenso(data.Year)}";
    }
}
