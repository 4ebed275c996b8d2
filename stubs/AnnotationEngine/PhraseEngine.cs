// Stand-in for the AnnotationEngine library, built on PdfPig: phrase search.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AnnotationEngine.API.Phrase;
using AnnotationEngine.API.Types;
using AnnotationEngine.Domain.Engine;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;

namespace AnnotationEngine.API.Phrase
{
    public interface ICoordPhraseEngine : IDisposable
    {
        IList<Redaction> FindExact(PdfAnnotationEngine engine, string phrase, int page);
    }
}

namespace AnnotationEngine.Domain.Phrase
{
    internal class PdfPhraseEngine : ICoordPhraseEngine
    {
        public IList<Redaction> FindExact(PdfAnnotationEngine engine, string phrase, int page)
        {
            if (page < 1 || page > engine.NumberOfPages)
                throw new ArgumentOutOfRangeException(nameof(page));
            // Page text: words joined by spaces, lines by '\n'; at[i] is the letter (and line) behind character i.
            var text = new StringBuilder();
            var at = new List<Tuple<Letter, int>>();
            int line = 0;
            foreach (var words in Lines(engine.Document.GetPage(page)))
            {
                foreach (Word word in words)
                {
                    foreach (Letter letter in word.Letters)
                        foreach (char c in letter.Value)
                        {
                            text.Append(c);
                            at.Add(Tuple.Create(letter, line));
                        }
                    text.Append(' ');
                    at.Add(null);
                }
                text[text.Length - 1] = '\n';
                line++;
            }
            string needle = string.Join("\n", phrase.Split(new[] { "[P]" }, StringSplitOptions.None)
                .Select(p => string.Join(" ", p.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))));
            var found = new List<Redaction>();
            if (needle.Trim().Length == 0)
                return found;
            string all = text.ToString();
            for (int i = all.IndexOf(needle, StringComparison.Ordinal); i >= 0; i = all.IndexOf(needle, i + needle.Length, StringComparison.Ordinal))
            {
                var areas = at.Skip(i).Take(needle.Length).Where(t => t != null).GroupBy(t => t.Item2)
                    .Select(g => Union(g.Select(t => t.Item1.BoundingBox))).ToList();
                found.Add(new Redaction { PageNumber = page, Areas = areas });
            }
            return found;
        }

        private static IEnumerable<List<Word>> Lines(Page page)
        {
            var lines = new List<List<Word>>();
            foreach (Word w in page.GetWords().OrderByDescending(Y))
            {
                var last = lines.LastOrDefault();
                if (last == null || Y(last[0]) - Y(w) > last[0].Letters[0].PointSize / 2)
                    lines.Add(last = new List<Word>());
                last.Add(w);
            }
            return lines.Select(l => l.OrderBy(w => w.BoundingBox.Left).ToList());
        }

        private static double Y(Word w)
        {
            return w.Letters[0].StartBaseLine.Y;
        }

        private static PdfRectangle Union(IEnumerable<PdfRectangle> rects)
        {
            return new PdfRectangle(rects.Min(r => r.Left), rects.Min(r => r.Bottom), rects.Max(r => r.Right), rects.Max(r => r.Top));
        }

        public void Dispose()
        {
        }
    }
}
