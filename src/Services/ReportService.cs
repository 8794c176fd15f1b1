/*
 * Sends report and workflow queries to a remote API and hands back its answers. Every public
 * method follows the same sequence. It builds a JSON body whose string fields pass through Text,
 * so nulls become empty strings. It then appends a key computed by the shared Cryptography
 * instance from the lowercased username, and POSTs the body with a fresh HttpClient to LiveAPIURL
 * plus a fixed endpoint name. Methods returning string pass the server's JSON-encoded text back as
 * plain text and use the literal "error" for any failure. The three list methods decode that text
 * a second time into model lists and use null for failure. No exception escapes any method.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ZalriTix.Helpers;
using ZalriTix.Interfaces;
using ZalriTix.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalriTix.Services
{
    /// <summary>
    /// The only state shared between calls is the cryptographer field; every call creates and
    /// disposes its own HttpClient, so the methods do not depend on one another or on call order.
    /// </summary>
    public class ReportService : IReportService
    {
        private readonly Cryptography cryptographer;
        public ReportService()
        {
            // Created once per service instance; the key field of every request comes from this
            // object.
            cryptographer = new Cryptography();
        }

        /// <summary>
        /// Turns a null argument into an empty JSON string so each field is always present in the
        /// body as a string. For example, a null strClient is sent as "client": "" rather than as a
        /// JSON null.
        /// </summary>
        private static JValue Text(string value)
        {
            return new JValue(value ?? string.Empty);
        }

        /// <summary>
        /// Requests the report list for one user and client. It resolves to the server's decoded
        /// text on a success status. It resolves to "error" on a non-success status, a malformed
        /// URI, a null username or any other exception, so callers must check for that sentinel
        /// before using the result.
        /// </summary>
        public async Task<string> GetReportList(string strClient, string strUsername)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    // The endpoint name is appended with no separator, so LiveAPIURL must end in a
                    // slash. If App.Appconfig is null, the concatenation yields only the relative
                    // path, which new Uri below rejects with a UriFormatException that the catch
                    // turns into "error".
                    string uri = App.Appconfig?.LiveAPIURL + "getreports/";

                    // The username is lowercased here and again for the key, so both carry the
                    // same value however the caller capitalised it; JObject keeps insertion order,
                    // so fields serialize in the order written.
                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) }
                    };
                    // This line dereferences strUsername without the ?. used above, so a null
                    // username throws here before any request is sent and the method returns
                    // "error". The key is added last, after the other fields.
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    // A non-success status still returns a response instead of throwing, which is
                    // why the status check below is needed; connection failures and timeouts do
                    // throw and reach the catch.
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        // The server is expected to send a JSON string literal, which
                        // deserializing to dynamic unwraps: a body of "abc" in quotes becomes the
                        // text abc. The dynamic value is converted to string at runtime on return,
                        // and a body that cannot convert throws into the catch.
                        return JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    }
                    else
                        return "error";
                }
            }
            catch (Exception)
            {
                // Swallows every exception, including deserialization and runtime binding
                // failures, so the caller gets only the "error" text and no detail of the cause.
                return "error";
            }
        }

        /// <summary>
        /// Posts user, client and report_id to GetSearchField/ and returns the decoded text or
        /// "error" exactly as GetReportList does; the mixed-case endpoint name is appended
        /// verbatim.
        /// </summary>
        public async Task<string> GetSearchField(string strClient, string strUsername, string strReportID)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string uri = App.Appconfig?.LiveAPIURL + "GetSearchField/";

                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) },
                        { "report_id", Text(strReportID) }
                    };
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    }
                    else
                        return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }

        /// <summary>
        /// Requests one report's rows filtered by a single field, operator and value, with
        /// strDateFormat forwarded as dateformat. An absent filter is not omitted: null parts
        /// arrive as three empty strings through Text.
        /// </summary>
        public async Task<string> GetTableReport(string strClient, string strUsername, string strReportID, string strField, string strOperator, string strValue,string strDateFormat)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string uri = App.Appconfig?.LiveAPIURL + "GetTableReport/";

                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) },
                        { "report_id", Text(strReportID) },
                        { "f_field", Text(strField) },
                        { "f_operator", Text(strOperator) },
                        { "f_value", Text(strValue) },
                        { "dateformat", Text(strDateFormat) }
                    };
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    }
                    else
                        return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }

        /// <summary>
        /// Sends the same filter set as GetTableReport plus report_name to GetCreatedExcelURL/. It
        /// returns the decoded text unchanged on success; nothing here checks that the text is a
        /// URL.
        /// </summary>
        public async Task<string> GetExcelFileURLForDownload(string strClient, string strUsername, string strReportID, string strField, string strOperator, string strValue, string strRptName, string strDateFormat)
        {

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string uri = App.Appconfig?.LiveAPIURL + "GetCreatedExcelURL/";

                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) },
                        { "report_id", Text(strReportID) },
                        { "f_field", Text(strField) },
                        { "f_operator", Text(strOperator) },
                        { "f_value", Text(strValue) },
                        { "report_name", Text(strRptName) },
                        { "dateformat", Text(strDateFormat) }
                    };
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    }
                    else
                        return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }

        /// <summary>
        /// Fetches workflows as ReportRecordsList items. Unlike the string methods, failure is
        /// signalled by null, while a server answer of an empty array yields an empty list, so
        /// callers can tell an empty result from a failed call.
        /// </summary>
        public async Task<List<ReportRecordsList>> GetWorklowsList(string strClient, string strUsername)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string uri = App.Appconfig?.LiveAPIURL + "getworkflowslist/";

                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) }
                    };
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        // First pass: the body is JSON whose value is itself JSON text, so this
                        // yields the inner string.
                        var result =
                            JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                        // Second pass: because result is dynamic, the overload is picked at
                        // runtime and only works when result is a string; anything else throws and
                        // the method returns null. Example: a quoted body holding [{...}] decodes
                        // first to the text [{...}] and then to a one-item list.
                        // NullValueHandling.Ignore leaves properties at their defaults where the
                        // JSON has null.
                        var lst = JsonConvert.DeserializeObject<List<ReportRecordsList>>(result,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        return lst;
                    }
                    else
                        return null;
                }
            }
            catch (Exception)
            {
                // Any exception, including a body that is not double-encoded, ends here and yields
                // null, the same value as a non-success status.
                return null;
            }
        }


        /// <summary>
        /// Lists records for one workflow, sending workflow alongside user and client. It decodes
        /// the reply into ReportRecordsIDList items with the same two-pass decoding and
        /// null-on-failure rule as GetWorklowsList.
        /// </summary>
        public async Task<List<ReportRecordsIDList>> GetRecordsByWorkflow(string strClient, string strUsername, string strWorkflow)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string uri = App.Appconfig?.LiveAPIURL + "getrecordslistbyworkflow/";

                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) },
                        { "workflow", Text(strWorkflow) }
                    };
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        var result =
                            JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                        var lst = JsonConvert.DeserializeObject<List<ReportRecordsIDList>>(result,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        return lst;
                    }
                    else
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Posts to getuserslist/ with the workflow filter and returns ReportUsersList items; a
        /// null list means either a non-success status or an exception.
        /// </summary>
        public async Task<List<ReportUsersList>> GetUsersByWorkflow(string strClient, string strUsername, string strWorkflow)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string uri = App.Appconfig?.LiveAPIURL + "getuserslist/";

                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) },
                        { "workflow", Text(strWorkflow) }
                    };
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        var result =
                            JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                        var lst = JsonConvert.DeserializeObject<List<ReportUsersList>>(result,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        return lst;
                    }
                    else
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Requests an approver performance report for a workflow between strStartDate and
        /// strEndDate. Dates and the share flag are forwarded as raw strings, so their format must
        /// be what the server accepts; nothing here parses or validates them.
        /// </summary>
        public async Task<string> GetApproverPerformanceReport(string strClient, string strUsername, string strWorkflow, string strStartDate, string strEndDate, string strShareFlag)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string uri = App.Appconfig?.LiveAPIURL + "getapproverperformancereport/";

                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) },
                        { "workflow", Text(strWorkflow) },
                        { "startdate", Text(strStartDate) },
                        { "enddate", Text(strEndDate) },
                        { "share", Text(strShareFlag) }
                    };
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    }
                    else
                        return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }

        /// <summary>
        /// Same body shape as GetApproverPerformanceReport: six named fields plus key. Only the
        /// endpoint differs, and results and the "error" sentinel are handled identically.
        /// </summary>
        public async Task<string> GetCurrentStatusReport(string strClient, string strUsername, string strWorkflow, string strStartDate, string strEndDate, string strShareFlag)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string uri = App.Appconfig?.LiveAPIURL + "getcurrentstatusreport/";

                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) },
                        { "workflow", Text(strWorkflow) },
                        { "startdate", Text(strStartDate) },
                        { "enddate", Text(strEndDate) },
                        { "share", Text(strShareFlag) }
                    };
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    }
                    else
                        return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }

        /// <summary>
        /// Differs from the other date-range reports only in posting to getcompletedrequestreport/;
        /// an end date earlier than the start date is passed through unchanged for the server to
        /// handle.
        /// </summary>
        public async Task<string> GetCompletedRequestReport(string strClient, string strUsername, string strWorkflow, string strStartDate, string strEndDate, string strShareFlag)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string uri = App.Appconfig?.LiveAPIURL + "getcompletedrequestreport/";

                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) },
                        { "workflow", Text(strWorkflow) },
                        { "startdate", Text(strStartDate) },
                        { "enddate", Text(strEndDate) },
                        { "share", Text(strShareFlag) }
                    };
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    }
                    else
                        return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }

        /// <summary>
        /// Fourth date-range report, posted to getworkflowperformancereport/ with the same
        /// workflow, startdate, enddate and share fields.
        /// </summary>
        public async Task<string> GetWorkflowPerformanceReport(string strClient, string strUsername, string strWorkflow, string strStartDate, string strEndDate, string strShareFlag)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string uri = App.Appconfig?.LiveAPIURL + "getworkflowperformancereport/";

                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) },
                        { "workflow", Text(strWorkflow) },
                        { "startdate", Text(strStartDate) },
                        { "enddate", Text(strEndDate) },
                        { "share", Text(strShareFlag) }
                    };
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    }
                    else
                        return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }

        /// <summary>
        /// Requests a report for a single record, selected by workflow and recordid instead of a
        /// date range; the share flag is still sent.
        /// </summary>
        public async Task<string> GetAuditTrialReport(string strClient, string strUsername, string strWorkflow, string strRecID, string strShareFlag)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string uri = App.Appconfig?.LiveAPIURL + "getaudittrialreport/";

                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) },
                        { "workflow", Text(strWorkflow) },
                        { "recordid", Text(strRecID) },
                        { "share", Text(strShareFlag) }
                    };
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    }
                    else
                        return "error";
                }
            }
            catch (Exception)
            {
                return "error";
            }
        }

        /// <summary>
        /// Extends the date-range body with pendinguser, sent as an empty string when
        /// strPendingUser is null, and posts it to getpendingrequestreport/.
        /// </summary>
        public async Task<string> GetPendingRequestReport(string strClient, string strUsername, string strWorkflow, string strStartDate, string strEndDate, string strShareFlag, string strPendingUser)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("accept", "application/json");
                    string uri = App.Appconfig?.LiveAPIURL + "getpendingrequestreport/";

                    JObject oJsonObject = new JObject
                    {
                        { "username", Text(strUsername?.ToLower()) },
                        { "client", Text(strClient) },
                        { "workflow", Text(strWorkflow) },
                        { "startdate", Text(strStartDate) },
                        { "enddate", Text(strEndDate) },
                        { "share", Text(strShareFlag) },
                        { "pendinguser", Text(strPendingUser) }
                    };
                    oJsonObject.Add("key", cryptographer.Encrypt(strUsername.ToLower(), Config.API));
                    StringContent queryString = new StringContent(oJsonObject.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(new Uri(uri), queryString);
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync());
                    }
                    else
                        return "error";
                }
            }
            catch (Exception)
            {
                // As in every string-returning method here, a thrown exception and a non-success
                // status both produce "error", so the caller cannot tell them apart.
                return "error";
            }
        }
    }
}
