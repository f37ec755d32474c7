/*
 * Builds a WPF control in code: a TextBox two-way bound to this control's own Text, with a label
 * on its right that shows whatever count the caller passes to set. Nothing computes that count
 * from Text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace sing_broadcast.UserControl
{
    /// <summary>
    /// 标题输入框，右侧显示播音内容字数
    /// </summary>
    public class ExTextBox : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ExTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private TextBlock countTb = new TextBlock();

        public ExTextBox()
        {
            var tb = new TextBox();
            // The PropertyChanged trigger copies each keystroke into Text instead of waiting for
            // the box to lose focus.
            tb.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var panel = new DockPanel();
            DockPanel.SetDock(countTb, Dock.Right);
            // The label is added before the TextBox so that the TextBox, as the DockPanel's last
            // child, fills the space left of the label.
            panel.Children.Add(countTb);
            panel.Children.Add(tb);
            Content = panel;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// 显示字数
        /// </summary>
        public void set(int len)
        {
            countTb.Text = len + "字";
        }
    }
}
