namespace PrinoZo.Views.DialogValor;

/// <summary>
/// Which adjustment the value dialog asks for.
/// </summary>
public enum TipoValor
{
    Desconto,
    Acrescimo
}
