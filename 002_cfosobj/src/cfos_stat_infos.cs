/*
 * Fetches statistics with the stat_infos command and deserializes the JSON response into a list of
 * stat_info, once at construction and again on each refresh.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace cfos_obj
{
    public class cfos_stat_infos : cfos
    {
        public List<stat_info> stat_infos = new List<stat_info>();
        public cfos_stat_infos()
        {
            refresh();
        }
        public void refresh ()
        {
            stat_infos.Clear();
            cfos_webserver("spd?@stat_infos");
            try
            {
                // On a SerializationException the message is logged and stat_infos stays the empty
                // list cleared above, so callers see no entries rather than stale ones.
                stat_infos = JsonDeserialize<List<stat_info>>(sResponseData);
            }
            catch(SerializationException ex)
            {
                cfos_log("cfos_obj.cfos_stat_infos.refresh", ex.Message);
            }
        }

        
    }
    
}
