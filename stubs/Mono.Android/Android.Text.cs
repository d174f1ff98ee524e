// Stand-in for Mono.Android's Android.Text and Android.Text.Method (Html.FromHtml, ISpanned, TextUtils.TruncateAt,
// LinkMovementMethod): FromHtml turns HTML into its plain text (line breaks for <br> and block ends, entities decoded).
using System.Net;
using System.Text.RegularExpressions;
using Android.Runtime;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string text;

        public SpannedString(string text)
        {
            this.text = text ?? "";
        }

        public override string ToString() => text;
    }

    public static class Html
    {
        static readonly Regex lineBreak = new Regex(@"<br\s*/?>", RegexOptions.IgnoreCase);
        static readonly Regex blockEnd = new Regex(@"</(p|div|h[1-6]|li|tr)\s*>", RegexOptions.IgnoreCase);
        static readonly Regex hidden = new Regex(@"<(script|style)\b[^>]*>.*?</\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex tag = new Regex(@"<[^>]*>");
        static readonly Regex space = new Regex(@"[ \t\r\n]+");

        /// <summary>
        /// Returns plain text without spans, so links, bold and other markup lose their styling;
        /// Android's result carries them as spans.
        /// </summary>
        public static ISpanned FromHtml(string source)
        {
            var text = hidden.Replace(source ?? "", "");
            text = space.Replace(text, " ");
            text = lineBreak.Replace(text, "\n");
            text = blockEnd.Replace(text, "\n\n");
            text = tag.Replace(text, "");
            text = WebUtility.HtmlDecode(text);
            return new SpannedString(text.Trim('\n', ' '));
        }
    }

    public static class TextUtils
    {
        public enum TruncateAt
        {
            End = 2,
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : IJavaObject
    {
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
