/*
 * Decides whether a TextBlock's tooltip should show by measuring its text with the block's own
 * font settings and comparing that width to the space the block actually has; it expects the
 * TextBlock itself as the bound value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;


namespace PCMigration.Converter
{
    /// <summary>
    /// 文本悬停提示显示转换器
    /// </summary>
    class TooltipVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 检查输入值
            if (value == null) {
                return Visibility.Collapsed;
            }
            
            // 转换为TextBlock
            TextBlock textBlock = value as TextBlock;
            if (textBlock == null) {
                return Visibility.Collapsed;
            }
            
            // 获取字体设置
            Typeface typeface = null;
            // If building the typeface from the block's font family throws, the default FontFamily
            // is used so measurement can still go on.
            try {
                typeface = new Typeface(
                    textBlock.FontFamily, 
                    textBlock.FontStyle, 
                    textBlock.FontWeight, 
                    textBlock.FontStretch);
            } catch (Exception) {
                // 使用默认字体设置
                typeface = new Typeface(
                    new FontFamily(), 
                    textBlock.FontStyle, 
                    textBlock.FontWeight, 
                    textBlock.FontStretch);
            }
            
            // 计算文本实际宽度
            FormattedText formattedText = new FormattedText(
                textBlock.Text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                textBlock.FontSize,
                textBlock.Foreground,
                VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);

            // 如果文本宽度大于控件宽度,显示tooltip
            if (formattedText.Width > textBlock.ActualWidth) {
                // Reached only when the text is wider, e.g. text measuring 180 units in a block
                // 150 wide; equal widths fall through to Collapsed.
                return Visibility.Visible;
            }
            
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
