// Stands in for Syncfusion's HTML converter (Syncfusion.HtmlConverter.Base). HTML rendering is a renderer's
// work and no WebKit is here: plain stand-in. ConvertToImage gives one blank page image of the viewport size
// (PNG), so the callers' image handling runs.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Syncfusion.HtmlConverter
{
    public enum HtmlRenderingEngine { WebKit, IE, Blink }

    public interface IHtmlConverterSettings { }

    public class WebKitConverterSettings : IHtmlConverterSettings
    {
        public string WebKitPath { get; set; }
        public Size WebKitViewPort { get; set; } = new Size(1024, 0);
    }

    public class HtmlToPdfConverter
    {
        public HtmlToPdfConverter(HtmlRenderingEngine engine) { RenderingEngine = engine; }
        public HtmlRenderingEngine RenderingEngine { get; }
        public IHtmlConverterSettings ConverterSettings { get; set; } = new WebKitConverterSettings();

        public Image[] ConvertToImage(string html, string baseUrl)
        {
            var port = (ConverterSettings as WebKitConverterSettings)?.WebKitViewPort ?? Size.Empty;
            using (var bmp = new Bitmap(port.Width > 0 ? port.Width : 1024, port.Height > 0 ? port.Height : 768))
            {
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.White);
                var ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                return new[] { Image.FromStream(ms) };
            }
        }
    }
}
