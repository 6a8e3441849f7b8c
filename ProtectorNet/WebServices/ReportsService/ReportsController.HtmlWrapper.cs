/*
 * Builds the HTML page shell that report output is placed into. One method assembles the document
 * in order: a head with the title and an embedded print-oriented stylesheet, a title block with
 * the product name, report name and the current time from the time provider, an optional
 * time-range line, and a report table holding a literal [[[CONTENT]]] token. This code never fills
 * that token, so it stays in the returned string.
 */
using System.Security.Claims;
using System.Text;
using System.Text.Json.Serialization;
using ProtectorNet.Auth.Abstract;
using ProtectorNet.Config.Abstract;
using ProtectorNet.DateHelpers;
using ProtectorNet.Db;
using ProtectorNet.Health.Abstract;
using ProtectorNet.Lang;
using ProtectorNet.Lockset.Schlage.Common;
using ProtectorNet.MultiTenant.Database;
using ProtectorNet.NCE;
using ProtectorNet.NCE.Expressions;
using ProtectorNet.Notifications.Abstract;
using ProtectorNet.StatusManager.Abstract;
using ProtectorNet.WebServices.ReportsService;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ProtectorNet.AdminActivity;
using ProtectorNet.RealTime;

namespace ProtectorNet.WebServices.ReportsService
{
    public partial class ReportsController : SydeRo
    {
        /// <summary>
        /// All three range parameters default to null, so callers that pass only a report name get
        /// a page without a time-range line.
        /// </summary>
        private string GetHTMLWrapper(string reportName, DateTime? startDate = null, DateTime? stopDate = null, TimeZoneInfo timeZone = null)
        {
            // This is an interpolated verbatim string, so every CSS brace is doubled to emit a
            // single brace, and only the product name, report name and run-on time are
            // substituted. The run-on time uses the parameterless DateTime ToString, so its format
            // follows the current culture. Odd rows get a grey background through nth-child(odd).
            StringBuilder html = new StringBuilder(
                $@"<!DOCTYPE html>
                                   <html>
                                   <head>
                                        <title>{Vendor.ProductName} {reportName}</title>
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
                                        <h1>{Vendor.ProductName} {reportName}</h1>
                                        <span><b>{Reporting.Content_RunOn}: </b>{_timeProvider.Now().ToString()}</span>
                                    </div>"
            );
            // The range line appears only when start, stop and zone are all supplied. For example,
            // a start date with a null stop date shows no range. The dates are printed as given
            // and not converted; the zone only adds its display name after them.
            if (startDate != null && stopDate != null && timeZone != null)
                html.Append($"<div class='timerange'>{startDate.Value} to {stopDate.Value} {timeZone.DisplayName}</div>");
            // This is appended after the optional range so the range sits between the title block
            // and the table, and it closes the body and html elements.
            html.Append(
                        @"
                          <table class='report-table'>
                          [[[CONTENT]]]
                          </table>
                          </body>
                          </html>"
            );
            // The result is a complete document except that the content token is still in place.
            return html.ToString();
        }
    }
}
