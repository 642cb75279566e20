/*
 * Mirrors ten on/off global settings of the local service as read-only properties. The constructor
 * sets every property to false, then calls refresh, which sends the plain "spd?gset" query. Each
 * c_ method sends "spd?gset <name> <value> -save" and parses the reply the same way. As a result,
 * each property shows what the service reported back rather than what was requested, and keeps its
 * earlier value when a request fails. CheckResponse also pushes user1 to match shape when the two
 * differ.
 */
using System;

namespace cfos_obj
{
    public class cfos_gset : cfos
    {
        /// <summary>
        /// These defaults stand only when refresh gets no reply, or when the reply lacks a
        /// setting's line.
        /// </summary>
        public cfos_gset()
        {
            avoid_loss = false;
            expand_rwin = false;
            fg_detect = false;
            handle_mss = false;
            latency = false;
            router_info = false;
            shape = false;
            store_dns_names = false;
            strict_rtp_check = false;
            user1 = false;
            refresh();
        }
        public bool avoid_loss { get; protected set;  }
        public bool expand_rwin { get; protected set; }
        public bool fg_detect { get; protected set; }
        public bool handle_mss { get; protected set; }
        public bool latency { get; protected set; }
        public bool router_info { get; protected set; }
        public bool shape { get; protected set; }
        public bool store_dns_names { get; protected set; }
        public bool strict_rtp_check { get; protected set; }
        public bool user1 { get; protected set; }
        /// <summary>
        /// True while CheckResponse is setting user1 to follow shape.
        /// </summary>
        private bool bUser1Sync = false;
        public void refresh()
        {
            this.cfos_webserver("spd?gset");
            CheckResponse();
        }
        /// <summary>
        /// Every setter returns true whether or not the service accepted the change; read the
        /// property afterwards to see the reported state.
        /// </summary>
        public bool c_avoid_loss(bool bEanble)
        {
            if (bEanble == true)
            {
                this.cfos_webserver("spd?gset avoid_loss 1 -save");
            }
            else//off
            {
                this.cfos_webserver("spd?gset avoid_loss 0 -save");
            }
            this.CheckResponse();
            return true;
        }
        public bool c_expand_rwin(bool bEanble)
        {
            if (bEanble == true)
            {
                this.cfos_webserver("spd?gset expand_rwin 1 -save");
            }
            else//off
            {
                this.cfos_webserver("spd?gset expand_rwin 0 -save");
            }
            this.CheckResponse();
            return true;
        }
        public bool c_fg_detect(bool bEanble)
        {
            if (bEanble == true)
            {
                this.cfos_webserver("spd?gset fg_detect 1 -save");
            }
            else//off
            {
                this.cfos_webserver("spd?gset fg_detect 0 -save");
            }
            this.CheckResponse();
            return true;
        }
        public bool c_handle_mss(bool bEanble)
        {
            if (bEanble == true)
            {
                this.cfos_webserver("spd?gset handle_mss 1 -save");
            }
            else//off
            {
                this.cfos_webserver("spd?gset handle_mss 0 -save");
            }
            this.CheckResponse();
            return true;
        }
        /// <summary>
        /// Unlike the other setters, the off case sends 2. CheckResponse treats any value but "1"
        /// as off, so a reply of "latency = 2" sets latency to false.
        /// </summary>
        public bool c_latency(bool bEanble)
        {
            if (bEanble == true)
            {
                this.cfos_webserver("spd?gset latency 1 -save");
            }
            else//off
            {
                this.cfos_webserver("spd?gset latency 2 -save");
            }
            this.CheckResponse();
            return true;
        }
        public bool c_router_info(bool bEanble)
        {
            if (bEanble == true)
            {
                this.cfos_webserver("spd?gset router_info 1 -save");
            }
            else//off
            {
                this.cfos_webserver("spd?gset router_info 0 -save");
            }
            this.CheckResponse();
            return true;
        }
        public bool c_shape(bool bEanble)
        {
            if (bEanble == true)
            {
                this.cfos_webserver("spd?gset shape 1 -save");
            }
            else//off
            {
                this.cfos_webserver("spd?gset shape 0 -save");
            }
            this.CheckResponse();
            return true;
        }
        public bool c_store_dns_names(bool bEanble)
        {
            if (bEanble == true)
            {
                this.cfos_webserver("spd?gset store_dns_names 1 -save");
            }
            else//off
            {
                this.cfos_webserver("spd?gset store_dns_names 0 -save");
            }
            this.CheckResponse();
            return true;
        }
        public bool c_strict_rtp_check(bool bEanble)
        {
            if (bEanble == true)
            {
                this.cfos_webserver("spd?gset strict_rtp_check 1 -save");
            }
            else//off
            {
                this.cfos_webserver("spd?gset strict_rtp_check 0 -save");
            }
            this.CheckResponse();
            return true;
        }
        /// <summary>
        /// Besides outside callers, CheckResponse calls this to bring user1 in line with shape,
        /// which re-enters CheckResponse on the new reply.
        /// </summary>
        public bool c_user1(bool bEanble)
        {
            if (bEanble == true)
            {
                this.cfos_webserver("spd?gset user1 1 -save");
            }
            else//off
            {
                this.cfos_webserver("spd?gset user1 0 -save");
            }
            this.CheckResponse();
            return true;
        }
        /// <summary>
        /// Parses the last reply line by line, splitting on "\n" only. A line matches when it
        /// starts, ignoring case, with a setting name followed by a space, so "shape " does not
        /// match "shape_x". The value runs from the first "=" onward, with every space and "="
        /// removed. Only "1" means on: "avoid_loss = 1" becomes "1" and sets true, while "0", "2",
        /// "" or "1" followed by a carriage return sets false. A matched line must contain "=",
        /// since without one Substring gets -1 and throws.
        /// </summary>
        protected void CheckResponse()
        {
            String[] sResponses = sResponseData.Split('\n');
            foreach (String v in sResponses)
            {
                // The branches form an else-if chain, so each line sets at most one property.
                if (v.IndexOf("avoid_loss ", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", String.Empty).Replace("=", "") == "1")
                    {
                        avoid_loss = true;
                    }
                    else
                    {
                        avoid_loss = false;
                    }
                }
                else if (v.IndexOf("expand_rwin ", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", String.Empty).Replace("=", "") == "1")
                    {
                        expand_rwin = true;
                    }
                    else
                    {
                        expand_rwin = false;
                    }
                }
                else if (v.IndexOf("fg_detect ", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", String.Empty).Replace("=", "") == "1")
                    {
                        fg_detect = true;
                    }
                    else
                    {
                        fg_detect = false;
                    }
                }
                else if (v.IndexOf("handle_mss ", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", String.Empty).Replace("=", "") == "1")
                    {
                        handle_mss = true;
                    }
                    else
                    {
                        handle_mss = false;
                    }
                }
                else if (v.IndexOf("latency ", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", String.Empty).Replace("=", "") == "1")
                    {
                        latency = true;
                    }
                    else
                    {
                        latency = false;
                    }
                }
                else if (v.IndexOf("router_info ", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", String.Empty).Replace("=", "") == "1")
                    {
                        router_info = true;
                    }
                    else
                    {
                        router_info = false;
                    }
                }
                else if (v.IndexOf("shape ", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", String.Empty).Replace("=", "") == "1")
                    {
                        shape = true;
                    }
                    else
                    {
                        shape = false;
                    }
                }
                else if (v.IndexOf("store_dns_names ", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", String.Empty).Replace("=", "") == "1")
                    {
                        store_dns_names = true;
                    }
                    else
                    {
                        store_dns_names = false;
                    }
                }
                else if (v.IndexOf("strict_rtp_check ", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", String.Empty).Replace("=", "") == "1")
                    {
                        strict_rtp_check = true;
                    }
                    else
                    {
                        strict_rtp_check = false;
                    }
                }
                else if (v.IndexOf("user1 ", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (v.Substring(v.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", String.Empty).Replace("=", "") == "1")
                    {
                        user1 = true;
                    }
                    else
                    {
                        user1 = false;
                    }
                    // shape counts as updated here only if its line came earlier in the same
                    // reply; otherwise its value from the previous reply is used. After c_user1
                    // returns, this loop goes on over its own split lines of the earlier reply, so
                    // any lines after user1 are still applied from that reply.
                    if (user1 != shape && bUser1Sync == false)
                    {
                        // This re-enters c_user1, which calls CheckResponse again on a fresh
                        // response. bUser1Sync makes that one try: if the service still reports
                        // user1 unlike shape, user1 keeps the reported value.
                        bUser1Sync = true;
                        try
                        {
                            c_user1(shape);
                        }
                        finally
                        {
                            bUser1Sync = false;
                        }
                    }
                }
            }
        }
    }
}
