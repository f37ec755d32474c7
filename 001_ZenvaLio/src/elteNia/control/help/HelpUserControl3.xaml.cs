/*
 * Help page whose content lives wholly in its XAML; the code only loads that markup.
 */
using System.Windows.Controls;

namespace elteNia.control.help
{
    /// <summary>
    /// HelpUserControl3.xaml 的交互逻辑
    /// </summary>
    public partial class HelpUserControl3 : UserControl
    {
        public HelpUserControl3()
        {
            InitializeComponent();
        }
    }
}
