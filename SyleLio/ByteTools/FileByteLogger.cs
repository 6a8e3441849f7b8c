/*
 * Records each written byte with its label and group in an array indexed by stream position, then
 * renders the array as an HTML table file. Start allocates the array for a maximum size and writes
 * the page header. LogEntry stores entries. Finish writes the rows and the closing tags. Dispose
 * closes the file. LogEntry and Finish do nothing unless Start has succeeded.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace ProtectorNet.ByteTools
{
    public class FileByteLogger : IByteLogger
    {
        /// <summary>
        /// Shared by all instances. The first constructor call fixes it, and the outDir given to
        /// later constructors is ignored.
        /// </summary>
        private static string outputDir;
        private static readonly object staticLockObject = new object();

        private readonly object localLockObject = new object();
        private Tuple<string, string, byte>[] data;
        private FileStream fs;
        private bool started;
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
                    if (!Directory.Exists(outputDir)) Directory.CreateDirectory(outputDir);
                }
            }
        }

        public void LogEntry(string label, string grouping, int startPos, params byte[] values)
        {
            if (!started) return;
            lock (localLockObject)
            {
                // Every start position plus length must fall below the maxSize given to Start, or
                // the array index throws. Logging the same position again replaces the earlier
                // entry.
                for (int i = startPos; i < startPos + values.Length; i++)
                    data[i] = new Tuple<string, string, byte>(label, grouping, values[i - startPos]);
            }
        }

        public void Finish()
        {
            if (!started) return;
            lock (localLockObject)
            {
                int firstAssigned = 0;
                // Finds the first and last recorded positions so that the table covers only the
                // written range. If nothing was recorded, both stay 0 and a single EMPTY row is
                // written.
                for (int i = 0; i < data.Length; i++)
                    if (data[i] is object)
                    {
                        firstAssigned = i;
                        break;
                    }

                int lastAssigned = 0;
                for (int i = data.Length - 1; i >= 0; i--)
                    if (data[i] is object)
                    {
                        lastAssigned = i;
                        break;
                    }

                for (int i = firstAssigned; i <= lastAssigned; i++)
                {
                    // Row columns are position, byte value, group and label. Positions inside the
                    // range that hold no entry are shown as EMPTY.
                    if (data[i] is object)
                        writer.WriteLine("<tr><td>{0}</td><td>{1}</td><th>{2}</th><td>{3}</td></tr>", i, data[i].Item3,
                            data[i].Item2, data[i].Item1);
                    else
                        writer.WriteLine("<tr><td>{0}</td><td>---</td><th>---</th><td>EMPTY</td></tr>", i);
                }

                writer.Write("</table>\r\n            </body>\r\n            </html>");

                // The writer is left open here. Dispose closes it.
                started = false;
            }
        }

        public void Start(string title, int maxSize)
        {
            // A second Start while logging is running is ignored, so the first title and size stay
            // in effect.
            if (started) return;
            lock (localLockObject)
            {
                try
                {
                    data = new Tuple<string, string, byte>[maxSize];
                    // The timestamp uses 24-hour HH, so runs twelve hours apart get distinct
                    // file names.
                    string filePath = outputDir + "\\\\" + title + "-" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss") +
                                      ".html";
                    if (writer != null) writer.Dispose();
                    // FileMode.Create replaces any existing file with the same name.
                    fs = new FileStream(filePath, FileMode.Create);
                    writer = new StreamWriter(fs);
                    // This is a composite format string: {0} is the title, {1} is the timestamp,
                    // and the doubled braces produce literal CSS braces.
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
                                    <table style='table-layout:fixed;'>", (object)title, (object)DateTime.Now.ToString("u"));
                    started = true;
                }
                catch
                {
                    // Any failure while opening the file leaves the logger inactive, so later
                    // LogEntry and Finish calls do nothing.
                    started = false;
                }
            }
        }

        /// <summary>
        /// Closes the writer first and then the file stream. Errors are swallowed, and each field
        /// is cleared even when closing fails.
        /// </summary>
        public void Dispose()
        {
            try
            {
                try
                {
                    if (writer != null)
                    {
                        writer.Flush();
                        writer.Close();
                        writer.Dispose();
                        writer = null;
                    }
                }
                catch
                {
                }
            }
            finally
            {
                writer = null;
            }

            try
            {
                try
                {
                    if (fs != null)
                    {
                        fs.Flush();
                        fs.Close();
                        fs.Dispose();
                    }
                }
                catch
                {
                }
            }
            finally
            {
                fs = null;
            }

            data = null;
        }
    }
}
