/*
 * Help page whose content lives wholly in its XAML; the code only loads that markup.
 */
using System.Windows.Controls;

namespace elteNia.control.help
{
    /// <summary>
    /// HelpUserControl2.xaml 的交互逻辑
    /// </summary>
    public partial class HelpUserControl2 : UserControl
    {
        public HelpUserControl2()
        {
            InitializeComponent();
        }
    }
}
