// Plain stand-in for the HTML renderer, which can't be had: it draws the markup's text, with the
// tags dropped, in the stylesheet's font-size and colour, on an image sized to the text.
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Net;
using System.Text.RegularExpressions;

namespace HtmlRenderer
{
    public class CssData
    {
        internal float FontSize = 12;
        internal Color Color = Color.Black;

        public static CssData Parse(string stylesheet, bool combineWithDefault)
        {
            CssData css = new CssData();
            Match size = Regex.Match(stylesheet, @"font-size\s*:\s*([\d.]+)px");
            if (size.Success) css.FontSize = float.Parse(size.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            Match color = Regex.Match(stylesheet, @"(?<![\w-])color\s*:\s*([^;}\s]+)");
            if (color.Success) css.Color = ColorTranslator.FromHtml(color.Groups[1].Value);
            return css;
        }
    }

    public static class HtmlRender
    {
        /// <summary>
        /// A maximum of 0 leaves that side as large as the text needs.
        /// </summary>
        public static Image RenderToImageGdiPlus(string html, int maxWidth, int maxHeight, TextRenderingHint textRenderingHint, CssData cssData)
        {
            string text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", string.Empty));
            using (Font font = new Font(FontFamily.GenericSansSerif, cssData.FontSize, GraphicsUnit.Pixel))
            {
                Size size;
                using (Bitmap measure = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(measure))
                {
                    size = Size.Ceiling(g.MeasureString(text, font));
                }
                if (maxWidth > 0) size.Width = Math.Min(size.Width, maxWidth);
                if (maxHeight > 0) size.Height = Math.Min(size.Height, maxHeight);
                Bitmap image = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
                using (Graphics g = Graphics.FromImage(image))
                using (Brush brush = new SolidBrush(cssData.Color))
                {
                    g.TextRenderingHint = textRenderingHint;
                    g.DrawString(text, font, brush, 0, 0);
                }
                return image;
            }
        }
    }
}
