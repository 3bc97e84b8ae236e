using System.Windows;

namespace PrinoZo;

/// <summary>
/// The WPF application: its resources hold the theme colours and the converters the views use.
/// Program.Main creates it and runs it.
/// </summary>
public partial class App : Application
{
}
