/*
 * Builds report sections into a StackLayout supplied by the caller, using JSON rows. CreateTable
 * turns the rows into an HTML table through BindTable and wraps it in a page that links an
 * external stylesheet and jQuery scripts. It then appends a header label and a WebView showing
 * that page. If that throws, CreateEmptyTable appends the header with a gray message instead. Both
 * return the same container they were given, so repeated calls stack several reports in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace ZalriTix.Helpers
{
    public class ReportBuilder
    {
        /// <summary>
        /// Supplies IsNumerOrDecimal, which decides which body cells get the int class.
        /// </summary>
        private readonly CommonFunctions commFunction;
        public ReportBuilder()
        {
            commFunction = new CommonFunctions();
        }
        /// <summary>
        /// BindTable swallows its own errors and returns an empty or partial string for empty, null
        /// or malformed data, so such data still yields a header and a blank WebView here. The
        /// catch below handles only exceptions from building the views themselves.
        /// </summary>
        public StackLayout CreateTable(string strHeader, JToken TableData, StackLayout stReportContainer)
        {
            try
            {
                WebView wvBlank = new WebView();
                wvBlank.HorizontalOptions = LayoutOptions.FillAndExpand;
                wvBlank.VerticalOptions = LayoutOptions.FillAndExpand;
                HtmlWebViewSource objHTMLViewSource = new HtmlWebViewSource();
                string strHTMLContent = "<html><head>";
                strHTMLContent += "<link href='https://assets.example/styles-new/NewReportsv2_20180818173207.css' rel='stylesheet'>";
                strHTMLContent += "<script src='https://assets.example/scripts-new/jquery-2.1.0_20180818173207.js' type='text/javascript'></script>";
                strHTMLContent += "<script src='https://assets.example/scripts-new/tableHeadFixer_20180818173207.js' type='text/javascript'></script>";
                strHTMLContent += "<script type='text/javascript'>";
                // When the page loads, the header-fixer plugin is applied to the element with id
                // tblTableContent, which is the id BindTable writes on its table.
                strHTMLContent += "$(document).ready(function() { $('#tblTableContent').tableHeadFixer({ 'left': 0 });});";
                strHTMLContent += "</script>";
                strHTMLContent += "</head>";
                strHTMLContent += "<body>";
                strHTMLContent += "<div class='report-table' id='gridContainer' style='overflow: auto;'>";
                // Inserted without further escaping because BindTable already HTML-encodes every
                // header and cell.
                strHTMLContent += BindTable(TableData);
                strHTMLContent += "</div>";
                strHTMLContent += "</body></html>";
                objHTMLViewSource.Html = strHTMLContent;
                wvBlank.Source = objHTMLViewSource;

                StackLayout st = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Padding = new Thickness(5)
                };

                Label lblTableHeadet = new Label
                {
                    Text = strHeader,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 18,
                    LineBreakMode = LineBreakMode.WordWrap
                };

                st.Children.Add(lblTableHeadet);
                // The header sits in its own centered StackLayout, added before the WebView so it
                // appears above the table.
                stReportContainer.Children.Add(st);
                stReportContainer.Children.Add(wvBlank);
            }
            catch (Exception)
            {
                return CreateEmptyTable(strHeader, "We found no data matching your query.", stReportContainer);
            }

            return stReportContainer;
        }

        /// <summary>
        /// Columns come only from the first row's properties, and extra keys in later rows are
        /// ignored. Example: rows {"A":1,"B":"x"} and {"B":"y","A":2} give headers A and B and
        /// cells 1,x then 2,y. A key missing from a later row makes the lookup null, so ToString
        /// throws, and the catch returns the markup built up to that point.
        /// </summary>
        public string BindTable(JToken objRecDetails)
        {
            StringBuilder strBuilder = new StringBuilder("");
            try
            {
                // For an empty array, no markup is appended and the result is an empty string.
                // First() throws when the first children are not JSON objects, which also ends in
                // the catch.
                if (objRecDetails.Count() > 0)
                {
                    JObject strItem = objRecDetails.Children<JObject>().First();
                    List<string> lstKeys = new List<string>();

                    strBuilder.Append("<table name='tblTableContent' id='tblTableContent'>");
                    strBuilder.Append("<thead>");
                    strBuilder.Append("<tr>");
                    foreach (JProperty key in strItem.Properties())
                    {
                        strBuilder.Append("<th>" + WebUtility.HtmlEncode(key.Name) + "</th>");
                        lstKeys.Add(key.Name);
                    }
                    strBuilder.Append("</tr>");
                    strBuilder.Append("</thead>");


                    strBuilder.Append("<tbody>");
                    for (int i = 0; i < objRecDetails.Count(); i++)
                    {
                        strBuilder.Append("<tr>");
                        // Cells follow the header key order rather than each row's own property
                        // order, so columns stay aligned.
                        foreach (string strKey in lstKeys)
                        {
                            // Tests the token's text, so the string "12.5" and the number 12.5 are
                            // classed alike.
                            if (commFunction.IsNumerOrDecimal(objRecDetails[i][strKey].ToString()))
                            {
                                strBuilder.Append("<td class='int'>" + WebUtility.HtmlEncode(objRecDetails[i][strKey].ToString()) + "</td>");
                            }
                            else
                            {
                                strBuilder.Append("<td>" + WebUtility.HtmlEncode(objRecDetails[i][strKey].ToString()) + "</td>");
                            }
                        }
                        strBuilder.Append("</tr>");
                    }
                    strBuilder.Append("</tbody>");

                    strBuilder.Append("</table>");
                }
            }
            catch (Exception)
            {
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Appends a header and a gray message to the container. Because st is added only at the
        /// end, a failure while building the labels returns the container unchanged.
        /// </summary>
        public StackLayout CreateEmptyTable(string strHeader, string strEmptyMessage, StackLayout stReportContainer)
        {
            try
            {
                StackLayout st = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),
                };

                Label lblTableHeadet = new Label
                {
                    Text = strHeader,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    FontSize = 18,
                    LineBreakMode = LineBreakMode.WordWrap
                };

                st.Children.Add(lblTableHeadet);

                Label lblMessage = new Label
                {
                    Text = strEmptyMessage,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 18,
                    TextColor = Color.Gray
                };

                st.Children.Add(lblMessage);

                stReportContainer.Children.Add(st);
            }
            catch (Exception)
            {

            }
            return stReportContainer;
        }
    }
}
