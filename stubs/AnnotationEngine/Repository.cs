// Stand-in for the AnnotationEngine library, built on PdfPig: engine factory.
using System;
using AnnotationEngine.API.Types;
using AnnotationEngine.Domain.Engine;
using AnnotationEngine.Domain.Phrase;

namespace AnnotationEngine
{
    public static class AnnotationEngineRepository
    {
        public static object NewHandler(FileType type)
        {
            if (type != FileType.PDF)
                throw new NotSupportedException(type.ToString());
            return new PdfAnnotationEngine();
        }

        public static object NewPhraseHandler(FileType type)
        {
            if (type != FileType.PDF)
                throw new NotSupportedException(type.ToString());
            return new PdfPhraseEngine();
        }
    }
}
