// Stand-in for the PDFsharp-GDI package (not served here): the PdfSharp.Drawing types that
// RelatorioPrendasPrinter uses. An XGraphics made with FromGraphics draws on a System.Drawing
// Graphics with System.Drawing; one made with FromPdfPage draws images on a PDF page through the
// core PDFsharp package.
extern alias core;
using System.Drawing;
using System.Drawing.Imaging;
using CoreDrawing = core::PdfSharp.Drawing;

namespace PdfSharp.Events
{
    public class RenderEvents
    {
    }
}

namespace PdfSharp.Drawing
{
    public enum XGraphicsUnit
    {
        Point,
        Inch,
        Millimeter,
        Centimeter,
        Presentation
    }

    public enum XFontStyleEx
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
        Underline = 4,
        Strikeout = 8
    }

    public enum XStringAlignment
    {
        Near,
        Center,
        Far
    }

    public enum XLineAlignment
    {
        Near,
        Center,
        Far,
        BaseLine
    }

    public readonly record struct XSize(double Width, double Height);

    public readonly record struct XRect(double X, double Y, double Width, double Height);

    public readonly record struct XUnit(double Point);

    public readonly record struct XColor(byte A, byte R, byte G, byte B)
    {
        public static XColor FromArgb(int red, int green, int blue) => new(255, (byte)red, (byte)green, (byte)blue);

        internal Color ParaGdi() => Color.FromArgb(A, R, G, B);
    }

    public abstract class XBrush
    {
        internal abstract Brush ParaGdi();
    }

    public class XSolidBrush : XBrush
    {
        public XSolidBrush(XColor color) => Color = color;

        public XColor Color { get; }

        internal override Brush ParaGdi() => new SolidBrush(Color.ParaGdi());
    }

    public static class XBrushes
    {
        public static XSolidBrush Black { get; } = new(XColor.FromArgb(0, 0, 0));
        public static XSolidBrush Gray { get; } = new(XColor.FromArgb(128, 128, 128));
    }

    public class XPen
    {
        public XPen(XColor color, double width = 1)
        {
            Color = color;
            Width = width;
        }

        public XColor Color { get; }
        public double Width { get; }
    }

    public static class XPens
    {
        public static XPen Black { get; } = new(XColor.FromArgb(0, 0, 0));
    }

    public class XFont
    {
        public XFont(string familyName, double emSize, XFontStyleEx style)
        {
            // The size is in world units, so it follows the transform of the page it is drawn on.
            Gdi = new Font(familyName, (float)emSize, (FontStyle)(int)style, GraphicsUnit.World);
        }

        internal Font Gdi { get; }
    }

    public class XStringFormat
    {
        public XStringAlignment Alignment { get; set; }
        public XLineAlignment LineAlignment { get; set; }

        // PDFsharp neither wraps nor clips text to the rectangle (the report's 11 pt rows hold a
        // 9 pt font about 12 pt high), so GDI is told not to either.
        internal StringFormat ParaGdi() => new(StringFormatFlags.NoWrap | StringFormatFlags.NoClip)
        {
            Alignment = (StringAlignment)(int)Alignment,
            LineAlignment = LineAlignment == XLineAlignment.BaseLine ? StringAlignment.Far : (StringAlignment)(int)LineAlignment
        };
    }

    public sealed class XImage : IDisposable
    {
        private XImage(CoreDrawing.XImage core) => Core = core;

        internal CoreDrawing.XImage Core { get; }

        /// <summary>Copies the image as PNG into an image the core package can place in a PDF.</summary>
        public static XImage FromGdiPlusImage(Image image)
        {
            var stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            return new XImage(CoreDrawing.XImage.FromStream(stream));
        }

        public void Dispose() => Core.Dispose();
    }

    public sealed class XGraphics : IDisposable
    {
        private readonly Graphics? _gdi;
        private readonly CoreDrawing.XGraphics? _pdf;

        /// <summary>
        /// Only one of the two is set. FromGraphics ignores its size, unit and render-events
        /// arguments and applies no unit transform, whereas PDFsharp uses them to set the page size
        /// and the unit of the coordinates.
        /// </summary>
        private XGraphics(Graphics? gdi, CoreDrawing.XGraphics? pdf)
        {
            _gdi = gdi;
            _pdf = pdf;
        }

        /// <summary>Draws on the given Graphics; the caller keeps owning it.</summary>
        public static XGraphics FromGraphics(Graphics graphics, XSize size, XGraphicsUnit unit, PdfSharp.Events.RenderEvents renderEvents) =>
            new(graphics, null);

        public static XGraphics FromPdfPage(PdfSharp.Pdf.PdfPage page) =>
            new(null, CoreDrawing.XGraphics.FromPdfPage(page.Core));

        /// <summary>
        /// A graphics made with FromPdfPage throws here on every rectangle, line, text and
        /// measuring call, whereas PDFsharp draws all of them on the page. DrawImage works only on
        /// such a graphics and throws for one made with FromGraphics.
        /// </summary>
        private Graphics Gdi => _gdi ?? throw new NotSupportedException("Only images are drawn on a PDF page.");

        public void ScaleTransform(double scale) => Gdi.ScaleTransform((float)scale, (float)scale);

        public void DrawRectangle(XBrush brush, double x, double y, double width, double height)
        {
            using var pincel = brush.ParaGdi();
            Gdi.FillRectangle(pincel, (float)x, (float)y, (float)width, (float)height);
        }

        public void DrawLine(XPen pen, double x1, double y1, double x2, double y2)
        {
            using var caneta = new Pen(pen.Color.ParaGdi(), (float)pen.Width);
            Gdi.DrawLine(caneta, (float)x1, (float)y1, (float)x2, (float)y2);
        }

        public void DrawString(string text, XFont font, XBrush brush, XRect layoutRectangle, XStringFormat format)
        {
            using var pincel = brush.ParaGdi();
            using var formato = format.ParaGdi();
            var area = new RectangleF((float)layoutRectangle.X, (float)layoutRectangle.Y, (float)layoutRectangle.Width, (float)layoutRectangle.Height);
            Gdi.DrawString(text, font.Gdi, pincel, area, formato);
        }

        public XSize MeasureString(string text, XFont font)
        {
            var tamanho = Gdi.MeasureString(text, font.Gdi);
            return new XSize(tamanho.Width, tamanho.Height);
        }

        public void DrawImage(XImage image, double x, double y, double width, double height)
        {
            if (_pdf is null)
                throw new NotSupportedException("Images are drawn only on a PDF page.");
            _pdf.DrawImage(image.Core, x, y, width, height);
        }

        public void Dispose() => _pdf?.Dispose();
    }
}
