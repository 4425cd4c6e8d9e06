/*
 * Holds per-document state for a viewer and range arithmetic for rich-text documents. FileInfo
 * carries a document's title, contents, zoom and scroll settings and can be flattened into a
 * one-row DataRow by reflection, while AddRange merges two dictionaries with the incoming values
 * winning. Interval models a span [start, end) of document positions that converts to and from
 * DocumentRange. MergedIntervals collapses overlapping spans into sorted, disjoint ones, which is
 * the shape ReflectIntervals expects when it returns the gaps between spans inside given bounds.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraPdfViewer;
using DevExpress.XtraRichEdit.API.Native;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;

namespace MultiDocumentViewer
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Copies every entry of collection into source and overwrites keys already present, so
        /// collection wins on conflicts; a null collection leaves source unchanged.
        /// </summary>
        public static void AddRange<tKey, tValue>(this Dictionary<tKey, tValue> source, Dictionary<tKey, tValue> collection)
        {
            if (collection != null)
            {
                foreach (var item in collection)
                {
                    if (!source.ContainsKey(item.Key))
                    {
                        source.Add(item.Key, item.Value);
                    }
                    else
                    {
                        source[item.Key] = item.Value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mutable record of one open document together with its view state; the parameterless
    /// constructor leaves every property at its type default.
    /// </summary>
    public class FileInfo
    {
        public string Title { get; set; }
        public string Contents { get; set; }
        public string Mime { get; set; }
        public DateTime AddedTime { get; set; }
        public bool Pinned { get; set; }
        public int Status { get; set; }
        public int ViewType { get; set; }
        public string Parent { get; set; }
        public string Password { get; set; }
        public string FileName { get; set; }
        public PdfZoomMode ZoomMode { get; set; }
        public float ZoomFactor { get; set; }
        public bool ReadOnly { get; set; }
        public float HorizontalPosition { get; set; }
        public float VerticalPosition { get; set; }
        public bool HasChanged { get; set; }

        public FileInfo()
        {
        }

        public FileInfo(string title, string filename, string contents, int status, string mime = "file", bool pinned = false, string parent = "", string password = null)
        {
            this.Title = title;
            // When filename has no dot and no contents are given, filename is taken as the
            // contents and title as the file name: ("Report", "abc", null, 0) gives Contents "abc"
            // and FileName "Report", while ("Report", "a.pdf", null, 0) keeps FileName "a.pdf"
            // with null Contents.
            if (!filename.Contains(".") && string.IsNullOrEmpty(contents))
            {
                this.Contents = filename;
                this.FileName = title;
            }
            else
            {
                this.Contents = contents;
                this.FileName = filename;
            }
            this.Mime = mime;
            this.AddedTime = DateTime.Now;
            this.Pinned = pinned;
            this.Status = status;
            this.Parent = parent;
            this.Password = password;
            // New documents start fitted to the visible area at factor 1 and read-only; the
            // parameterless constructor skips these defaults.
            this.ZoomMode = PdfZoomMode.FitToVisible;
            this.ZoomFactor = 1;
            this.ReadOnly = true;
        }

        /// <summary>
        /// Builds a throwaway DataTable with a string Key column followed by one column per public
        /// property, typed like the property, and returns its single row; that row stays owned by
        /// the new table, so another table must import it rather than add it.
        /// </summary>
        public DataRow ToDataRow(string key)
        {
            var table = new DataTable();
            var properties = this.GetType().GetProperties();
            table.Columns.Add("Key", typeof(string));
            foreach (var prop in properties)
            {
                table.Columns.Add(new DataColumn(prop.Name, prop.PropertyType));
            }
            // The array is one longer than the property list because slot 0 holds the key, so
            // property i-1 fills column i.
            var values = new object[properties.Length + 1];
            values[0] = key;
            for (int i = 1; i < properties.Length + 1; i++)
            {
                values[i] = properties[i - 1].GetValue(this);
            }
            table.Rows.Add(values);
            return table.Rows[0];
        }
    }

    #region RichEdit Classes
    /// <summary>
    /// Span of positions from start up to end = start + length, with end exclusive; both fields are
    /// public and mutable.
    /// </summary>
    public class Interval
    {
        public int start;
        public int length;

        public int end
        {
            get
            {
                return start + length;
            }
        }

        public Interval(int start, int length)
        {
            this.start = start;
            this.length = length;
        }

        public DocumentRange ToRange(SubDocument sd)
        {
            return sd.CreateRange(this.start, this.end - this.start);
        }

        public static Interval FromPositions(int start, int end)
        {
            return new Interval(start, end - start);
        }

        public static Interval FromRange(DocumentRange r)
        {
            return FromPositions(r.Start.ToInt(), r.End.ToInt());
        }

        public static Interval Intersection(Interval a, Interval b)
        {
            int s = Math.Max(a.start, b.start);
            int e = Math.Min(a.end, b.end);
            // Disjoint spans give null, but spans that only touch give a zero-length interval:
            // (0,5) and (5,3) give s = e = 5, so Interval(5,0).
            if (s > e) return null;
            return new Interval(s, e - s);
        }

        /// <summary>
        /// Sorts the caller's list in place by start, then sweeps it, extending the current run
        /// while the next span starts at or before the run's end, so touching spans merge too.
        /// Example: (0,3), (2,4), (7,1) have ends 3, 6, 8 and yield [0,6) and [7,8).
        /// </summary>
        public static List<Interval> MergedIntervals(List<Interval> intervals)
        {
            // With zero or one span nothing is sorted, and a fresh copy is returned so the result
            // never shares objects with the input, as in the general case.
            if (intervals.Count < 2)
                return intervals.Count > 0 ? new List<Interval>() { new Interval(intervals[0].start, intervals[0].length) } : new List<Interval>();
            intervals.Sort(delegate (Interval x, Interval y) { return x.start.CompareTo(y.start); });
            List<Interval> result = new List<Interval>();
            for (int i = 0; i < intervals.Count;)
            {
                Interval first = intervals[i];
                int curStart = first.start, curEnd = first.end;
                i++;
                // i is shared with the outer loop, so the break leaves i on the first span of the
                // next run and no span is visited twice.
                for (; i < intervals.Count; i++)
                {
                    Interval current = intervals[i];
                    if (current.start > curEnd) break;
                    if (current.end > curEnd)
                        curEnd = current.end;
                }
                result.Add(FromPositions(curStart, curEnd));
            }
            return result;
        }

        /// <summary>
        /// Returns the parts of bounds not covered by intervals, reading the list in order as
        /// sorted and disjoint. Example: (2,3) and (8,2) inside bounds (0,12) give [0,2), [5,8) and
        /// [10,12).
        /// </summary>
        public static List<Interval> ReflectIntervals(List<Interval> intervals, Interval bounds)
        {
            if (intervals.Count == 0)
                return new List<Interval>() { new Interval(bounds.start, bounds.length) };
            // Using the last span's end as the trailing edge is right only when that span ends
            // furthest, which sorted disjoint input ensures.
            int lastPos = intervals.Last().end;
            List<Interval> result = new List<Interval>();
            for (int i = 1; i < intervals.Count; i++)
            {
                // Each gap between neighbours is clipped to bounds; gaps lying outside bounds or
                // collapsing to zero length are dropped.
                Interval Int = Interval.Intersection(Interval.FromPositions(intervals[i - 1].end, intervals[i].start), bounds);
                if (Int != null && Int.length > 0) result.Add(Int);
            }
            // The leading and trailing gaps are clipped to the bounds as well.
            if (bounds.start < intervals[0].start) result.Insert(0, Interval.FromPositions(bounds.start, Math.Min(intervals[0].start, bounds.end)));
            if (bounds.end > lastPos) result.Add(Interval.FromPositions(Math.Max(lastPos, bounds.start), bounds.end));
            return result;
        }
    }
    #endregion
}
