/*
 * Help page that places three help controls in the frame panel and shows one at a time. The
 * controls are created with the page and added on load. Each button handler makes one control
 * Visible and hides the other two. Hidden controls still take layout space, so all three share the
 * same top offset and none shifts when another is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using elteNia.control.help;

namespace elteNia.pages
{
    /// <summary>
    /// HelpPage.xaml 的交互逻辑
    /// </summary>
    public partial class HelpPage : Page
    {
        /// <summary>
        /// Created once per page instance, so switching between them keeps each control's state.
        /// </summary>
        HelpUserControl1 page1 = new HelpUserControl1();
        HelpUserControl2 page2 = new HelpUserControl2();
        HelpUserControl3 page3 = new HelpUserControl3();
        public HelpPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the first help control.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            page1.Visibility = System.Windows.Visibility.Visible;
            page2.Visibility = System.Windows.Visibility.Hidden;
            page3.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Shows the second help control.
        /// </summary>
        private void button_Copy_Click(object sender, RoutedEventArgs e)
        {
            page1.Visibility = System.Windows.Visibility.Hidden;
            page2.Visibility = System.Windows.Visibility.Visible;
            page3.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Top alignment and a 50-unit top margin place every control at the same spot below the
        /// page's header area. The first control is the one shown initially.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If Loaded runs again, these Add calls throw because the controls already have a
                // parent, and the empty catch leaves the existing layout in place.
                this.frame.Children.Add(page1);
                this.frame.Children.Add(page2);
                this.frame.Children.Add(page3);
                page1.VerticalAlignment = VerticalAlignment.Top;
                page2.VerticalAlignment = VerticalAlignment.Top;
                page3.VerticalAlignment = VerticalAlignment.Top;
                page1.Margin = new Thickness(0, 50, 0, 0);
                page2.Margin = new Thickness(0, 50, 0, 0);
                page3.Margin = new Thickness(0, 50, 0, 0);

                page1.Visibility = System.Windows.Visibility.Visible;
                page2.Visibility = System.Windows.Visibility.Hidden;
                page3.Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the third help control.
        /// </summary>
        private void AdviceBtn_Click(object sender, RoutedEventArgs e)
        {
            page1.Visibility = System.Windows.Visibility.Hidden;
            page2.Visibility = System.Windows.Visibility.Hidden;
            page3.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
