using System.Windows;

namespace elteNia.windows
{
    /// <summary>
    /// AuditionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuditionWindow : Window
    {
        public AuditionWindow()
        {
            InitializeComponent();
        }
    }
}
