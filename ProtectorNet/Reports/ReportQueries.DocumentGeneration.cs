/*
 * Turns a sequence of records into a report in one of three forms: comma-separated bytes, an HTML
 * page string or PDF bytes. Each form takes a header array plus one string-returning expression
 * per column, and calls those expressions on every record in order. The CSV and HTML paths read
 * the records inside a read-uncommitted transaction scope. The PDF path builds one MigraDoc
 * document in stages, so the stages must run in this order: GeneratePDFHeader adds the section,
 * page header and a table with the heading row; GeneratePDFBody appends data rows to the
 * document's last table; GeneratePDFFooter adds page numbers; GeneratePDFStream renders the
 * document.
 */
using ProtectorNet.Config.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Lang;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Transactions;

namespace ProtectorNet.Reports
{
    public partial class ReportQueries : IReportQueries
    {
        /// <summary>
        /// Writes one header line and then one line per record, with cells taken from rowData in
        /// order. The columns array only feeds the header, so callers must pass one expression per
        /// column to keep lines aligned.
        /// </summary>
        public byte[] GenerateCSVContent<T>(IEnumerable<T> query, string[] columns, params System.Linq.Expressions.Expression<Func<T, string>>[] rowData)
        {
            // The query is enumerated inside this scope, so any source that joins the ambient
            // transaction reads at ReadUncommitted. If an exception escapes before Complete,
            // disposing the scope ends the transaction without completing it.
            using (var scope = new TransactionScope(TransactionScopeOption.Required,
                                                new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted }))
            {
                // Each expression is compiled once, up front. Slot i holds the delegate for
                // rowData[i] and is indexed by the same counter in the row loop.
                var compiledRowData = new Func<T, string>[rowData.Length];

                var i = 0;
                foreach (var rowDataOb in rowData)
                {
                    compiledRowData[i] = rowDataOb.Compile();
                    i++;
                }

                using (var stream = new MemoryStream())
                {
                    using (var writer = new StreamWriter(stream))
                    {
                        // Header names are joined as given, without quoting.
                        writer.WriteLine(string.Join(",", columns));
                        foreach (var record in query)
                        {
                            i = 0;
                            foreach (var rowDataOb in rowData)
                            {
                                var cell = compiledRowData[i](record);
                                // A null or empty cell writes nothing, but the separator below is
                                // still written, so the line keeps its column count.
                                if (!string.IsNullOrEmpty(cell))
                                {
                                    // A cell containing a comma, double quote or line break is
                                    // wrapped in double quotes, with inner quotes doubled. For
                                    // example, the cells "a", "b,c" and null produce the line
                                    // a,"b,c",
                                    if (cell.Contains(",") || cell.Contains("\"") || cell.Contains("\n") || cell.Contains("\r"))
                                        writer.Write("\"" + cell.Replace("\"", "\"\"") + "\"");
                                    else
                                        writer.Write(cell);
                                }
                                // A comma goes after every cell except the last.
                                if (i < (rowData.Length - 1))
                                    writer.Write(",");
                                i++;
                            }
                            writer.Write("\n");
                        }
                    }

                    // This runs only after the writer's using block has ended, and disposing the
                    // writer flushes its buffered text into the stream.
                    scope.Complete();

                    // MemoryStream.ToArray still returns the bytes after the writer has disposed
                    // the stream.
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Builds the header row and the data rows as HTML table rows, then puts them into the page
        /// from GetHTMLWrapper in place of its content marker.
        /// </summary>
        public string GenerateHtmlContent<T>(string reportName, DateTime? startDate, DateTime? stopDate, TimeZoneInfo timeZone, IEnumerable<T> query, string[] columns, params System.Linq.Expressions.Expression<Func<T, string>>[] rowData)
        {
            var html = GetHTMLWrapper(reportName, startDate, stopDate, timeZone);
            var builder = new StringBuilder();

            // Every header cell gets the 'left' class and is HTML-encoded.
            builder.Append("<tr class='header'>");
            foreach (var column in columns)
                builder.AppendFormat("<th class='left'>{0}</th>", WebUtility.HtmlEncode(column));
            builder.Append("</tr>");

            var compiledRowData = new Func<T, string>[rowData.Length];

            using (var scope = new TransactionScope(TransactionScopeOption.Required,
                                                new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted }))
            {
                var i = 0;
                foreach (var rowDataOb in rowData)
                {
                    compiledRowData[i] = rowDataOb.Compile();
                    i++;
                }

                // Each cell's text is HTML-encoded, so markup inside record values shows up as
                // text.
                foreach (var record in query)
                {
                    builder.Append("<tr>");
                    i = 0;
                    foreach (var rowDataOb in rowData)
                    {
                        builder.Append("<td>");
                        builder.Append(WebUtility.HtmlEncode(compiledRowData[i](record)));
                        builder.Append("</td>");
                        i++;
                    }
                    builder.Append("</tr>");
                }

                scope.Complete();

                // The marker is matched without regard to case, and every match is replaced with
                // the rows.
                return html.Replace("[[[CONTENT]]]", builder.ToString(), StringComparison.CurrentCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Builds a fresh document, runs the header, body and footer stages on it in that order,
        /// and returns the rendered PDF bytes.
        /// </summary>
        public byte[] GenerateTable<T>(string reportName, DateTime? startDate, DateTime? stopDate, TimeZoneInfo timeZone, IEnumerable<T> query, string[] columns, params System.Linq.Expressions.Expression<Func<T, string>>[] rowData)
        {
            var document = new Document();

            // The header must come first, because it creates the section and the table that the
            // body and footer find through LastTable and LastSection.
            GeneratePDFHeader(reportName, startDate, stopDate, timeZone, columns, ref document);
            this.GeneratePDFBody(query, ref document, rowData);
            GeneratePDFFooter(ref document);

            return GeneratePDFStream(document);
        }

        public void GeneratePDFHeader(string reportName, DateTime? startDate, DateTime? stopDate, TimeZoneInfo timeZone, string[] columns, ref Document document)
        {
            // Every style in the document is set to the Poppins font before any content is added,
            // so all paragraphs use that face.
            foreach (DocumentObject obj in document.Styles)
            {
                Style st = (Style)obj;
                st.Font.Name = "Poppins";
            }

            var section = document.AddSection();
            section.PageSetup.RightMargin = Unit.FromCentimeter(1);
            section.PageSetup.LeftMargin = Unit.FromCentimeter(1);
            // The 3.6 cm top margin keeps the table clear of the logo and title lines placed in
            // the page header.
            section.PageSetup.TopMargin = Unit.FromCentimeter(3.60);
            var header = section.Headers.Primary;
            var headerpath = Path.Combine(_pathLocator.PDFAssetPath, "PDF.png");
            // The logo is positioned against the page rather than the margins: 1 cm from the left,
            // 1.22 cm from the top, and 5 cm wide with its aspect ratio kept.
            Image image = header.AddImage(headerpath);
            image.LockAspectRatio = true;
            image.Width = Unit.FromCentimeter(5);
            image.RelativeHorizontal = RelativeHorizontal.Page;
            image.RelativeVertical = RelativeVertical.Page;
            image.Left = Unit.FromCentimeter(1);
            image.Top = Unit.FromCentimeter(1.22);


            var name = header.AddParagraph(ProtectorNet.Lang.Vendor.ProductName + " " + reportName);
            name.Format.Font.Bold = true;
            name.Format.Font.Size = Unit.FromPoint(12);
            name.AddLineBreak();
            name.Format.Alignment = ParagraphAlignment.Right;
            name.AddLineBreak();
            // DATE
            var date = header.AddParagraph(DateTime.Now.ToString());
            date.Format.Font.Bold = false;
            date.Format.Alignment = ParagraphAlignment.Right;
            date.Format.Font.Size = Unit.FromPoint(10);
            date.AddLineBreak();




            // The range line appears only when the start, stop and time zone are all given.
            if (startDate != null && stopDate != null && timeZone != null)
            {
                var date2 = header.AddParagraph("From " + startDate + " to " + stopDate + " " + timeZone.ToString());
                date2.Format.Font.Italic = true;
                date2.Format.Font.Size = Unit.FromPoint(8);
                date2.Format.Alignment = ParagraphAlignment.Right;
            }


            var table = section.AddTable();
            table.Borders.Width = 0.75;
            table.Borders.Color = Color.FromRgb(186, 186, 186);
            // w is an even share of the page width less the 1 cm left and right margins, and it is
            // used only when there is no Time column.
            var w = (document.DefaultPageSetup.PageWidth.Centimeter - 2) / columns.Length;

            //Time column size
            var timeColumnSize = 2.2;
            var remainingWidthMinusTimeColumn = document.DefaultPageSetup.PageWidth.Centimeter - 2 - timeColumnSize;

            var totalCustomWidthAmount = 0.0;

            var totalAdjustedColumnCount = 0;
            // Each weighted column adds its weight minus one to the divisor. Message adds 1.5;
            // Classification adds 1; Door, Floor, Value and Type add 0.5 each. A Time column takes
            // one slot out, because its width is fixed.
            foreach (var column in columns)
            {  //add up all the 'extra' columns
                if (column == "Message")
                {
                    totalCustomWidthAmount += 1.5;
                }
                if (column == "Door")
                {
                    totalCustomWidthAmount += 0.5;
                }
                if (column == "Floor")
                {
                    totalCustomWidthAmount += 0.5;
                }
                if (column == "Value")
                {
                    totalCustomWidthAmount += 0.5;
                }
                if (column == "Type")
                {
                    totalCustomWidthAmount += 0.5;
                }
                if (column == "Time")
                {
                    totalAdjustedColumnCount = 1;
                }
                if (column == "Classification")
                {
                    totalCustomWidthAmount += 1;
                }
            }

            // For example, on a 21 cm page with the columns Time, User and Message: 16.8 / (3 +
            // 1.5 - 1) = 4.8. Message then gets 12 cm, User 4.8 cm and Time 2.2 cm, which adds up
            // to the 19 cm between the margins.
            var divisionalSize = remainingWidthMinusTimeColumn / (columns.Length + (totalCustomWidthAmount - totalAdjustedColumnCount));
            var messageColumnSize = 2.5 * divisionalSize;
            var doorColumnSize = 1.5 * divisionalSize;
            var userColumnSize = 1.0 * divisionalSize;
            var typeColumnSize = 1.5 * divisionalSize;
            var valueColumnSize = 1.5 * divisionalSize;
            var classificationColumnSize = 2 * divisionalSize;

            var isTimeIncluded = false;

            foreach (var column in columns)
            {
                // Floor itself is sized at one share, and its extra 0.5 share goes to the User
                // column instead.
                if (column == "Floor")
                {
                    userColumnSize = 1.5 * divisionalSize;
                }

                if (column == "Time")
                {
                    isTimeIncluded = true;
                }
            }

            // Without a Time column, columns outside the named list get the even share w. The
            // named columns keep the sizes worked out above.
            if (!isTimeIncluded)
            {   //if this report does not contain time
                divisionalSize = w;
            }


            foreach (var column in columns)
            {
                //ADD COLUMNS
                var width = column == "Time" ? timeColumnSize :
                    column == "Message" ? messageColumnSize :
                    column == "Type" ? typeColumnSize :
                    column == "Value" ? valueColumnSize :
                    column == "Classification" ? classificationColumnSize :
                    column == "Door" ? doorColumnSize :
                    column == "User" ? userColumnSize :
                    divisionalSize;

                // The width is formatted into a centimetre string and parsed back into a Unit.
                var c = table.AddColumn(Unit.Parse(width.ToString(System.Globalization.CultureInfo.InvariantCulture) + "cm"));
            }

            //ADD HEADER

            var cellIndex = 0;
            // The heading row comes first in the table, and every cell is shaded with bold white
            // text. Cells are matched to names by position.
            var row = table.AddRow();
            foreach (var column in columns)
            {
                Cell cell = row.Cells[cellIndex];
                Paragraph p = cell.AddParagraph();
                p.AddFormattedText(column, TextFormat.Bold);
                p.Format.Font.Color = Colors.White;
                cell.Shading.Color = Color.FromRgb(35, 48, 102);
                cell.Format.Alignment = ParagraphAlignment.Center;
                cellIndex++;

            }

        }

        /// <summary>
        /// Adds one row per record to the table made by GeneratePDFHeader. Because row.Cells[i] is
        /// indexed by expression, rowData must not have more entries than the table has columns.
        /// </summary>
        public void GeneratePDFBody<T>(IEnumerable<T> query, ref Document document, params System.Linq.Expressions.Expression<Func<T, string>>[] rowData)
        {
            Table table = document.LastTable;
            bool isWhite = true;

            foreach (var record in query)
            {
                var row = table.AddRow();

                for (var i = 0; i < rowData.Length; i++)
                {
                    // A null result becomes an empty string, so the split below always has input.
                    var cell = rowData[i].Compile().Invoke(record) ?? "";
                    var cella = row.Cells[i];

                    // Text is split on "::" into separate paragraphs, and only the second piece is
                    // italic. For example, "Front Door::Lobby" shows "Front Door" in plain type
                    // and "Lobby" in italics, both at 8 pt.
                    var cellContent = cell.Split(new[] { "::" }, StringSplitOptions.None);

                    int counter = 0;
                    foreach (var chunk in cellContent)
                    {
                        if (counter == 1)
                        {
                            Paragraph p = cella.AddParagraph();
                            p.AddFormattedText(chunk, TextFormat.Italic);
                            p.Format.Font.Size = Unit.FromPoint(8);
                            p.AddLineBreak();
                        }
                        else
                        {
                            Paragraph p = cella.AddParagraph(chunk);
                            p.Format.Font.Size = Unit.FromPoint(8);
                        }
                        counter++;
                    }
                }

                // Rows alternate in shade, starting with the grey one for the first data row. The
                // shading is set on the whole row.
                if (isWhite)
                {
                    foreach (DocumentObject cell in row.Cells)
                    {
                        Cell last = (Cell)cell;
                        row.Shading.Color = Color.FromRgb(217, 217, 217);
                    }
                }
                else
                {
                    foreach (DocumentObject cell in row.Cells)
                    {
                        Cell last = (Cell)cell;
                        row.Shading.Color = Colors.White;
                    }
                }

                isWhite = !isWhite;
            }
        }

        /// <summary>
        /// Centres the table's rows on the page and puts a centred page-number field in the footer
        /// of the last section.
        /// </summary>
        public void GeneratePDFFooter(ref Document document)
        {
            Table table = document.LastTable;
            Section section = document.LastSection;

            table.Rows.Alignment = RowAlignment.Center;

            var footer = section.Footers.Primary;
            var paragraph = footer.AddParagraph();
            paragraph.AddPageField();
            footer.Format.Alignment = ParagraphAlignment.Center;
        }
        /// <summary>
        /// Lays out the finished document with PdfSharp's renderer and returns the PDF file as a
        /// byte array.
        /// </summary>
        public byte[] GeneratePDFStream(Document document)
        {

            using (MemoryStream ms = new MemoryStream())
            {
                PdfDocumentRenderer renderer = new PdfDocumentRenderer();

                renderer.Document = document;

                renderer.RenderDocument();

                renderer.PdfDocument.Save(ms);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Returns a complete HTML page with inline styles, a title block and the run time from
        /// _timeProvider. Its table body is the literal marker [[[CONTENT]]], which
        /// GenerateHtmlContent replaces.
        /// </summary>
        private string GetHTMLWrapper(string reportName, DateTime? startDate = null, DateTime? stopDate = null, TimeZoneInfo timeZone = null)
        {
            // The report name is encoded before it is put into both the title and the heading. The
            // product name and the run-on label are inserted as they are.
            reportName = WebUtility.HtmlEncode(reportName);
            var builder = new StringBuilder($@"<!DOCTYPE html>
                                    <html>
                                    <head>
                                        <title>{ProtectorNet.Lang.Vendor.ProductName} {reportName}</title>
        <style>
            body {{ width: 100%; font-size: 10pt; margin: 0; padding: 0; font-family: Arial; font-size: 8pt; }}
            h1 {{ margin-bottom: 5px; text-align: right; font-size: 10pt; padding-right: 0; }}
            div.title {{ clear: both; padding-left: 5px; text-align: right; margin-right: 10px; margin-bottom: 10px; }}
            div.timerange {{ margin-bottom: 2px; text-align: right; padding-right: 10px; font-weight: bold; font-style: italic; }}

            table.report-table {{ border-spacing: 0; width: 100%; float: left; margin: 0; padding: 0 5px 0 5px; }}
                table.report-table td, table.report-table th {{ padding:5px 10px 5px 10px; }}
                table.report-table td.left, table.report-table th.left {{ text-align:left;}}
                table.report-table td.right, table.report-table th.right {{ text-align:right;}}
                table.report-table td.center, table.report-table th.center {{ text-align:center;}}

                table.report-table tr.header {{  }}

                    table.report-table tr.header th {{ background: #162d67 !important; color: #fff  !important; font-weight: 300; }}

                table.report-table tr.sub-header {{  }}

                table.report-table tr.sub-header td {{ background:#27407d !important; color:#fff !important; }}

                table.report-table tr.footer {{ }}

                    table.report-table tr.footer td {{ font-weight: 300; background: #031032 !important; color: #fff !important;  }}

                table.report-table tr.sub-footer {{  }}

                    table.report-table tr.sub-footer td {{ background: #9dbbbc !important; font-weight: bold; }}

                table.report-table tr th {{ background: #666; }}

                table.report-table tr {{ }}

                    table.report-table tr td {{ }}

                    table.report-table tr:nth-child(odd) {{ }}

                        table.report-table tr:nth-child(odd) td {{ background: #eee; }}

            @media print {{
                body {{ font-size: 10pt; }}
                @page {{ size: landscape; }}
            }}
        </style>
                                    </head>
                                    <body>
                                    <div class='title'>
                                        <h1>{ProtectorNet.Lang.Vendor.ProductName} {reportName}</h1>
                                        <span><b>{Lang.Reporting.Content_RunOn}: </b>{_timeProvider.Now().ToString()}</span>
                                    </div>");

            // As in the PDF header, the range line is added only when the start, stop and zone are
            // all present. Here it uses the zone's DisplayName.
            if (startDate != null && stopDate != null && timeZone != null)
                builder.Append($"<div class='timerange'>{startDate.Value} to {stopDate.Value} {timeZone.DisplayName}</div>");
            builder.Append(@"
                            <table class='report-table'>
                            [[[CONTENT]]]
                            </table>
                            </body>
                            </html>");
            return builder.ToString();
        }

        /// <summary>
        /// Returns the image bytes as base64 text behind a "base64:" prefix, which is the form
        /// MigraDoc accepts as an image source for in-memory images.
        /// </summary>
        private static string FilenameFromByteArray(byte[] image)
        {
            return "base64:" + Convert.ToBase64String(image);
        }

        /// <summary>
        /// Reads an embedded resource of this assembly into a byte array sized from the stream's
        /// length.
        /// </summary>
        private static byte[] LoadImage(string name)
        {
            var assembly = Assembly.GetExecutingAssembly();
            using (var ressourceStream = assembly.GetManifestResourceStream(name))
            {
                // An unknown resource name produces a null stream, which is turned into an
                // ArgumentException that names the resource.
                if (ressourceStream == null)
                    throw new ArgumentException("No resource with name " + name);

                var bytecount = (int)ressourceStream.Length;
                var buf = new byte[bytecount];
                ressourceStream.Read(buf, 0, bytecount);
                return buf;
            }
        }
    }
}
