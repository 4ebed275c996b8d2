// Stand-in for the AnnotationEngine library, built on PdfPig: loads a PDF, redraws modified pages with redactions and stamps.
using System;
using System.Collections.Generic;
using System.Linq;
using AnnotationEngine.API.Types;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace AnnotationEngine.API.Engine
{
    public interface ICoordAnnotationEngine
    {
        void LoadFromStream(byte[] bytes);
        int NumberOfPages { get; }
        IList<PageModification> PageModifications { get; set; }
        void ProduceDocument();
        List<string> Warnings { get; }
        byte[] SaveToStream();
    }
}

namespace AnnotationEngine.Domain.Engine
{
    public class PdfAnnotationEngine : AnnotationEngine.API.Engine.ICoordAnnotationEngine
    {
        private byte[] output;

        internal PdfDocument Document { get; private set; }
        public IList<PageModification> PageModifications { get; set; } = new List<PageModification>();
        public List<string> Warnings { get; } = new List<string>();

        public int NumberOfPages
        {
            get { return Document.NumberOfPages; }
        }

        public void LoadFromStream(byte[] bytes)
        {
            Document = PdfDocument.Open(bytes);
            output = null;
        }

        public void ProduceDocument()
        {
            Warnings.Clear();
            using (var builder = new PdfDocumentBuilder())
            {
                var font = builder.AddStandard14Font(Standard14Font.Helvetica);
                for (int n = 1; n <= NumberOfPages; n++)
                {
                    PageModification mod = PageModifications.FirstOrDefault(m => m.PageNumber == n);
                    if (mod == null)
                    {
                        builder.AddPage(Document, n);
                        continue;
                    }
                    Page page = Document.GetPage(n);
                    PdfPageBuilder pb = builder.AddPage(page.Width, page.Height);
                    var areas = mod.Redactions.SelectMany(r => r.Areas).ToList();
                    foreach (Letter l in page.Letters)
                    {
                        PdfPoint c = l.BoundingBox.Centroid;
                        if (areas.Any(a => a.Left <= c.X && c.X <= a.Right && a.Bottom <= c.Y && c.Y <= a.Top))
                            continue;
                        pb.AddText(Safe(l.Value), l.PointSize, l.StartBaseLine, font);
                        if (l.FontName == null || l.FontName.Split('+').Last() != "Helvetica")
                            Warn("FontsReplaced");
                    }
                    foreach (Redaction r in mod.Redactions)
                        foreach (PdfRectangle a in r.Areas)
                        {
                            pb.SetStrokeColor(0, 0, 0);
                            pb.SetTextAndFillColor(0, 0, 0);
                            pb.DrawRectangle(a.BottomLeft, a.Width, a.Height, 0, true);
                            if (!string.IsNullOrEmpty(r.Label))
                            {
                                pb.SetTextAndFillColor(255, 255, 255);
                                pb.AddText(Safe(r.Label), Math.Min(8, a.Height * 0.8), new PdfPoint(a.Left + 1, a.Bottom + a.Height * 0.15), font);
                            }
                        }
                    pb.ResetColor();
                    Stamp(pb, font, mod.Footer, 20);
                    Stamp(pb, font, mod.Header, page.Height - 28);
                }
                output = builder.Build();
            }
        }

        private static void Stamp(PdfPageBuilder pb, PdfDocumentBuilder.AddedFont font, Stamp stamp, double y)
        {
            if (stamp == null)
                return;
            string[] texts = { stamp.Left, stamp.Middle, stamp.Right };
            for (int i = 0; i < 3; i++)
                if (!string.IsNullOrEmpty(texts[i]))
                {
                    string s = Safe(texts[i]);
                    double width = pb.MeasureText(s, 9, new PdfPoint(0, 0), font).Max(l => l.EndBaseLine.X);
                    pb.AddText(s, 9, new PdfPoint(20 + i * (pb.PageSize.Width - 40 - width) / 2, y), font);
                }
        }

        private static string Safe(string s)
        {
            return new string(s.Select(c => c >= ' ' && c <= '~' ? c : '?').ToArray());
        }

        private void Warn(string warning)
        {
            if (!Warnings.Contains(warning))
                Warnings.Add(warning);
        }

        public byte[] SaveToStream()
        {
            if (output == null)
                throw new InvalidOperationException("ProduceDocument was not called.");
            return output;
        }
    }
}
