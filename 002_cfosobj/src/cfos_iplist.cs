/*
 * Keeps the filter entries of the [iplist] section of a user.ini file and asks the local service
 * to reload them after each change. The constructor reads the file's folder from a registry value
 * under HKEY_LOCAL_MACHINE and loads the entries into sIplists. When the key or value is missing,
 * it falls back to the current directory. set_iplist_ex and clear edit the file through the base
 * INI helpers, then send the reload command and read the list again.
 */
using System;
using System.Collections.Generic;

namespace cfos_obj
{
    public class cfos_iplist : cfos
    {
        public List<String> sIplists;

        string sfilepath = "";
        public cfos_iplist()
        {
            /*  Add Manual
             *  1. change 'user.ini' > ipfilter value 
             *  2. send action rfesh
             */
            string program_data_dir="";
            string sRegPath = @"SOFTWARE\cFos\cFosSpeed";
            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sRegPath);
            if (registryKey != null)
            {
                program_data_dir = (string)registryKey.GetValue("program_data_dir");
                registryKey.Close();
            }
            if (program_data_dir != "" && program_data_dir != null)
            {
                // The registry value is joined to "user.ini" without a separator, so it must end
                // with a backslash; the fallback adds one itself.
                sfilepath = string.Format("{0}user.ini", program_data_dir);
            }
            else
            {
                sfilepath = string.Format("{0}\\user.ini", System.IO.Directory.GetCurrentDirectory());
            }
            refesh();
        }
        void c_reload_iplist()
        {
            this.cfos_webserver("spd?reload -iplist");
            refesh();
        }
        void refesh()
        {
            sIplists = getKeyEX("iplist", "ipfilter", sfilepath);
        }
        /// <summary>
        /// addKeyEX puts each entry straight under the header, so the list ends up reversed in the
        /// file: adding A then B leaves B above A. One reload runs after all the entries are
        /// written.
        /// </summary>
        public void set_iplist_ex(List<String> sIpList)
        {
            for (int i = 0; i < sIpList.Count; i++)
            {
                addKeyEX("iplist", "ipfilter", sIpList[i], sfilepath);
            }
            this.c_reload_iplist();
        }
        public void set_iplist(List<String> sIpList)
        {
        }
        public void clear()
        {
            removeSectionAllKey("iplist", sfilepath);
            this.c_reload_iplist();
        }
    }
}
