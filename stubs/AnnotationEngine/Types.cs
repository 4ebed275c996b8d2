// Stand-in for the AnnotationEngine library, built on PdfPig: shared types.
using System.Collections.Generic;
using UglyToad.PdfPig.Core;

namespace AnnotationEngine.API.Types
{
    public enum FileType
    {
        PDF
    }

    public class Stamp
    {
        public string Left { get; set; }
        public string Middle { get; set; }
        public string Right { get; set; }
    }

    public class Redaction
    {
        public string Label { get; set; }
        public int PageNumber { get; set; }
        public IList<PdfRectangle> Areas { get; set; }
    }

    public class PageModification
    {
        public int PageNumber { get; set; }
        public IList<Redaction> Redactions { get; set; } = new List<Redaction>();
        public Stamp Footer { get; set; }
        public Stamp Header { get; set; }
    }
}
