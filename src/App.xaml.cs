using System.Windows;

namespace BelneLia.SLM.SLMCommute
{
    /// <summary>
    /// The program's start: it opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
