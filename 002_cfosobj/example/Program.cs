/*
 * Console sample that constructs each cfos_obj class, whose constructors read from the service. It
 * prints the option switches, line limits and maxima, open connections, live per-program traffic
 * and today's totals.
 */
using System;
using cfos_obj;

namespace cfos_example
{
    /// <summary>
    /// Creates the library's classes as MainWindow does and prints what they read from the service.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            cfos_transmission_data c_trans_data = new cfos_transmission_data();
            cfos_set c_set = new cfos_set();
            cfos_gset c_gset = new cfos_gset();
            cfos_stat_infos c_stat_infos = new cfos_stat_infos();
            cfos_setting c_setting = new cfos_setting();

            Console.WriteLine("options: avoid_loss={0} expand_rwin={1} fg_detect={2} handle_mss={3} latency={4} router_info={5} shape={6} store_dns_names={7} strict_rtp_check={8} user1={9}",
                c_gset.avoid_loss, c_gset.expand_rwin, c_gset.fg_detect, c_gset.handle_mss, c_gset.latency,
                c_gset.router_info, c_gset.shape, c_gset.store_dns_names, c_gset.strict_rtp_check, c_gset.user1);
            Console.WriteLine("limits: rx_limit={0} tx_limit={1} max_rx={2} max_tx={3}", c_set.rx_limit, c_set.tx_limit, c_set.max_rx, c_set.max_tx);
            foreach (stat_info info in c_stat_infos.stat_infos)
            {
                // Connections with open 0 are skipped.
                if (info.open == 1)
                    Console.WriteLine("open connection {0}: link speed rx {1}, tx {2}", info.conn_name, info.link_speed_rx, info.link_speed_tx);
            }
            // Keys are program names. Per the tests, connection rows of one program are summed,
            // and sizes such as 12K count as 12000.
            foreach (var pair in c_trans_data.get_transmission_data())
                Console.WriteLine("live {0} ({1}): tx {2} rx {3}", pair.Key, pair.Value.type, pair.Value.tx, pair.Value.rx);
            foreach (var pair in c_trans_data.dTransTotalData)
                Console.WriteLine("today {0}: tx {1} rx {2}", pair.Key, pair.Value.tx, pair.Value.rx);
        }
    }
}
