/*
 * Spells monetary amounts out in Portuguese words. ValorPorExtenso splits the value into reais and
 * centavos and spells each with NumeroPorExtenso. That method works down through millions,
 * thousands, hundreds and tens, recursing for the count of millions and thousands and joining the
 * parts with "e" or commas.
 */
using System.Globalization;

namespace PrinoZo.Helpers;

public static class ValorExtenso
{
    private static readonly string[] Unidades = { "", "um", "dois", "três", "quatro", "cinco", "seis", "sete", "oito", "nove" };
    private static readonly string[] Especiais = { "dez", "onze", "doze", "treze", "quatorze", "quinze", "dezesseis", "dezessete", "dezoito", "dezenove" };
    private static readonly string[] Dezenas = { "", "", "vinte", "trinta", "quarenta", "cinquenta", "sessenta", "setenta", "oitenta", "noventa" };
    private static readonly string[] Centenas = { "", "cento", "duzentos", "trezentos", "quatrocentos", "quinhentos", "seiscentos", "setecentos", "oitocentos", "novecentos" };

    public static string ValorPorExtenso(decimal valor)
    {
        // Only an exact zero gets this text; 0.50, for example, goes on to "cinquenta centavos".
        if (valor == 0)
            return "zero real";

        // The pt-BR format puts a comma before the two decimals, so 1234.5 becomes "1234,50".
        // int.Parse throws when the reais exceed the int range.
        string[] partes = valor.ToString("F2", CultureInfo.GetCultureInfo("pt-BR")).Split(',');

        int reais = int.Parse(partes[0]);
        int centavos = int.Parse(partes[1]);

        string reaisExt = NumeroPorExtenso(reais);
        string centavosExt = NumeroPorExtenso(centavos);

        string resultado = "";

        if (reais > 0)
            resultado += $"{reaisExt} {(reais == 1 ? "real" : "reais")}";

        // For example, 1.01 gives "um real e um centavo".
        if (reais > 0 && centavos > 0)
            resultado += " e ";

        if (centavos > 0)
            resultado += $"{centavosExt} {(centavos == 1 ? "centavo" : "centavos")}";

        return resultado;
    }

    internal static string NumeroPorExtenso(int numero)
    {
        if (numero == 0)
            return "zero";

        string ext = "";

        if (numero >= 1_000_000)
        {
            int milhoes = numero / 1_000_000;
            ext += milhoes == 1 ? "um milhão" : $"{NumeroPorExtenso(milhoes)} milhões";
            numero %= 1_000_000;
            if (numero > 0)
                ext += numero < 100 ? " e " : ", ";
        }

        if (numero >= 1000)
        {
            int mil = numero / 1000;
            ext += mil == 1 ? "mil" : $"{NumeroPorExtenso(mil)} mil";
            numero %= 1000;
            // A round hundred takes the conjunction too: "mil e quinhentos".
            if (numero > 0)
                ext += numero < 100 || numero % 100 == 0 ? " e " : ", ";
        }

        if (numero >= 100)
        {
            // Exactly 100 is "cem"; 101 goes through Centenas and gives "cento e um".
            if (numero == 100)
                ext += "cem";
            else
            {
                int c = numero / 100;
                ext += Centenas[c];
            }

            numero %= 100;
            if (numero > 0)
                ext += " e ";
        }

        if (numero >= 20)
        {
            int d = numero / 10;
            // For example, 21 gives "vinte e um".
            ext += Dezenas[d];
            numero %= 10;
            if (numero > 0)
                ext += " e ";
        }
        else if (numero >= 10)
        {
            // Ten to nineteen have their own words, so the unit step is skipped: 15 gives
            // "quinze".
            ext += Especiais[numero - 10];
            numero = 0;
        }

        if (numero > 0)
            ext += Unidades[numero];

        return ext;
    }
}
