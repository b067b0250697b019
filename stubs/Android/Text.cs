// Stand-in for Mono.Android's Android.Text (Html.FromHtml, spannable strings), Android.Text.Style (spans) and
// Android.Text.Method: HTML becomes plain text (through HtmlAgilityPack) with a StyleSpan(Bold) on bold text.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Text.Style;
using HtmlAgilityPack;
using Java.Lang;

namespace Android.Text
{
    public enum FromHtmlOptions { ModeLegacy = 0 }

    public enum SpanTypes { ExclusiveExclusive = 33 }

    public interface ISpanned : ICharSequence { }

    public class TextPaint : Paint { }

    public class SpannableString : Object, ISpanned
    {
        private readonly string _text;
        private readonly List<(Object Span, int Start, int End)> _spans = new List<(Object, int, int)>();

        public SpannableString(string text) { _text = text; }

        public SpannableString(ICharSequence source) : this(source.ToString())
        {
            if (source is SpannableString s) _spans.AddRange(s._spans);
        }

        public override string ToString() => _text;

        public int Length() => _text.Length;

        public Object[] GetSpans(int start, int end, Class type) => _spans
            .Where(s => s.Start <= end && s.End >= start && type.Type.IsInstanceOfType(s.Span))
            .Select(s => s.Span).ToArray();

        public int GetSpanStart(Object tag) => _spans.FirstOrDefault(s => s.Span == tag, (null, -1, -1)).Start;

        public int GetSpanEnd(Object tag) => _spans.FirstOrDefault(s => s.Span == tag, (null, -1, -1)).End;

        /// <summary>
        /// The flags are ignored, and setting a span that is already attached adds a second entry,
        /// unlike Android, which moves the existing span to the new range.
        /// </summary>
        public void SetSpan(Object what, int start, int end, SpanTypes flags) => _spans.Add((what, start, end));
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        /// <summary>
        /// The flags are ignored, and only b and strong become spans, unlike Android, which also
        /// makes spans for italics, links, underlines and other tags.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(source ?? "");
            var text = new StringBuilder();
            var bold = new List<(int, int)>();
            Walk(doc.DocumentNode, text, bold);
            // Trailing line breaks are trimmed here, unlike Android, which keeps the breaks a
            // closing paragraph adds, so "<p>a</p>" gives "a" rather than "a" followed by two
            // newlines.
            var result = new SpannableString(text.ToString().TrimEnd());
            foreach (var (start, end) in bold.Select(b => (b.Item1, System.Math.Min(b.Item2, result.Length()))).Where(b => b.Item1 < b.Item2))
                result.SetSpan(new StyleSpan(TypefaceStyle.Bold), start, end, SpanTypes.ExclusiveExclusive);
            return result;
        }

        private static void Walk(HtmlNode node, StringBuilder text, List<(int, int)> bold)
        {
            foreach (var child in node.ChildNodes)
            {
                if (child is HtmlTextNode t)
                {
                    var s = Regex.Replace(HtmlEntity.DeEntitize(t.Text), @"\s+", " ");
                    text.Append(text.Length == 0 || text[^1] == '\n' || text[^1] == ' ' ? s.TrimStart() : s);
                    continue;
                }
                if (child.NodeType != HtmlNodeType.Element || child.Name is "script" or "style") continue;
                if (child.Name == "br")
                {
                    Lines(text, 0);
                    text.Append('\n');
                    continue;
                }
                var paragraph = child.Name is "p" or "h1" or "h2" or "h3" or "h4" or "h5" or "h6";
                var block = paragraph || child.Name is "div" or "li" or "ul" or "ol";
                if (block) Lines(text, 1);
                var start = text.Length;
                Walk(child, text, bold);
                if (child.Name is "b" or "strong") bold.Add((start, text.Length));
                if (block) Lines(text, paragraph ? 2 : 1);
            }
        }

        // Ends the text with (at least) n line breaks, dropping the spaces before them; nothing at the start.
        private static void Lines(StringBuilder text, int n)
        {
            while (text.Length > 0 && text[^1] == ' ') text.Length--;
            if (text.Length == 0) return;
            var have = 0;
            while (have < text.Length && text[text.Length - 1 - have] == '\n') have++;
            text.Append('\n', System.Math.Max(0, n - have));
        }
    }
}

namespace Android.Text.Style
{
    public class StyleSpan : Object
    {
        public StyleSpan(TypefaceStyle style) { }
    }

    public class TypefaceSpan : Object
    {
        public TypefaceSpan(string family) { }

        // Nothing draws text here: no paint reaches a span.
        public virtual void UpdateDrawState(TextPaint ds) { }

        public virtual void UpdateMeasureState(TextPaint paint) { }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public class LinkMovementMethod : Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
