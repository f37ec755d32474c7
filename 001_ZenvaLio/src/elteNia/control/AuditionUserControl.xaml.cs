/*
 * Shows one voice actor, bound as the DataContext, with hyperlinks to sample works. Clicking a
 * link streams that sample's url through a player owned by the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using elteNia.model;

namespace elteNia.control
{
    /// <summary>
    /// AuditionUserControl.xaml 的交互逻辑：一位真人发音人及其试听作品
    /// </summary>
    public partial class AuditionUserControl : UserControl
    {
        private MediaPlayer player = new MediaPlayer();

        public AuditionUserControl(AuditionPerson person)
        {
            InitializeComponent();
            this.DataContext = person;
        }

        /// <summary>
        /// 试听作品
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // There is one player per control, so opening a new sample replaces the one playing. A
            // bad url, or a link whose DataContext isn't an AudioOnWeb, ends in a message box.
            try
            {
                AudioOnWeb music = (sender as Hyperlink).DataContext as AudioOnWeb;
                player.Open(new Uri(music.url));
                player.Play();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
