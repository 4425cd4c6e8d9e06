/*
 * Tests the string helpers that parse "key=value&..." records, the interval arithmetic, and the
 * way a MultiDocViewer maps file names and MIME types to view and document types. Most of these
 * are pure functions checked on small inputs that show their edge cases, such as quoting,
 * duplicates, missing markers and disjoint ranges. Two private MultiDocViewer methods are reached
 * through reflection. The file-numbering test works in a temporary folder that is deleted in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MultiDocumentViewer;
using MultiDocumentViewerExt;
using Xunit;

namespace AccessPDFViewer.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ValueStrings_SplitOnAmpersandsOutsideQuotes_AndRoundTripSanatizedValues()
        {
            // An '&' inside single quotes or square brackets does not split the record. The single
            // quotes are removed from the result, the brackets are kept, and the space after the
            // last '&' is trimmed.
            Assert.Equal(new[] { "a=1", "b=x&y", "c=[&z]" }, "a=1&'b=x&y'& c=[&z]".SplitOnAmpersant());
            // A line break separates entries just as '&' does.
            Assert.Equal(new[] { "a=1", "b=2" }, ("a=1" + Environment.NewLine + "b=2").SplitOnAmpersant());
            var values = new Dictionary<string, string> { { "filename", "/tmp/a&b=c.pdf" }, { "page", "2" } };
            string record = values.ToValueString();
            // '&' and '=' inside values become "#38;" and "#61;", their ASCII codes, so the record
            // can be split safely. ReplaceCharCodes turns the codes back into the characters.
            Assert.Equal("filename=/tmp/a#38;b#61;c.pdf&page=2", record);
            Assert.Equal("x#38;y#61;z", "x&y=z".Sanatize());
            Assert.Equal("2", record.ToValueDictionary()["page"]);
            Assert.Equal("/tmp/a&b=c.pdf", record.ToValueDictionary()["filename"].ReplaceCharCodes());
            // Only the first semicolon-separated field of each line is kept. The second line keeps
            // "x;y" because the semicolon is inside double quotes.
            Assert.Equal(new[] { "a", "b \"x;y\" c" }, ("a;rest" + Environment.NewLine + "b \"x;y\" c;d").SplitOnSemicolonCRLF());
            Assert.Equal("x", "'x'".UnQuote());
            Assert.Equal("x", "\"x\"".UnQuote());
        }

        [Fact]
        public void ToValueDictionary_LowerCasesKeys_DuplicatesEmptyUnlessAllowed()
        {
            // Keys are lowercased. An entry without '=', like "flag", maps to itself.
            var parsed = "Action=rotate&Page=3&flag".ToValueDictionary();
            Assert.Equal("rotate", parsed["action"]);
            Assert.Equal("flag", parsed["flag"]);
            // A repeated key empties the whole result. With true passed in, the later value wins,
            // even when the case differs.
            Assert.Empty("a=1&a=2".ToValueDictionary());
            Assert.Equal("2", "a=1&A=2".ToValueDictionary(true)["a"]);
            Assert.Empty("geen gelijkteken".ToValueDictionary());
        }

        [Fact]
        public void GetAs_ConvertsOrFallsBack()
        {
            // GetAs takes the type from the default and returns the default when the value cannot
            // be converted: "ja" reads as true, "0" as false, and "x" gives back 7.
            var args = "readonly=ja&show=0&count=12&zoom=1.5&bad=x".ToValueDictionary();
            Assert.True(args.GetAs("readonly", false));
            Assert.False(args.GetAs("show", true));
            // The lookup ignores case: "Count" finds "count".
            Assert.Equal(12, args.GetAs("Count", 0));
            Assert.Equal(7, args.GetAs("bad", 7));
            Assert.Equal(1.5f, args.GetAs("zoom", 0f));
            Assert.Equal("d", args.GetAs("missing", "d"));
            var objects = new Dictionary<string, object> { { "id", "" }, { "code", "42" }, { "leeg", DBNull.Value }, { "getal", 7 } };
            // A comma-separated key list is tried in order, and empty strings and DBNull are
            // skipped. "id" is empty, so "code" gives 42; "leeg" is DBNull, so "getal" gives 7.
            Assert.Equal(42, objects.GetAs("id,code", 0));
            Assert.Equal(7, objects.GetAs("leeg,getal", 0));
        }

        [Fact]
        public void SplitsAndBetween()
        {
            // Splits removes the first bracketed part and returns the inner text through the out
            // value. With no closing marker, the inner text runs to the end; with no opening
            // marker, the whole string comes back and the inner text is "".
            Assert.Equal("ac", "a[b]c".Splits("[", "]", out string inner));
            Assert.Equal("b", inner);
            Assert.Equal("a", "a[bc".Splits("[", "]", out inner));
            Assert.Equal("bc", inner);
            Assert.Equal("abc", "abc".Splits("[", "]", out inner));
            Assert.Equal("", inner);
            // Between returns the text between the two markers. When the start marker is missing,
            // or the end marker does not follow it, the input comes back unchanged.
            Assert.Equal("png", "src=x;tag=png;base64,".Between(";tag=", ";base64"));
            Assert.Equal("src=x;base64,", "src=x;base64,".Between(";tag=", ";base64"));
            Assert.Equal("abc", "abc".Between("ab", "b"));
        }

        [Fact]
        public void Intervals_MergeAndReflect()
        {
            // Intervals are sorted before merging, and intervals that only touch are joined: 0-5
            // and 5-8 become 0-8.
            var merged = Interval.MergedIntervals(new List<Interval> { Interval.FromPositions(10, 12), Interval.FromPositions(0, 5), Interval.FromPositions(5, 8) });
            Assert.Equal(new[] { "0-8", "10-12" }, merged.ConvertAll(i => i.start + "-" + i.end));
            // ReflectIntervals returns the gaps inside the bounds. With no intervals, or only
            // intervals outside the bounds, the result is the whole range 0-10.
            var gaps = Interval.ReflectIntervals(new List<Interval> { Interval.FromPositions(2, 4), Interval.FromPositions(6, 8) }, Interval.FromPositions(0, 10));
            Assert.Equal(new[] { "0-2", "4-6", "8-10" }, gaps.ConvertAll(i => i.start + "-" + i.end));
            Assert.Equal(new[] { "0-10" }, Interval.ReflectIntervals(new List<Interval>(), Interval.FromPositions(0, 10)).ConvertAll(i => i.start + "-" + i.end));
            Assert.Equal(new[] { "0-10" }, Interval.ReflectIntervals(new List<Interval> { Interval.FromPositions(20, 30) }, Interval.FromPositions(0, 10)).ConvertAll(i => i.start + "-" + i.end));
            Assert.Equal(new[] { "0-10" }, Interval.ReflectIntervals(new List<Interval> { Interval.FromPositions(-9, -5) }, Interval.FromPositions(0, 10)).ConvertAll(i => i.start + "-" + i.end));
            Assert.Null(Interval.Intersection(Interval.FromPositions(0, 2), Interval.FromPositions(3, 4)));
        }

        [Fact]
        public void ViewAndDocumentTypes_FollowExtensionAndMime()
        {
            var viewer = new MultiDocViewer();
            int View(string file, string mime = "file") => viewer.DetermineViewType(new MultiDocumentViewer.FileInfo("t", file, "", 0, mime));
            // DetermineViewType matches the extension with case: "A.PDF" gives 0, the same as an
            // unknown extension. The MIME value "HTML" overrides the extension and gives 5.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 0, 0, 5 }, new[] { View("a.pdf"), View("a.docx"), View("a.jpeg"), View("a.ods"), View("a.xml"), View("a.2wk"), View("A.PDF"), View("a.xyz"), View("a.pdf", "HTML") });

            var type = typeof(MultiDocViewer).GetMethod("DetermineDocumentType", BindingFlags.Instance | BindingFlags.NonPublic);
            // DetermineDocumentType ignores case, so "a.DOCX" is still OpenXml.
            Assert.Equal("OpenXml", type.Invoke(viewer, new object[] { "a.DOCX" }).ToString());
            Assert.Equal("OpenDocument", type.Invoke(viewer, new object[] { "a.odt" }).ToString());
            Assert.Equal("PlainText", type.Invoke(viewer, new object[] { "a.ini" }).ToString());
        }

        [Fact]
        public void NextFileName_NumbersTheSplitPart()
        {
            string dir = Path.Combine(Path.GetTempPath(), "next-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "deel.pdf");
                var next = typeof(MultiDocViewer).GetMethod("getNextFileName", BindingFlags.Instance | BindingFlags.NonPublic);
                // The second argument is passed by reference; reflection writes the updated
                // counter back into args[1].
                var args = new object[] { file, 0 };
                Assert.Equal(file, next.Invoke(new MultiDocViewer(), args));
                Assert.Equal(0, args[1]);
                File.WriteAllText(file, "");
                File.WriteAllText(Path.Combine(dir, "deel (1).pdf"), "");
                // When "deel.pdf" and "deel (1).pdf" already exist, the next free name is "deel
                // (2).pdf" and the counter becomes 2.
                Assert.Equal(Path.Combine(dir, "deel (2).pdf"), next.Invoke(new MultiDocViewer(), args));
                Assert.Equal(2, args[1]);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
