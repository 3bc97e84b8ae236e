using System.ComponentModel;
using System.Reflection;

namespace PrinoZo.Models;  

//-> Auxiliar para ComboBox de enum
public class EnumDisplayItem<T>
{
    /// <summary>
    /// The display name is the member's Description, or its name when it has none.
    /// </summary>
    public EnumDisplayItem(T value)
    {
        Value = value;
        DisplayName = typeof(T).GetField(value!.ToString()!)?.GetCustomAttribute<DescriptionAttribute>()?.Description
            ?? value.ToString();
    }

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
