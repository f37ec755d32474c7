/*
 * Shows a confirmation dialog. OK closes it with DialogResult true only when the trimmed input
 * equals a fixed phrase; otherwise it shows an error line. Cancel sets DialogResult false.
 */
namespace ZenvaLio.windows
{
    public partial class PromptWindow : System.Windows.Window
    {
        public PromptWindow()
        {
            this.InitializeComponent();
        }

        private void okBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if ("唱语语音播报系统".Equals(this.textBox.Text.Trim()))
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                this.msgTBox.Text = "确认码不正确";
            }
        }

        private void cancelBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
