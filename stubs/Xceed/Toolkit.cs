// 替代 Xceed Extended WPF Toolkit（本地源不提供）：只含 XAML 用到的 TimePicker、TimeSpanUpDown，
// 做成普通的文本输入控件：Value 显示为文字，输入可解析的文字时写回 Value。
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public abstract class UpDownBase<T> : TextBox where T : struct
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((UpDownBase<T>)d).ShowValue()));

        private bool parsing;

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected abstract string FormatValue(T value);

        protected abstract bool TryParseText(string text, out T value);

        protected void ShowValue()
        {
            if (!parsing)
            {
                Text = Value.HasValue ? FormatValue(Value.Value) : "";
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            T value;
            // Text that fails to parse, including an emptied box, leaves Value unchanged and keeps
            // the typed text on screen. The toolkit's own controls set Value to null when the text
            // is cleared.
            if (TryParseText(Text, out value))
            {
                parsing = true;
                Value = value;
                parsing = false;
            }
        }
    }

    public enum DateTimeFormat
    {
        Custom
    }

    /// <summary>
    /// 调用方都用 Format="Custom" 并给出 FormatString，按 FormatString 显示和解析。
    /// </summary>
    public class TimePicker : UpDownBase<DateTime>
    {
        private string formatString;

        public DateTimeFormat Format { get; set; }

        public string FormatString
        {
            get { return formatString; }
            set { formatString = value; ShowValue(); }
        }

        protected override string FormatValue(DateTime value)
        {
            return value.ToString(formatString);
        }

        protected override bool TryParseText(string text, out DateTime value)
        {
            return DateTime.TryParseExact(text, formatString, CultureInfo.CurrentCulture, DateTimeStyles.None, out value);
        }
    }

    public class TimeSpanUpDown : UpDownBase<TimeSpan>
    {
        protected override string FormatValue(TimeSpan value)
        {
            return value.ToString();
        }

        protected override bool TryParseText(string text, out TimeSpan value)
        {
            return TimeSpan.TryParse(text, out value);
        }
    }
}
