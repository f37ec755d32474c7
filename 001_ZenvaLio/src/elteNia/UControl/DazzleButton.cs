/*
 * Declares a four-value button layout enum and a Button subclass that adds no members of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace elteNia.UControl
{
    public enum ButtonType {
        Normal,
        Icon,
        Text,
        IconText
    }

    /// <summary>
    /// 程序自带的按钮控件
    /// </summary>
    public class DazzleButton : Button
    {
    }
}
