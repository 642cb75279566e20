/*
 * Data contract for one element of the stat_infos JSON array, filled only by deserialization. Each
 * DataMember name equals its JSON key, and the properties are plain auto-properties with no logic
 * or validation. Counters, speeds and flags are typed long. Addresses, MACs and names are strings,
 * and ip and ipv6 are string lists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cfos_obj
{
    /// <summary>
    /// Only members marked DataMember take part, and no constructor or initializer sets anything,
    /// so every value comes from the JSON or stays at its type default.
    /// </summary>
    [DataContract]
    public class stat_info
    {
        #region prop
        /// <summary>
        /// No member sets IsRequired, so a missing key leaves 0 here rather than failing, and a
        /// zero cannot be told apart from an absent value.
        /// </summary>
        [DataMember(Name = "size")]
        public long size { get; set; }

        [DataMember(Name = "open")]
        public long open { get; set; }

        /// <summary>
        /// Values come in rx_ and tx_ pairs for the two directions; each side is filled from its
        /// own key, so one can be present while the other stays 0.
        /// </summary>
        [DataMember(Name = "rx_speed")]
        public long rx_speed { get; set; }

        [DataMember(Name = "tx_speed")]
        public long tx_speed { get; set; }

        [DataMember(Name = "total_rx_speed")]
        public long total_rx_speed { get; set; }

        [DataMember(Name = "total_tx_speed")]
        public long total_tx_speed { get; set; }

        [DataMember(Name = "rx_scale")]
        public long rx_scale { get; set; }

        [DataMember(Name = "tx_scale")]
        public long tx_scale { get; set; }

        /// <summary>
        /// cps, rx_cps and tx_cps are separate keys; none is computed from the others, and each is
        /// copied straight from its own key.
        /// </summary>
        [DataMember(Name = "cps")]
        public long cps { get; set; }

        [DataMember(Name = "rx_cps")]
        public long rx_cps { get; set; }
        [DataMember(Name = "tx_cps")]
        public long tx_cps { get; set; }

        [DataMember(Name = "rx_cnt")]
        public long rx_cnt { get; set; }

        [DataMember(Name = "tx_cnt")]
        public long tx_cnt { get; set; }

        [DataMember(Name = "rx_data_cnt")]
        public long rx_data_cnt { get; set; }

        [DataMember(Name = "tx_data_cnt")]
        public long tx_data_cnt { get; set; }

        [DataMember(Name = "rx_bytes")]
        public long rx_bytes { get; set; }

        [DataMember(Name = "tx_bytes")]
        public long tx_bytes { get; set; }

        /// <summary>
        /// Held as long like the other counters, so these carry whole numbers only.
        /// </summary>
        [DataMember(Name = "rx_perc_v4")]
        public long rx_perc_v4 { get; set; }

        [DataMember(Name = "tx_perc_v4")]
        public long tx_perc_v4 { get; set; }

        [DataMember(Name = "perc_v4")]
        public long perc_v4 { get; set; }

        [DataMember(Name = "rx_perc_v6")]
        public long rx_perc_v6 { get; set; }

        [DataMember(Name = "tx_perc_v6")]
        public long tx_perc_v6 { get; set; }

        [DataMember(Name = "ping_time")]
        public long ping_time { get; set; }

        [DataMember(Name = "ping_val")]
        public long ping_val { get; set; }

        [DataMember(Name = "min_delay")]
        public long min_delay { get; set; }

        [DataMember(Name = "tx_shape_fast")]
        public long tx_shape_fast { get; set; }

        [DataMember(Name = "rx_shape_slow")]
        public long rx_shape_slow { get; set; }

        [DataMember(Name = "tx_shape_slow")]
        public long tx_shape_slow { get; set; }

        [DataMember(Name = "rx_cps_slow")]
        public long rx_cps_slow { get; set; }

        [DataMember(Name = "tx_cps_slow")]
        public long tx_cps_slow { get; set; }

        [DataMember(Name = "tcp_cnt")]
        public long tcp_cnt { get; set; }

        [DataMember(Name = "udp_cnt")]
        public long udp_cnt { get; set; }

        [DataMember(Name = "tcp_udp_cnt")]
        public long tcp_udp_cnt { get; set; }

        [DataMember(Name = "rx_rwin_reduce_bytes")]
        public long rx_rwin_reduce_bytes { get; set; }

        [DataMember(Name = "rx_rwin_reduce_level")]
        public long rx_rwin_reduce_level { get; set; }

        [DataMember(Name = "tx_queue_bytes")]
        public long tx_queue_bytes { get; set; }

        [DataMember(Name = "tx_queue_level")]
        public long tx_queue_level { get; set; }

        [DataMember(Name = "latency")]
        public long latency { get; set; }

        [DataMember(Name = "latency_mode")]
        public long latency_mode { get; set; }

        [DataMember(Name = "rx_drops")]
        public long rx_drops { get; set; }

        [DataMember(Name = "tx_drops")]
        public long tx_drops { get; set; }

        /// <summary>
        /// The is_ members are long rather than bool, so the JSON must send them as numbers and
        /// callers should test them against 0 instead of treating them as booleans.
        /// </summary>
        [DataMember(Name = "is_open")]
        public long is_open { get; set; }
        [DataMember(Name = "budget_level")]
        public long budget_level { get; set; }

        [DataMember(Name = "tx_shape_effect")]
        public long tx_shape_effect { get; set; }

        [DataMember(Name = "tx_shape_effect_max")]
        public long tx_shape_effect_max { get; set; }

        [DataMember(Name = "use")]
        public long use { get; set; }

        [DataMember(Name = "compatibility")]
        public long compatibility { get; set; }

        [DataMember(Name = "barred")]
        public long barred { get; set; }

        [DataMember(Name = "is_bridged")]
        public long is_bridged { get; set; }
        [DataMember(Name = "is_raw_ip")]
        public long is_raw_ip { get; set; }


        /// <summary>
        /// The three variance members are separate keys read as they stand; nothing in this class
        /// ties them together or checks their range.
        /// </summary>
        [DataMember(Name = "variance")]
        public long variance { get; set; }
        [DataMember(Name = "variance_certainty")]
        public long variance_certainty { get; set; }
        [DataMember(Name = "variance_index")]
        public long variance_index { get; set; }


        [DataMember(Name = "assert_count")]
        public long assert_count { get; set; }

        [DataMember(Name = "is_wan_adapter")]
        public long is_wan_adapter { get; set; }

        [DataMember(Name = "is_routed")]
        public long is_routed { get; set; }
        [DataMember(Name = "disp_ping_time")]
        public long disp_ping_time { get; set; }

        [DataMember(Name = "ts_state")]
        public long ts_state { get; set; }

        [DataMember(Name = "rx_framing_bits")]
        public long rx_framing_bits { get; set; }

        [DataMember(Name = "tx_framing_bits")]
        public long tx_framing_bits { get; set; }
        /// <summary>
        /// The DataMember names keep the uppercase ACCM, and contract names are matched
        /// case-sensitively, so the JSON key must be spelled exactly rx_ACCM and tx_ACCM.
        /// </summary>
        [DataMember(Name = "rx_ACCM")]
        public long rx_ACCM { get; set; }

        [DataMember(Name = "tx_ACCM")]
        public long tx_ACCM { get; set; }

        [DataMember(Name = "rx_compr_type")]
        public long rx_compr_type { get; set; }

        [DataMember(Name = "tx_compr_type")]
        public long tx_compr_type { get; set; }

        [DataMember(Name = "is_ipv6")]
        public long is_ipv6 { get; set; }
        /// <summary>
        /// Address and MAC members are strings kept as received, with no parsing. They stay null
        /// when the key is absent, since no default is assigned.
        /// </summary>
        [DataMember(Name = "ip_addr")]
        public string ip_addr { get; set; }

        [DataMember(Name = "ip_addr_v6")]
        public string ip_addr_v6 { get; set; }

        [DataMember(Name = "subnet_mask")]
        public string subnet_mask { get; set; }

        [DataMember(Name = "prefix_len")]
        public long prefix_len { get; set; }

        [DataMember(Name = "net_ip")]
        public string net_ip { get; set; }

        [DataMember(Name = "ping_dest")]
        public string ping_dest { get; set; }

        [DataMember(Name = "ping_dest_v6")]
        public string ping_dest_v6 { get; set; }

        [DataMember(Name = "interface_mac")]
        public string interface_mac { get; set; }

        [DataMember(Name = "router_mac")]
        public string router_mac { get; set; }
        [DataMember(Name = "router_mac_v6")]
        public string router_mac_v6 { get; set; }

        [DataMember(Name = "router_ip")]
        public string router_ip { get; set; }

        [DataMember(Name = "router_ip_v6")]
        public string router_ip_v6 { get; set; }
        
        [DataMember(Name = "route_changed")]
        public long route_changed { get; set; }

        [DataMember(Name = "conn_name")]
        public string conn_name { get; set; }

        /// <summary>
        /// The ten slot speed and name pairs are flat properties rather than a list. An eleventh
        /// slot would need two new members with matching DataMember names, and consumers must read
        /// each slot by its own name.
        /// </summary>
        [DataMember(Name = "slot1_speed")]
        public long slot1_speed { get; set; }

        [DataMember(Name = "slot1_name")]
        public string slot1_name { get; set; }

        [DataMember(Name = "slot2_speed")]
        public long slot2_speed { get; set; }

        [DataMember(Name = "slot2_name")]
        public string slot2_name { get; set; }

        [DataMember(Name = "slot3_speed")]
        public long slot3_speed { get; set; }

        [DataMember(Name = "slot3_name")]
        public string slot3_name { get; set; }

        [DataMember(Name = "slot4_speed")]
        public long slot4_speed { get; set; }

        [DataMember(Name = "slot4_name")]
        public string slot4_name { get; set; }

        [DataMember(Name = "slot5_speed")]
        public long slot5_speed { get; set; }

        [DataMember(Name = "slot5_name")]
        public string slot5_name { get; set; }

        [DataMember(Name = "slot6_speed")]
        public long slot6_speed { get; set; }

        [DataMember(Name = "slot6_name")]
        public string slot6_name { get; set; }

        [DataMember(Name = "slot7_speed")]
        public long slot7_speed { get; set; }

        [DataMember(Name = "slot7_name")]
        public string slot7_name { get; set; }

        [DataMember(Name = "slot8_speed")]
        public long slot8_speed { get; set; }

        [DataMember(Name = "slot8_name")]
        public string slot8_name { get; set; }

        [DataMember(Name = "slot9_speed")]
        public long slot9_speed { get; set; }

        [DataMember(Name = "slot9_name")]
        public string slot9_name { get; set; }

        [DataMember(Name = "slot10_speed")]
        public long slot10_speed { get; set; }

        [DataMember(Name = "slot10_name")]
        public string slot10_name { get; set; }

        /// <summary>
        /// interface_type is a plain number; this class maps it to no enum, so any value in the
        /// JSON is accepted.
        /// </summary>
        [DataMember(Name = "interface_type")]
        public long interface_type { get; set; }

        [DataMember(Name = "link_speed_rx")]
        public long link_speed_rx { get; set; }

        [DataMember(Name = "link_speed_tx")]
        public long link_speed_tx { get; set; }

        [DataMember(Name = "error_rate")]
        public long error_rate { get; set; }

        /// <summary>
        /// ip and ipv6 are the only collections and have no initializer, so they are null unless
        /// the JSON carries an array, and callers should check before iterating.
        /// </summary>
        [DataMember(Name = "ip")]
        public List<string> ip { get; set; }

        [DataMember(Name = "ipv6")]
        public List<string> ipv6 { get; set; }

        [DataMember(Name = "is_wlan")]
        public long is_wlan { get; set; }

        #endregion
    }



}
