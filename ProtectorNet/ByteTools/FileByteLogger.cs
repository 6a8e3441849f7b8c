/*
 * Records which label and group wrote each byte position of a stream, then writes them out as an
 * HTML table. Start opens a timestamped file and sizes an array to maxSize positions. LogEntry
 * stores entries by absolute position, and a later write to the same position replaces the earlier
 * one. Finish emits one row per position from the first logged position to the last and closes the
 * table, and Dispose flushes and closes the file. Calls made before Start or after Finish are
 * ignored.
 */
using System;
using System.IO;

namespace ProtectorNet.ByteTools
{
    public class FileByteLogger : IByteLogger
    {
        private static readonly object staticLockObject = new object();
        private readonly object localLockObject = new object();
        private Tuple<string, string, byte>[] data;
        private FileStream fs;
        private bool started;
        /// <summary>
        /// Static and set only by the first instance; later constructor arguments are ignored, and
        /// an empty setting falls back to a ByteLogger folder in the current directory.
        /// </summary>
        private static string outputDir;
        private StreamWriter writer;

        public FileByteLogger(string outDir)
        {
            lock (staticLockObject)
            {
                if (string.IsNullOrEmpty(outputDir))
                {
                    outputDir = outDir;
                    if (string.IsNullOrEmpty(outputDir))
                        outputDir = Path.Combine(Directory.GetCurrentDirectory(), "ByteLogger");

                    if (!Directory.Exists(outputDir))
                        Directory.CreateDirectory(outputDir);
                }
            }
        }

        /// <summary>
        /// A position at or beyond maxSize throws IndexOutOfRangeException.
        /// </summary>
        public void LogEntry(string label, string grouping, int startPos, params byte[] values)
        {
            if (!started) return;
            lock (localLockObject)
            {
                for (int i = startPos; i < startPos + values.Length; i++)
                    data[i] = new Tuple<string,string,byte>(label,grouping,values[i - startPos]);
            }
        }

        public void Finish()
        {
            if(!started) return;
            lock (localLockObject)
            {
                // If nothing was logged, both bounds stay 0 and a single EMPTY row for position 0
                // is written.
                int firstFound = 0;
                for (int i = 0; i < data.Length; i++)
                    if (data[i] != null)
                    {
                        firstFound = i;
                        break;
                    }

                int lastFound = 0;
                for (int i = data.Length - 1; i >= 0; i--)
                    if (data[i] != null)
                    {
                        lastFound = i;
                        break;
                    }

                // Columns are position, byte value in decimal, group and label; unlogged positions
                // inside the range show as EMPTY.
                for (int i = firstFound; i <= lastFound; i++)
                    if (data[i] != null)
                        writer.WriteLine("<tr><td>{0}</td><td>{1}</td><th>{2}</th><td>{3}</td></tr>", i, data[i].Item3, data[i].Item2, data[i].Item1);
                    else
                        writer.WriteLine("<tr><td>{0}</td><td>---</td><th>---</th><td>EMPTY</td></tr>", i);
                writer.Write(@"</table>
            </body>
            </html>");
                started = false;
            }
        }

        /// <summary>
        /// If creating the file or writing the header fails, started stays false and every later
        /// call does nothing.
        /// </summary>
        public void Start(string title, int maxSize)
        {
            if(started) return;
            lock (localLockObject)
            {
                try
                {
                    Dispose();
                    data = new Tuple<string,string,byte>[maxSize];
                    var file = $"{outputDir}\\\\{title}-{DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")}.html";
                    fs = new FileStream(file, FileMode.Create);
                    writer = new StreamWriter(fs);
                    // Write with format arguments fills {0} with the title and {1} with the
                    // current time, so the CSS braces are doubled to stay literal.
                    writer.Write(@"<!DOCTYPE html>
                                <html lang='en' xmlns='http://www.w3.org/1999/xhtml'>
                                <head>
                                    <meta charset='utf-8' />
                                    <title>{0}</title>
                                    <style>
                                        table {{ border-collapse:collapse; }}
                                        th, td {{ text-align:center; border: 1px solid black; }}
                                        tr td:first-child {{ }}
                                        tr td:nth-child(3), tr td:last-child {{ text-align:left; padding-left:10px; padding-right:10px; }}
                                    </style>
                                </head>
                                <body>
                                    <h3>{0}</h3>
                                    <h5>{1}</h5>
                                    <table style='table-layout:fixed;'>", title, DateTime.Now.ToString("u"));
                    started = true;
                }
                catch
                {
                    started = false;
                }
            }
        }

        /// <summary>
        /// Flushes the writer before closing the file; errors are swallowed and the fields are
        /// cleared.
        /// </summary>
        public void Dispose()
        {
            try { try { if (writer != null) { writer.Flush(); writer.Close(); writer.Dispose(); writer = null; } } catch { } } finally { writer = null; }
            try { try { if (fs != null) { fs.Flush(); fs.Close(); fs.Dispose(); } } catch { } } finally { fs = null; }
            data = null;
        }
    }
}
