using System.Windows;

namespace PrinoZo.Views.ProgressBar;

// SKELETON: to be completed (issue 9).
public partial class ProgressBarWindow : Window
{
    public static void Mostrar()
    {
    }

    public static void Fechar()
    {
    }
}
