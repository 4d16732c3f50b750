// Stands in for the SubtitlesParser library (SubtitlesParser.Classes / .Parsers). Parses SRT for real:
// blocks of an optional index line, "hh:mm:ss,mmm --> hh:mm:ss,mmm" and text lines up to a blank line.
// A stream with no SRT item in it throws a FormatException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SubtitlesParser.Classes
{
    public class SubtitleItem
    {
        public int StartTime { get; set; }   // ms
        public int EndTime { get; set; }     // ms
        public List<string> Lines { get; set; } = new List<string>();

        public override string ToString() => StartTime + " --> " + EndTime + ": " + string.Join(" | ", Lines);
    }
}

namespace SubtitlesParser.Classes.Parsers
{
    using SubtitlesParser.Classes;

    public class SubParser
    {
        public List<SubtitleItem> ParseStream(Stream stream)
        {
            if (stream == null || !stream.CanRead) throw new ArgumentException("Stream must be readable.");
            var items = new List<SubtitleItem>();
            SubtitleItem item = null;
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0) { item = null; continue; }
                    if (item == null)
                    {
                        int arrow = line.IndexOf("-->", StringComparison.Ordinal);
                        if (arrow < 0) continue;   // the index line
                        int? start = ParseTime(line.Substring(0, arrow)), end = ParseTime(line.Substring(arrow + 3));
                        if (start == null || end == null) continue;
                        item = new SubtitleItem { StartTime = start.Value, EndTime = end.Value };
                        items.Add(item);
                    }
                    else
                        item.Lines.Add(line);
                }
            }
            if (items.Count == 0) throw new FormatException("Parsing as SRT found no subtitle item.");
            return items;
        }

        // "hh:mm:ss,mmm" (or with '.') to milliseconds; anything after the time (SRT position tags) is ignored.
        static int? ParseTime(string s)
        {
            s = s.Trim();
            int space = s.IndexOf(' ');
            if (space > 0) s = s.Substring(0, space);
            return TimeSpan.TryParseExact(s.Replace('.', ','), new[] { @"hh\:mm\:ss\,fff", @"h\:mm\:ss\,fff", @"hh\:mm\:ss\,ff", @"hh\:mm\:ss\,f", @"hh\:mm\:ss" }, CultureInfo.InvariantCulture, out var t)
                ? (int)t.TotalMilliseconds : (int?)null;
        }
    }
}
