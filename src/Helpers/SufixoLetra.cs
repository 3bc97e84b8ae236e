namespace PrinoZo.Helpers;

/// <summary>
/// Letter suffix of a lot's sales: 0 gives "A", 25 "Z", 26 "AA", up to "ZZ".
/// </summary>
public static class SufixoLetra
{
    public static string GerarSufixo(int indice)
    {
        var letra = (char)('A' + indice % 26);
        return indice < 26 ? letra.ToString() : $"{(char)('A' + indice / 26 - 1)}{letra}";
    }
}
