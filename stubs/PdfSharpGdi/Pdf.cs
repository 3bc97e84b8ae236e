// Stand-in for the PDFsharp-GDI package (not served here): the PDF document and page types that
// RelatorioPrendasPrinter uses, handed on to the core PDFsharp package.
extern alias core;
using PdfSharp.Drawing;
using CorePdf = core::PdfSharp.Pdf;

namespace PdfSharp
{
    public enum PageSize
    {
        A4,
        A5,
        Letter,
        Legal
    }

    public enum PageOrientation
    {
        Portrait,
        Landscape
    }
}

namespace PdfSharp.Pdf
{
    public sealed class PdfDocument : IDisposable
    {
        private readonly CorePdf.PdfDocument _core = new();

        public PdfDocument() => Info = new PdfDocumentInformation(_core.Info);

        public PdfDocumentInformation Info { get; }

        public PdfPage AddPage() => new(_core.AddPage());

        public void Save(string path) => _core.Save(path);

        public void Dispose() => _core.Dispose();
    }

    public sealed class PdfDocumentInformation
    {
        private readonly CorePdf.PdfDocumentInformation _core;

        internal PdfDocumentInformation(CorePdf.PdfDocumentInformation core) => _core = core;

        public string Title { get => _core.Title; set => _core.Title = value; }

        public string Creator { get => _core.Creator; set => _core.Creator = value; }
    }

    public sealed class PdfPage
    {
        internal PdfPage(CorePdf.PdfPage core) => Core = core;

        internal CorePdf.PdfPage Core { get; }

        /// <summary>
        /// Size and Orientation can only be set in this stub. PDFsharp's page also lets them be
        /// read.
        /// </summary>
        public PageSize Size
        {
            set => Core.Size = Enum.Parse<core::PdfSharp.PageSize>(value.ToString());
        }

        public PageOrientation Orientation
        {
            set => Core.Orientation = Enum.Parse<core::PdfSharp.PageOrientation>(value.ToString());
        }

        public XUnit Width => new(Core.Width.Point);

        public XUnit Height => new(Core.Height.Point);
    }
}
