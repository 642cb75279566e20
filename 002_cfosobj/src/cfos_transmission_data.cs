/*
 * Collects per-key send and receive byte counts from two sources: a live connection listing
 * fetched through the inherited cfos_webserver call, and today's sections of a monthly .ini log
 * file. refresh clears dTransData_Modify, issues the request and has CheckResponse parse
 * sResponseData, summing volumes per key. refresh_transmission_all_data separately rebuilds three
 * dictionaries from the log's program, protocol and totals sections for the current date. The
 * constructor runs both, so every dictionary is filled once on creation; afterwards each source is
 * reloaded only when its own method is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace cfos_obj
{
    public class cfos_transmission_data: cfos
    {
        /// <summary>
        /// One counter pair: tx gets the first number of an entry, rx the second; the constructor
        /// always overwrites the "Unknown" default.
        /// </summary>
        public class t_data
        {
            public long tx;
            public long rx;

            public string type = "Unknown";

            public t_data(string _type, long _tx, long _rx)
            {
                type = _type;
                tx = _tx;
                rx = _rx;
            }
        }

        private const string scfos_LogPath = "C:\\ProgramData\\cFos\\cFosSpeed\\logs\\";

        /// <summary>
        /// Filled only by CheckResponse and emptied by each refresh; get_transmission_data hands
        /// out this same instance, so a caller's reference is cleared and refilled by later
        /// refreshes.
        /// </summary>
        protected Dictionary<string, t_data> dTransData_Modify = new Dictionary<string, t_data>();
        public Dictionary<string, t_data> dTransProgramData = new Dictionary<string, t_data>();
        public Dictionary<string, t_data> dTransProtocolData = new Dictionary<string, t_data>();
        public Dictionary<string, t_data> dTransTotalData = new Dictionary<string, t_data>();

        public cfos_transmission_data()
        {
            refresh();
            refresh_transmission_all_data();
        }

        protected void refresh()
        {
            // Clearing first keeps CheckResponse's sums to a single response instead of
            // accumulating across calls.
            dTransData_Modify.Clear();

            cfos_webserver("spd?@connections -raw -cps -vol -class");
            CheckResponse();
        }

        public Dictionary<string, t_data> get_transmission_data()
        {
            refresh();
            return dTransData_Modify;
        }

        /// <summary>
        /// Returns true whenever the month's file exists, even if no section for today is found;
        /// false leaves all three dictionaries empty.
        /// </summary>
        public bool refresh_transmission_all_data()
        {
            bool findProgramData = false;
            bool findProtocolData = false;
            bool findTotal = false;

            dTransProgramData.Clear();
            dTransProtocolData.Clear();
            dTransTotalData.Clear();

            // The file name comes from the current year and month and the section dates from the
            // current day, so only today's entries are read.
            string sLogFile = DateTime.Now.ToString("yyyy-MM") + ".ini";
            string sLogDate = DateTime.Now.ToString("yyyy-MM-dd");
            if (File.Exists(scfos_LogPath + sLogFile))
            {
                string[] sLogData = File.ReadAllLines(scfos_LogPath + sLogFile);
                for (int index = 0; index < sLogData.Length; index++)
                {
                    // A header is any line starting with "[" and ending with "]"; a header naming
                    // another section or date turns all three flags off, so its entries are
                    // ignored until a matching header appears.
                    if (sLogData[index].IndexOf("[", StringComparison.InvariantCultureIgnoreCase) == 0 && sLogData[index].IndexOf("]", StringComparison.InvariantCultureIgnoreCase) == sLogData[index].Length - 1)
                    {
                        string sType = sLogData[index].Replace("[", "").Replace("]", "");
                        if (string.Compare(sType, "programs " + sLogDate, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            findProgramData = true;
                            findProtocolData = false;
                            findTotal = false;
                        }
                        else if (string.Compare(sType, "protocols " + sLogDate, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            findProgramData = false;
                            findProtocolData = true;
                            findTotal = false;
                        }
                        else if (string.Compare(sType, "totals " + sLogDate, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            findProgramData = false;
                            findProtocolData = false;
                            findTotal = true;
                        }
                        else
                        {
                            findProgramData = false;
                            findProtocolData = false;
                            findTotal = false;
                        }
                    }

                    try
                    {
                        // Requiring "=" after position 0 skips lines with an empty key. For
                        // "app.exe=100 200" the key is "app.exe", tx is 100 and rx is 200; tokens
                        // beyond the second are ignored.
                        if (findProgramData && sLogData[index].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) > 0)
                        {
                            string[] sTemp = sLogData[index].Substring(sLogData[index].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) + 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                            if (sTemp.Length >= 2)
                            {
                                t_data td = new t_data("programs", Convert.ToInt64(sTemp[0]), Convert.ToInt64(sTemp[1]));
                                // A key repeated within a section makes Add throw; the catch below
                                // drops that line and keeps the first value. Non-numeric counts
                                // are dropped the same way.
                                dTransProgramData.Add(sLogData[index].Substring(0, sLogData[index].IndexOf("=", StringComparison.InvariantCultureIgnoreCase)), td);
                            }
                        }
                        else if (findProtocolData && sLogData[index].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) > 0)
                        {
                            string[] sTemp = sLogData[index].Substring(sLogData[index].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) + 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                            if (sTemp.Length >= 2)
                            {
                                t_data td = new t_data("protocols", Convert.ToInt64(sTemp[0]), Convert.ToInt64(sTemp[1]));
                                dTransProtocolData.Add(sLogData[index].Substring(0, sLogData[index].IndexOf("=", StringComparison.InvariantCultureIgnoreCase)), td);
                            }
                        }
                        else if (findTotal && sLogData[index].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) > 0)
                        {
                            string[] sTemp = sLogData[index].Substring(sLogData[index].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) + 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                            if (sTemp.Length >= 2)
                            {
                                t_data td = new t_data("totals", Convert.ToInt64(sTemp[0]), Convert.ToInt64(sTemp[1]));
                                dTransTotalData.Add(sLogData[index].Substring(0, sLogData[index].IndexOf("=", StringComparison.InvariantCultureIgnoreCase)), td);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return true;
            }
            else
            {
                dTransProgramData.Clear();
                dTransProtocolData.Clear();
                dTransTotalData.Clear();

                return false;
            }
        }

        /// <summary>
        /// A K, M or G suffix multiplies the number, which may have a decimal part: "12K" becomes
        /// "12000" and "1.5K" becomes "1500".
        /// </summary>
        private static string ExpandVolume(string sVolume)
        {
            // TrimEnd strips every trailing K, M or G, but the multiplier depends only on the last
            // character; the cast to long truncates, so "1.2345K" gives 1234. Invariant culture
            // means "." is the only decimal separator, and lowercase suffixes make Convert throw.
            return ((long)(Convert.ToDecimal(sVolume.TrimEnd('K', 'M', 'G'), CultureInfo.InvariantCulture) * (sVolume.EndsWith("G") ? 1000000000 : sVolume.EndsWith("M") ? 1000000 : sVolume.EndsWith("K") ? 1000 : 1))).ToString();
        }

        protected void CheckResponse()
        {
            // Splitting on whitespace later also strips a trailing "\r", so CRLF responses parse
            // the same as LF ones.
            string[] sData = sResponseData.Split('\n');
            foreach (string sLine in sData)
            {
                if (sLine != "")
                {
                    string[] sParse = sLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    // Only lines with at least 11 whitespace-separated fields count; column 3 is
                    // the key, column 4 the type, columns 7 and 8 the tx and rx volumes.
                    if (sParse.Length >= 11)
                    {
                        try
                        {
                            sParse[7] = ExpandVolume(sParse[7]);
                            sParse[8] = ExpandVolume(sParse[8]);

                            // Lines sharing a key are summed, and the type from the first such
                            // line is kept. Example: volumes "1K 2K" then "500 0" for one key give
                            // tx 1500 and rx 2000.
                            if (!dTransData_Modify.ContainsKey(sParse[3]))
                            {
                                t_data td = new t_data(sParse[4], Convert.ToInt64(sParse[7]), Convert.ToInt64(sParse[8]));
                                dTransData_Modify.Add(sParse[3], td);
                            }
                            else
                            {
                                // Any parse failure throws before the dictionary is touched, so
                                // the catch skips the whole line without a partial update.
                                dTransData_Modify[sParse[3]].tx += Convert.ToInt64(sParse[7]);
                                dTransData_Modify[sParse[3]].rx += Convert.ToInt64(sParse[8]);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }


    }
}
