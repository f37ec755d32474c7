// 替代 Xceed Extended WPF Toolkit（本地源不提供）：只含 XAML 用到的 TimePicker、TimeSpanUpDown，
// 做成普通的文本输入控件：Value 显示为文字，输入可解析的文字时写回 Value。
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.Primitives;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit.Primitives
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
            if (TryParseText(Text, out value))
            {
                parsing = true;
                Value = value;
                parsing = false;
            }
        }
    }
}

namespace Xceed.Wpf.Toolkit
{
    public enum DateTimeFormat
    {
        Custom,
        ShortTime
    }

    public class TimePicker : UpDownBase<DateTime>
    {
        private DateTimeFormat format = DateTimeFormat.ShortTime;
        private string formatString;

        public DateTimeFormat Format
        {
            get { return format; }
            set { format = value; ShowValue(); }
        }

        public string FormatString
        {
            get { return formatString; }
            set { formatString = value; ShowValue(); }
        }

        private string Pattern
        {
            get { return format == DateTimeFormat.Custom && !string.IsNullOrEmpty(formatString) ? formatString : "t"; }
        }

        protected override string FormatValue(DateTime value)
        {
            return value.ToString(Pattern);
        }

        protected override bool TryParseText(string text, out DateTime value)
        {
            return DateTime.TryParseExact(text, Pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out value);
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
