namespace PrinoZo.Models;  

//-> Auxiliar para ComboBox de enum
public class EnumDisplayItem<T>
{
    /// <summary>
    /// Value is the enum member bound to the ComboBox; DisplayName is the text shown for it.
    /// </summary>
    public T Value
    {
        get;
        set;
    }
    public string? DisplayName
    {
        get;
        set;
    }
}
