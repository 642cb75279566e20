/*
 * Base class that sends commands to a local HTTP service and reads and edits INI files for its
 * subclasses. cfos_webserver posts a command to a fixed localhost address and leaves three
 * instance fields behind: the escaped URL, the HTML-decoded reply and a status word. Subclasses
 * then parse those fields. Each call overwrites the fields, so a subclass must read them before it
 * sends the next command. The INI helpers read the whole file and scan it line by line while
 * tracking whether the current section matches, then either return the matched lines or rewrite
 * the whole file. cfos_log turns the last request state into an XML file in the temp folder.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Xml.Linq;
using Microsoft.Win32;

namespace cfos_obj
{
    public class cfos
    {
        public static readonly string cTX = "tx";
        public static readonly string cRX = "rx";
        public static readonly string cType_PROG = "prog";
        public static readonly string cType_L7PROT = "l7-prot";
        public static readonly string cType_GAMES = "Games";
        public static readonly string cType_FILE_SHARING = "File Sharing";
        public static readonly string cType_OTHER = "Other";
        public static readonly string cType_MISC_HIGH = "Misc_High";
        public static readonly string cType_MULTIMEDIA = "Multimedia";
        public static readonly string cType_VOICE = "Voice over IP";
        public static readonly string cLevel_HIGHERPROGS = "higherprogs";
        public static readonly string cLevel_HIGHPROGS = "highprogs";
        public static readonly string cLevel_NORMALPROGS = "normalprogs";
        public static readonly string cLevel_LOWPROGS = "lowprogs";
        public static readonly string cLevel_LOWESTPROGS = "lowestprogs";

        /// <summary>
        /// Escaped URL of the most recent request; it is reset to empty at the start of every
        /// cfos_webserver call.
        /// </summary>
        protected string sRequestData = "";
        /// <summary>
        /// HTML-decoded body of the most recent reply. It stays empty when the request fails, and
        /// an empty string splits into one empty line that matches no setting name, so the subclass
        /// parsers then leave their properties unchanged.
        /// </summary>
        protected string sResponseData = "";

        /// <summary>
        /// Outcome of the last request: "OK" on success, the WebExceptionStatus name on a web
        /// error, or empty when the status is not one the switch lists. It is written into the log
        /// XML without escaping.
        /// </summary>
        string sWebException = "";

        public cfos()
        {
            sRequestData = "";
            sResponseData = "";
        }
        /// <summary>
        /// Sends sConnectString as a command path and stores the reply in sResponseData. The whole
        /// URL is escaped, so spaces in the command become %20: "spd?gset shape 1 -save" goes out
        /// as "spd?gset%20shape%201%20-save" after the base path. Only WebException is caught, and
        /// the method returns true in every case that does not throw, so success must be judged
        /// from sResponseData or sWebException.
        /// </summary>
        protected bool cfos_webserver(string sConnectString)
        {
            sRequestData = "";
            sResponseData = "";
            sRequestData = Uri.EscapeUriString(
                        "http://localhost:1487/cfosspeed/" + sConnectString);
            sWebException = "";

            try
            {
                WebRequest req;
                req = WebRequest.Create(sRequestData);
                // Timeout is in milliseconds, so the service has half a second to answer before a
                // WebException with status Timeout is raised.
                req.Timeout = 500;
                req.Method = "POST";
                String postData = "";
                // The body is empty, so ContentLength is 0 and the command travels only in the
                // URL.
                byte[] sentData = Encoding.UTF8.GetBytes(postData);
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = sentData.Length;
                Stream sendStream = req.GetRequestStream();
                sendStream.Write(sentData, 0, sentData.Length);
                sendStream.Close();
                string recvdata;
                using (WebResponse res = req.GetResponse())
                {
                    Stream ReceiveStream = res.GetResponseStream();
                    StreamReader sr = new StreamReader(ReceiveStream);
                    recvdata = sr.ReadToEnd();
                    sr.Close();
                    ReceiveStream.Close();
                    res.Close();
                }
                // Entities such as &amp; in the reply are turned back into plain characters before
                // the subclasses search it for setting names.
                sResponseData = WebUtility.HtmlDecode(recvdata);
                sWebException = "OK";

                recvdata = "";
            }
            catch (System.Net.WebException ewe)
            {
                // Closing the error response releases its connection. A failure with no response,
                // such as a connect failure, has nothing to close.
                if (ewe.Response != null)
                    ewe.Response.Close();
                // Maps the status to its name for the log. Statuses not listed fall to default and
                // leave sWebException empty.
                switch (ewe.Status)
                {
                    case WebExceptionStatus.CacheEntryNotFound:
                        sWebException = "CacheEntryNotFound";
                        break;
                    case WebExceptionStatus.ConnectFailure:
                        sWebException = "ConnectFailure";
                        break;
                    case WebExceptionStatus.ConnectionClosed:
                        sWebException = "ConnectionClosed";
                        break;
                    case WebExceptionStatus.KeepAliveFailure:
                        sWebException = "KeepAliveFailure";
                        break;
                    case WebExceptionStatus.MessageLengthLimitExceeded:
                        sWebException = "MessageLengthLimitExceeded";
                        break;
                    case WebExceptionStatus.NameResolutionFailure:
                        sWebException = "NameResolutionFailure";
                        break;
                    case WebExceptionStatus.Pending:
                        sWebException = "Pending";
                        break;
                    case WebExceptionStatus.PipelineFailure:
                        sWebException = "PipelineFailure";
                        break;
                    case WebExceptionStatus.ProtocolError:
                        sWebException = "ProtocolError";
                        break;
                    case WebExceptionStatus.ProxyNameResolutionFailure:
                        sWebException = "ProxyNameResolutionFailure";
                        break;
                    case WebExceptionStatus.ReceiveFailure:
                        sWebException = "ReceiveFailure";
                        break;
                    case WebExceptionStatus.RequestCanceled:
                        sWebException = "RequestCanceled";
                        break;
                    case WebExceptionStatus.RequestProhibitedByCachePolicy:
                        sWebException = "RequestProhibitedByCachePolicy";
                        break;
                    case WebExceptionStatus.RequestProhibitedByProxy:
                        sWebException = "RequestProhibitedByProxy";
                        break;
                    case WebExceptionStatus.SecureChannelFailure:
                        sWebException = "SecureChannelFailure";
                        break;
                    case WebExceptionStatus.SendFailure:
                        sWebException = "SendFailure";
                        break;
                    case WebExceptionStatus.ServerProtocolViolation:
                        sWebException = "ServerProtocolViolation";
                        break;
                    case WebExceptionStatus.Success:
                        sWebException = "Success";
                        break;
                    case WebExceptionStatus.Timeout:
                        sWebException = "Timeout";
                        break;
                    case WebExceptionStatus.TrustFailure:
                        sWebException = "TrustFailure";
                        break;
                    case WebExceptionStatus.UnknownError:
                        sWebException = "UnknownError";
                        break;
                    default:
                        break;
                }
            }
            cfos_log();
            return true;
        }

        /// <summary>
        /// Serializes t with the data-contract JSON serializer into memory and decodes the bytes as
        /// UTF-8, the encoding that serializer writes by default. T must be serializable by
        /// DataContractJsonSerializer, or WriteObject throws.
        /// </summary>
        protected static string JsonSerializer<T>(T t)
        {
            DataContractJsonSerializer ds = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream();
            ds.WriteObject(ms, t);
            string jsonString = Encoding.UTF8.GetString(ms.ToArray());
            ms.Close();
            return jsonString;
        }

        /// <summary>
        /// JSON Deserialize
        /// </summary>
        protected static T JsonDeserialize<T>(string jsonString)
        {
            // Reverse of JsonSerializer: the string is encoded to UTF-8 bytes and read back as T.
            // Malformed JSON, or JSON that does not fit T, makes ReadObject throw a
            // SerializationException.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(jsonString));
            return (T)ser.ReadObject(ms);
        }
        /// <summary>
        /// Returns the value part of every key=value line inside section sSection, in file order. A
        /// header is a line whose first character is "[" and whose first "]" is its last character;
        /// its name is compared without brackets, ignoring case. Nothing is trimmed, so " [iplist]"
        /// with a leading space is not a header. A line is an entry when "=" appears after position
        /// 0. The value is everything after the first "=", so "a=b=c" yields "b=c" and "a = b"
        /// yields " b".
        /// </summary>
        protected List<String> getKeyEX(String sSection, String sKey, String sPath)
        {

            List<String> listValue = new List<string>(); ;
            // The last four characters, upper-cased, must contain ".INI", so the path must end in
            // .ini in any case; a missing or other file yields an empty list.
            if (File.Exists(sPath) && sPath.Substring(sPath.Length - 4).ToUpperInvariant().IndexOf(".INI", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                String[] list;
                bool bSection = false;
                list = File.ReadAllLines(sPath);
                listValue.Clear();
                for (int line_count = 0; line_count < list.Length; line_count++)
                {
                    // Each header line resets the flag, so entries are taken only up to the next
                    // header. If the same section appears twice, both blocks contribute.
                    if (list[line_count].IndexOf("[", StringComparison.InvariantCultureIgnoreCase) == 0
                            && list[line_count].IndexOf("]", StringComparison.InvariantCultureIgnoreCase) == list[line_count].Length - 1)
                    {
                        if (String.Compare(list[line_count].Replace("[", "").Replace("]", ""), sSection, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            bSection = true;
                        }
                        else
                            bSection = false;
                    }
                    if (bSection == true && list[line_count].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) > 0)
                    {
                        listValue.Add(list[line_count].Substring(list[line_count].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) + 1));
                    }
                }
                return listValue;
            }
            listValue.Clear();
            return listValue;
        }
        /// <summary>
        /// Scans the file exactly as getKeyEX does and returns the same list of value parts.
        /// </summary>
        protected List<String> getKeyValueEX(String sSection, String sKey, String sPath)
        {

            List<String> listValue = new List<string>(); ;
            if (File.Exists(sPath) && sPath.Substring(sPath.Length - 4).ToUpperInvariant().IndexOf(".INI", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                String[] list;
                bool bSection = false;
                list = File.ReadAllLines(sPath);
                listValue.Clear();
                for (int line_count = 0; line_count < list.Length; line_count++)
                {
                    if (list[line_count].IndexOf("[", StringComparison.InvariantCultureIgnoreCase) == 0
                            && list[line_count].IndexOf("]", StringComparison.InvariantCultureIgnoreCase) == list[line_count].Length - 1)
                    {
                        if (String.Compare(list[line_count].Replace("[", "").Replace("]", ""), sSection, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            bSection = true;
                        }
                        else
                            bSection = false;
                    }
                    if (bSection == true && list[line_count].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) > 0)
                    {
                        listValue.Add(list[line_count].Substring(list[line_count].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) + 1));

                    }
                }
                return listValue;
            }
            listValue.Clear();
            return listValue;
        }
        /// <summary>
        /// Same section scan as getKeyEX, but each matching entry is returned whole: "ipfilter=x"
        /// comes back as "ipfilter=x" rather than "x", so a caller that needs the key must split at
        /// the first "=".
        /// </summary>
        protected List<String> getSectionAllKey(String sSection, String sPath)
        {

            List<String> listValue = new List<string>(); ;
            if (File.Exists(sPath) && sPath.Substring(sPath.Length - 4).ToUpperInvariant().IndexOf(".INI", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                String[] list;
                bool bSection = false;
                list = File.ReadAllLines(sPath);
                listValue.Clear();
                for (int line_count = 0; line_count < list.Length; line_count++)
                {
                    if (list[line_count].IndexOf("[", StringComparison.InvariantCultureIgnoreCase) == 0
                            && list[line_count].IndexOf("]", StringComparison.InvariantCultureIgnoreCase) == list[line_count].Length - 1)
                    {
                        if (String.Compare(list[line_count].Replace("[", "").Replace("]", ""), sSection, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            bSection = true;
                        }
                        else
                            bSection = false;
                    }
                    if (bSection == true && list[line_count].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) > 0)
                    {
                        listValue.Add(list[line_count]);
                    }
                }
                return listValue;
            }
            listValue.Clear();
            return listValue;
        }
        /// <summary>
        /// Adds the line sKey=sValue directly under the first header named sSection, so a new entry
        /// comes before the section's existing ones. If no such header exists, the header and the
        /// entry are appended at the end. The whole file is rebuilt with Environment.NewLine after
        /// every line and rewritten. An existing key of the same name is kept, so repeated calls
        /// produce duplicate keys. Returns false and writes nothing when the file is missing or is
        /// not .ini.
        /// </summary>
        protected bool addKeyEX(String sSection, String sKey, String sValue, String sPath)
        {
            if (File.Exists(sPath) && sPath.Substring(sPath.Length - 4).ToUpperInvariant().IndexOf(".INI", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                String[] list;
                String sResult = "";
                bool bFindSection = false;
                list = File.ReadAllLines(sPath);

                for (int line_count = 0; line_count < list.Length; line_count++)
                {
                    // Each original line is copied before it is tested, so the new entry lands
                    // right after the header line.
                    sResult = sResult + list[line_count] + Environment.NewLine;
                    if (list[line_count].IndexOf("[", StringComparison.InvariantCultureIgnoreCase) == 0
                            && list[line_count].IndexOf("]", StringComparison.InvariantCultureIgnoreCase) == list[line_count].Length - 1)
                    {
                        // bFindSection stops a second header of the same name from getting a
                        // second copy of the entry.
                        if (String.Compare(list[line_count].Replace("[", "").Replace("]", ""), sSection, StringComparison.InvariantCultureIgnoreCase) == 0
                            && bFindSection == false)
                        {
                            sResult = sResult + sKey + "=" + sValue + Environment.NewLine;
                            bFindSection = true;
                        }
                    }
                }
                // Reached only when no header matched. For example, if "[iplist]" is absent, the
                // file gains "[iplist]" and then "ipfilter=v" as its last two lines.
                if (bFindSection == false)
                {
                    sResult = sResult + "[" + sSection + "]" + Environment.NewLine;
                    sResult = sResult + sKey + "=" + sValue + Environment.NewLine;
                }
                File.WriteAllText(sPath, sResult);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Removes every entry in sSection whose value part equals sValue, ignoring case, whatever
        /// its key name. All other lines, including headers and blank lines, are written back
        /// unchanged. For a section holding "a=X" and "b=x", removing "x" drops both. Returns true
        /// whenever the file is rewritten, even if no line matched.
        /// </summary>
        protected bool removeKeybyValue(String sSection, String sKey, String sValue, String sPath)
        {
            if (File.Exists(sPath) && sPath.Substring(sPath.Length - 4).ToUpperInvariant().IndexOf(".INI", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                String[] list;
                String sResult = "";
                bool bFindSection = false;
                bool bFindKey = false;
                list = File.ReadAllLines(sPath);

                for (int line_count = 0; line_count < list.Length; line_count++)
                {
                    if (list[line_count].IndexOf("[", StringComparison.InvariantCultureIgnoreCase) == 0
                            && list[line_count].IndexOf("]", StringComparison.InvariantCultureIgnoreCase) == list[line_count].Length - 1)
                    {
                        if (String.Compare(list[line_count].Replace("[", "").Replace("]", ""), sSection, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            bFindSection = true;
                        }
                        else
                            bFindSection = false;
                    }
                    // bFindKey is worked out afresh for each line, so it decides only whether the
                    // current line is dropped.
                    if (bFindSection == true && list[line_count].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) > 0
                        && String.Compare(list[line_count].Substring(list[line_count].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) + 1), sValue, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        bFindKey = true;
                    }
                    else
                        bFindKey = false;
                    if (bFindKey == false)
                        sResult = sResult + list[line_count] + Environment.NewLine;

                }
                File.WriteAllText(sPath, sResult);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Like removeKeybyValue, but matches on the key part: every entry in sSection whose text
        /// before the first "=" equals sKey, ignoring case, is dropped. Keys are not trimmed, so
        /// "ipfilter =v" has the key "ipfilter " and does not match "ipfilter".
        /// </summary>
        protected bool removeKey(String sSection, String sKey, String sPath)
        {
            if (File.Exists(sPath) && sPath.Substring(sPath.Length - 4).ToUpperInvariant().IndexOf(".INI", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                String[] list;
                String sResult = "";
                bool bFindSection = false;
                bool bFindKey = false;
                list = File.ReadAllLines(sPath);

                for (int line_count = 0; line_count < list.Length; line_count++)
                {
                    if (list[line_count].IndexOf("[", StringComparison.InvariantCultureIgnoreCase) == 0
                            && list[line_count].IndexOf("]", StringComparison.InvariantCultureIgnoreCase) == list[line_count].Length - 1)
                    {
                        if (String.Compare(list[line_count].Replace("[", "").Replace("]", ""), sSection, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            bFindSection = true;
                        }
                        else
                            bFindSection = false;
                    }
                    if (bFindSection == true && list[line_count].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) > 0
                        && String.Compare(list[line_count].Substring(0, list[line_count].IndexOf("=", StringComparison.InvariantCultureIgnoreCase)), sKey, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        bFindKey = true;
                    }
                    else
                        bFindKey = false;
                    if (bFindKey == false)
                        sResult = sResult + list[line_count] + Environment.NewLine;

                }
                File.WriteAllText(sPath, sResult);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Empties sSection but keeps its header. Inside the section only blank lines survive, so
        /// comment lines and lines without "=" are dropped too. Other sections are copied
        /// unchanged. Returns false when the file is missing or is not .ini.
        /// </summary>
        protected bool removeSectionAllKey(String sSection, String sPath)
        {
            if (File.Exists(sPath) && sPath.Substring(sPath.Length - 4).ToUpperInvariant().IndexOf(".INI", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                String[] list;
                String sResult = "";
                bool bFindSection = false;
                list = File.ReadAllLines(sPath);

                for (int line_count = 0; line_count < list.Length; line_count++)
                {
                    if (list[line_count].IndexOf("[", StringComparison.InvariantCultureIgnoreCase) == 0
                            && list[line_count].IndexOf("]", StringComparison.InvariantCultureIgnoreCase) == list[line_count].Length - 1)
                    {
                        if (String.Compare(list[line_count].Replace("[", "").Replace("]", ""), sSection, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // The matching header must be written here, because once bFindSection
                            // is true the check below would drop it. A non-matching header is
                            // written by that check instead, so no header is written twice.
                            sResult = sResult + list[line_count] + Environment.NewLine;
                            bFindSection = true;
                        }
                        else
                            bFindSection = false;
                    }
                    // Example: clearing section a in the lines "[a]","k=1","","[b]","j=2" gives
                    // "[a]","","[b]","j=2".
                    if(bFindSection == false || list[line_count] == String.Empty)
                        sResult = sResult + list[line_count] + Environment.NewLine;

                }
                File.WriteAllText(sPath, sResult);
                return true;
            }

            return false;
        }
        private void cfos_log()
        {
        }
        /// <summary>
        /// Writes one XML log file holding the current time, sMessage, sStackTrace and the last
        /// request's status, URL and reply. The message, trace, URL and reply have the five XML
        /// special characters escaped by hand, with "&amp;" replaced first so the entities added
        /// afterwards are not escaped again. The text is parsed with XDocument before saving, so
        /// anything that is still not well-formed XML makes Parse throw and no file is written.
        /// </summary>
        protected void cfos_log(String sStackTrace, String sMessage)
        {
            string nowtime = "";
            nowtime = DateTime.Now.ToString("MM-dd-yyyy hh:mm:ss.fff");
            String sExceptionMsg;
            sExceptionMsg = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + System.Environment.NewLine;
            sExceptionMsg = sExceptionMsg + "<cfos>" + System.Environment.NewLine;
            sExceptionMsg = sExceptionMsg + "<time>" + nowtime + "</time>" + System.Environment.NewLine;
            sExceptionMsg = sExceptionMsg + "<exception>" + sMessage.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;") + "</exception>" + System.Environment.NewLine;
            sExceptionMsg = sExceptionMsg + "<stacktrace>" + sStackTrace.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;") + "</stacktrace>" + System.Environment.NewLine;
            sExceptionMsg = sExceptionMsg + "<web_status>" + sWebException + "</web_status>" + System.Environment.NewLine;
            sExceptionMsg = sExceptionMsg + "<request>" + sRequestData.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;") + "</request>" + System.Environment.NewLine;
            sExceptionMsg = sExceptionMsg + "<response>" + sResponseData.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;") + "</response>" + System.Environment.NewLine;
            sExceptionMsg = sExceptionMsg + "</cfos>";

            // The file goes to the user's temp folder with a timestamp down to milliseconds in its
            // name. Two calls that format to the same timestamp write the same name, and the later
            // file replaces the earlier one.
            XDocument.Parse(sExceptionMsg).Save(Path.Combine(Path.GetTempPath(), "MSI_" + DateTime.Now.ToString("MMddyyyy_hhmmssfff") + "_LogData.xml"));
        }
    }
}
