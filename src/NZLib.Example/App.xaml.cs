using System.Windows;

namespace NanoZoomer.NZLib.Example
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
    }
}
