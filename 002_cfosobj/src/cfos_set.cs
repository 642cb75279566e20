/*
 * Reads and sets the receive and send limits of the local service, and reads two maximum figures.
 * The limits use -1 for "inf" and the maxima use 0. The constructor sets these defaults, then
 * calls refresh, which queries "spd?set". The setters send the new limit without "-save" and
 * re-parse the reply, so the properties show what the service reported.
 */
using System;

namespace cfos_obj
{
    public class cfos_set : cfos
    {
        public cfos_set()
        {
            rx_limit = -1;
            tx_limit = -1;
            max_rx = 0;
            max_tx = 0;
            refresh();
        }
        public Int64 rx_limit { get; protected set; }
        public Int64 tx_limit { get; protected set; }
        public Int64 max_rx { get; protected set; }
        public Int64 max_tx { get; protected set; }
        public void refresh()
        {
            this.cfos_webserver("spd?set");
            this.CheckResponse();
        }
        /// <summary>
        /// A negative argument sends "inf", which CheckResponse reads back as -1; values of 0 and
        /// up are sent as digits. Returns true in every case.
        /// </summary>
        public bool c_rx_limit(Int64 iRx_limit)
        {
            if (iRx_limit >= 0)
            {
                this.cfos_webserver("spd?set rx_limit " + iRx_limit.ToString());
            }
            else
            {
                this.cfos_webserver("spd?set rx_limit inf");
            }
            this.CheckResponse();

            return true;
        }
        public bool c_tx_limit(Int64 iTx_limit)
        {
            if (iTx_limit >= 0)
            {
                this.cfos_webserver("spd?set tx_limit " + iTx_limit.ToString());
            }
            else
            {
                this.cfos_webserver("spd?set tx_limit inf");
            }
            this.CheckResponse();

            return true;
        }
        /// <summary>
        /// Unlike the gset parser, a name may appear anywhere in a line, and all four checks run on
        /// every line. The value is the text after the first "=" with spaces removed: "rx_limit =
        /// 64000" gives 64000 and "tx_limit = inf" gives -1. A matched line without "=" uses the
        /// whole line as the value. Any value that is neither "inf" nor an integer makes
        /// Int64.Parse throw FormatException out of refresh or the setter, and so out of the
        /// constructor.
        /// </summary>
        protected void CheckResponse()
        {
            String[] sResponses = sResponseData.Split('\n');
            foreach (String v in sResponses)
            {
                if (v.IndexOf("rx_limit ", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    String sBuf = v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase) + 1).Replace(" ", String.Empty);
                    if (String.Compare(sBuf.ToUpperInvariant(), "INF", StringComparison.InvariantCultureIgnoreCase) != 0)
                        rx_limit = Int64.Parse(sBuf);
                    else
                        rx_limit = -1;
                }
                if (v.IndexOf("tx_limit ", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    String sBuf = v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase) + 1).Replace(" ", String.Empty);
                    if (String.Compare(sBuf.ToUpperInvariant(), "INF", StringComparison.InvariantCultureIgnoreCase) != 0)
                        tx_limit = Int64.Parse(sBuf);
                    else
                        tx_limit = -1;
                }
                if (v.IndexOf("maxrx ", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    String sBuf = v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase) + 1).Replace(" ", String.Empty);
                    if (String.Compare(sBuf.ToUpperInvariant(), "INF", StringComparison.InvariantCultureIgnoreCase) != 0)
                        max_rx = Int64.Parse(sBuf);
                    else
                        max_rx = 0;
                }
                // max_tx is filled from the "maxtxraw" line, while max_rx comes from "maxrx".
                if (v.IndexOf("maxtxraw ", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    String sBuf = v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase) + 1).Replace(" ", String.Empty);
                    if (String.Compare(sBuf.ToUpperInvariant(), "INF", StringComparison.InvariantCultureIgnoreCase) != 0)
                        max_tx = Int64.Parse(sBuf);
                    else
                        max_tx = 0;
                }
            }
        }

    }
}
