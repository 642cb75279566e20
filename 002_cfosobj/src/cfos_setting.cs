/*
 * Mirrors speed-limit classes, drop filters and per-program priority levels into dictionaries, and
 * changes them by sending command strings through cfos_webserver and by editing INI sections. The
 * constructor and refresh fill dClassLimit from the limit_classes listing. They fill both priority
 * maps from the same five level sections of the user and settings INI files. Limit methods send
 * class and filter commands, then update dClassLimit. Priority methods edit the user INI, update
 * dUserPriority and end with a reload command. Command output comes back through the shared
 * sResponseData, which each parser reads right after its own call.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace cfos_obj
{
    public class cfos_setting : cfos
    {
        /// <summary>
        /// One program's priority entry; iLevel is an index into sLevel, so the default 2 is
        /// normalprogs.
        /// </summary>
        public class priority
        {
            public long iRx = 0;
            public long iTx = 0;
            public int index = -1;
            public string sName = "";
            public string sType = "";
            public int iLevel = 2;
            public string sDesc = "";
            public priority(string _sName, string _sType, int _iLevel, string _sDesc)
            {
                sName = _sName;
                sType = _sType;
                iLevel = _iLevel;
                sDesc = _sDesc;
            }
        }
        /// <summary>
        /// Rx and tx speed limits for one name, where -1 means no limit is recorded for that
        /// direction; an entry with both at -1 is removed from dClassLimit.
        /// </summary>
        public class limit
        {
            public long iRx = -1;
            public long iTx = -1;
            public limit(long _iRx, long _iTx)
            { 
                iRx = _iRx;
                iTx = _iTx;
            }
        }
        protected const string sUserPath = "C:\\ProgramData\\cFos\\cFosSpeed\\user.ini";
        protected const string sSettingPath = "C:\\ProgramData\\cFos\\cFosSpeed\\settings.ini";
        /// <summary>
        /// Section names indexed by priority level, level 0 being higherprogs and level 4
        /// lowestprogs; callers index it with iLevel unchecked, so a level outside 0 to 4 throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected string[] sLevel ={ "higherprogs", "highprogs", "normalprogs", "lowprogs", "lowestprogs" };
        /// <summary>
        /// Keyed by the lowercased program name so lookups ignore case, while the priority keeps
        /// the original spelling in sName; holds entries read from the user INI.
        /// </summary>
        public Dictionary<string, priority> dUserPriority = new Dictionary<string, priority>();
        /// <summary>
        /// Same shape as dUserPriority but read from the settings INI; c_add_priority compares
        /// against it to decide whether a user entry is needed at all.
        /// </summary>
        public Dictionary<string, priority> dSettingPriority = new Dictionary<string, priority>();
        /// <summary>
        /// Keyed by the name part of a class name, not lowercased, so rx and tx classes for the
        /// same name share one limit object.
        /// </summary>
        protected Dictionary<string, limit> dClassLimit = new Dictionary<string, limit>();

        /// <summary>
        /// Both loads run at construction, so creating an instance already issues a webserver query
        /// and reads both INI files.
        /// </summary>
        public cfos_setting() 
        {
            // When Object Built
            //
            get_all_class_filter_limit();
            get_all_priority();
        }

        /// <summary>
        /// get_all_priority adds only names not yet present and never clears, so both priority maps
        /// must be cleared first or the old values would block the reloaded ones.
        /// </summary>
        public void refresh()
        {
            dClassLimit.Clear();
            get_all_class_filter_limit();
            dUserPriority.Clear();
            dSettingPriority.Clear();
            get_all_priority();
        }

        /// <summary>
        /// Creates or replaces a class named c_&lt;dir&gt;_&lt;type&gt;_&lt;name&gt; with speed
        /// iValue, plus a filter sending matches to it; sDir "a", sType "host", sName "x.org" gives
        /// class c_a_host_x.org. A negative value or empty name returns false, and zero is
        /// accepted.
        /// </summary>
        public bool c_add_class_filter_limit(string sDir, string sType, string sName, long iValue)
        {
            if (iValue >= 0 && sName != string.Empty)
            {
                // Presence is checked by name only, whatever the direction, so in this branch the
                // class for this direction and type is deleted and then sent again.
                if (dClassLimit.ContainsKey(sName))
                {
                    // Remove Old
                    //
                    cfos_webserver("spd?limit class -D c_" + sDir + "_" + sType + "_" + sName);
                    // Add New
                    //
                    cfos_webserver("spd?limit class c_" + sDir + "_" + sType + "_" + sName + " -speed " + iValue.ToString());
                    cfos_webserver("spd?limit filter -A -" + sDir + " -" + sType + " \""+sName + "\" -c c_" + sDir + "_" + sType + "_" + sName);
                }
                else
                {
                    cfos_webserver("spd?limit class c_" + sDir + "_" + sType + "_" + sName + " -speed " + iValue.ToString());
                    cfos_webserver("spd?limit filter -A -" + sDir + " -" + sType + " \"" + sName + "\" -c c_" + sDir + "_" + sType + "_" + sName);
                    // A new entry starts with both directions at -1, and the direction just set is
                    // filled in below.
                    dClassLimit.Add(sName, new limit(-1,-1));
                }
                // An sDir matching neither cRX nor cTX still sends the commands but records no
                // limit, leaving a new entry at -1 on both sides.
                if (sDir == cRX) dClassLimit[sName].iRx = iValue;
                else if (sDir == cTX) dClassLimit[sName].iTx = iValue;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns false when the name has no entry; otherwise it sets this direction to -1 and
        /// drops the entry once both are -1, so {rx 500, tx -1} with rx removed leaves no entry.
        /// </summary>
        public bool c_remove_class_filter_limit(string sDir, string sType, string sName)
        {
            if (sName != string.Empty && dClassLimit.ContainsKey(sName))
            {
                // Remove Class
                //
                cfos_webserver("spd?limit class -D c_" + sDir + "_" + sType + "_" + sName);

                // Modify Dictionary
                //
                if (sDir == cRX)
                {
                    dClassLimit[sName].iRx = -1;
                    if (dClassLimit[sName].iTx == -1) dClassLimit.Remove(sName);
                }
                else if (sDir == cTX)
                {
                    dClassLimit[sName].iTx = -1;
                    if (dClassLimit[sName].iRx == -1) dClassLimit.Remove(sName);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the dictionary's own limit object, so changes made by the caller alter
        /// dClassLimit; null when the name is unknown.
        /// </summary>
        public limit c_get_class_filter_info(string sName)
        {
            if (dClassLimit.ContainsKey(sName)) return dClassLimit[sName];
            return null;
        }
        /// <summary>
        /// Sends a filter that targets the drop class with -user1, without first checking for an
        /// existing one; returns false only for an empty type or name.
        /// </summary>
        public bool c_add_block_filter_limit( string sType, string sName)
        {
            if (sType != string.Empty && sName != string.Empty)
            {
                cfos_webserver("spd?limit filter -A -" + sType + " \""+sName+"\" -c drop -user1");
            }
            else return false;
            return true;
        }
        /// <summary>
        /// Walks the filter list from the end, so that deleting a filter does not shift the indexes
        /// of rows that have not been visited yet. It returns true when a filter was deleted.
        /// </summary>
        public bool c_remove_block_filter_limit(string sType, string sName)
        {
            if (sType != string.Empty && sName != string.Empty)
            {
                bool bRemoved = false;
                // The listing is split into sData before any delete is sent, so the deletes
                // overwriting sResponseData do not disturb the loop.
                cfos_webserver("spd?showsect limit_filters");
                if (sResponseData != string.Empty)
                {
                    // One filter per line; RemoveEmptyEntries drops blank lines, so j counts only
                    // non-empty rows.
                    string[] sData = sResponseData.Split(new char[1] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = sData.Count() - 1; j >= 0; j--)
                    {
                        string sFilter = sData.ElementAt(j);
                        if (sFilter.IndexOf("=", StringComparison.InvariantCultureIgnoreCase) >= 0) //  index=0 c_send_type_host:<host> drop -user1
                        {
                            if (sFilter.IndexOf("drop", StringComparison.InvariantCultureIgnoreCase) >= 0)
                            {
                                // The Substring starts at '=', so sValues[0] is "=" and the
                                // index, and sValues[1] the filter spec that holds both the type
                                // and the name. Matching uses IndexOf containment, so a shorter
                                // name also matches longer names that contain it.
                                string[] sValues = sFilter.Substring(sFilter.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
                                // For the sample row the tokens are "=0",
                                // "c_send_type_host:<host>", "drop" and "-user1", which is why at
                                // least four are required; type and name are both searched in the
                                // second token, ignoring case.
                                if (sValues.Count() >= 4 && sValues[1].IndexOf(sType, StringComparison.InvariantCultureIgnoreCase) >= 0 && sValues[1].IndexOf(sName, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                {
                                    cfos_webserver("spd?limit filter -D " + (j - 1).ToString());
                                    bRemoved = true;
                                }
                            }
                        }
                    }

                }
                return bRemoved;
            }
            return false;
        }
        /// <summary>
        /// Same parsing and containment match as c_remove_block_filter_limit, but it stops at the
        /// first match from the end and changes nothing; an empty listing gives false.
        /// </summary>
        public bool c_get_block_filter_limit(string sType, string sName)
        {
            if (sType != string.Empty && sName != string.Empty)
            {
                cfos_webserver("spd?showsect limit_filters");
                if (sResponseData != string.Empty)
                {
                    string[] sData = sResponseData.Split(new char[1] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int j = sData.Count() - 1; j >= 0; j--)
                    {
                        string sFilter = sData.ElementAt(j);
                        if (sFilter.IndexOf("=", StringComparison.InvariantCultureIgnoreCase) >= 0) //  index=0 c_send_type_host:<host> drop -user1
                        {
                            if (sFilter.IndexOf("drop", StringComparison.InvariantCultureIgnoreCase) >= 0)
                            {
                                string[] sValues = sFilter.Substring(sFilter.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
                                if (sValues.Count() >= 4 && sValues[1].IndexOf(sType, StringComparison.InvariantCultureIgnoreCase) >= 0 && sValues[1].IndexOf(sName, StringComparison.InvariantCultureIgnoreCase) >= 0)
                                {
                                    return true;
                                }
                            }
                        }
                    }

                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Writes sName under the level's section of the user INI with the value
        /// "type,description", mirrors it in dUserPriority and reloads. If a user entry exists it
        /// is removed from its old section first. It is written back only when the settings INI
        /// lacks the name or holds it at another level. Settings x at level 2 with a request for
        /// level 2 leaves no user key; level 3 writes it under lowprogs. Always returns true.
        /// </summary>
        public bool c_add_priority(string sType, int iLevel, string sName, string sDescName)
        {
            if (!dUserPriority.ContainsKey(sName.ToLowerInvariant()))
            {
                // get_all_priority reads back only the first two comma parts, so a description
                // containing a comma is cut at that comma on the next load.
                addKeyEX(sLevel[iLevel], sName, sType + "," + sDescName, sUserPath);
                dUserPriority.Add(sName.ToLowerInvariant(), new priority(sName, sType, iLevel, sDescName));
            }
            else
            {
                // Check Level
                //
                removeKey(sLevel[dUserPriority[sName.ToLowerInvariant()].iLevel], sName, sUserPath);
                dUserPriority.Remove(sName.ToLowerInvariant());

                /// Check if setting already contains the key with the same level
                /// if already exist the same key and level, then no need to put
                /// anything into user path. Just remove the old key to restore
                /// default setting priority.
                if (dSettingPriority.ContainsKey(sName.ToLowerInvariant()) )
                {
                    if (dSettingPriority[sName.ToLowerInvariant()].iLevel != iLevel)
                    {
                        addKeyEX(sLevel[iLevel], sName, sType + "," + sDescName, sUserPath);
                        dUserPriority.Add(sName.ToLowerInvariant(), new priority(sName, sType, iLevel, sDescName));
                    }
                }
                else
                {
                    addKeyEX(sLevel[iLevel], sName, sType + "," + sDescName, sUserPath);
                    dUserPriority.Add(sName.ToLowerInvariant(), new priority(sName, sType, iLevel, sDescName));
                }

            }
            cfos_webserver("spd?reload");
            return true;
        }
        /// <summary>
        /// Only the user entry is removed, so c_get_priority_info then falls back to the settings
        /// level. It returns true even for an unknown name, and reloads only when something was
        /// removed.
        /// </summary>
        public bool c_remove_priority(string sName)
        {
            if (dUserPriority.ContainsKey(sName.ToLowerInvariant()))
            {
                removeKey(sLevel[dUserPriority[sName.ToLowerInvariant()].iLevel], sName, sUserPath);
                dUserPriority.Remove(sName.ToLowerInvariant());
                cfos_webserver("spd?reload");
            }
            return true;
        }
        /// <summary>
        /// Reloads both maps from disk first, so every user key in the INI is removed and not only
        /// those already in memory; the settings map is left freshly loaded.
        /// </summary>
        public bool c_remove_all_priority()
        {
            dUserPriority.Clear();
            dSettingPriority.Clear();
            get_all_priority();
            for(int i = 0; i < dUserPriority.Count(); i++ )
            {
                removeKey(sLevel[dUserPriority.ElementAt(i).Value.iLevel], dUserPriority.ElementAt(i).Key, sUserPath);
            }
            dUserPriority.Clear();
            cfos_webserver("spd?reload");
            return true;
        }
        /// <summary>
        /// A user entry takes precedence over a settings entry; null when neither map has the name.
        /// </summary>
        public priority c_get_priority_info(string sName)
        {
            if (dUserPriority.ContainsKey(sName.ToLowerInvariant())) return dUserPriority[sName.ToLowerInvariant()];
            if (dSettingPriority.ContainsKey(sName.ToLowerInvariant())) return dSettingPriority[sName.ToLowerInvariant()];
            return null;
        }
        #region HELPER 
        /// <summary>
        /// For a row ending in "=c_a_host_x -speed 1000", the whitespace tokens are "=c_a_host_x",
        /// "-speed" and "1000". Splitting the first on '_' gives direction "a" at [1] and name "x"
        /// at [3]. The speed is token [2], and Convert.ToInt64 throws FormatException if it is not
        /// numeric.
        /// </summary>
        protected void get_all_class_filter_limit()
        {
            dClassLimit.Clear();
            cfos_webserver("spd?showsect limit_classes");
            if (sResponseData != string.Empty)
            {
                string[] sClasses = sResponseData.Split(new char[1] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string sRow in sClasses)
                {
                    if( sRow.IndexOf("=", StringComparison.InvariantCultureIgnoreCase) >= 0 && sRow.IndexOf("c_", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        string[] sValues = sRow.Substring(sRow.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
                        if (sValues.Count() >= 3)
                        {
                            string[] sName = sValues[0].Split(new char[1] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                            if (sName.Count() >= 4)
                            {
                                // An rx row and a tx row for the same name merge into one entry,
                                // each filling only its own side.
                                if (!dClassLimit.ContainsKey(sName[3]))
                                {
                                    if (sName[1] == cRX) dClassLimit.Add(sName[3], new limit(Convert.ToInt64(sValues[2]), -1));
                                    else if (sName[1] == cTX) dClassLimit.Add(sName[3], new limit(-1, Convert.ToInt64(sValues[2])));
                                }
                                else
                                {
                                    if (sName[1] == cRX) dClassLimit[sName[3]].iRx = Convert.ToInt64(sValues[2]);
                                    else if (sName[1] == cTX) dClassLimit[sName[3]].iTx = Convert.ToInt64(sValues[2]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each level i it reads the user INI section, then the settings one. A line
        /// name=type,desc becomes a priority with iLevel i. A name already added from a higher
        /// section is skipped, so one found in both highprogs and lowprogs keeps level 1.
        /// </summary>
        protected void get_all_priority()
        {
            for (int i = 0; i < sLevel.Count(); i++)
            {
                List<string> pData = getSectionAllKey(sLevel[i], sUserPath);
                for (int j = 0; j < pData.Count(); j++)
                {
                    // Skips lines with no '=' or with '=' in the first position, since either
                    // would leave an empty program name.
                    if (pData[j] != string.Empty && pData[j].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) > 0)
                    {
                        string sProgramName = pData[j].Substring(0, pData[j].IndexOf("=", StringComparison.InvariantCultureIgnoreCase));
                        if (!dUserPriority.ContainsKey(sProgramName.ToLowerInvariant()))
                        {
                            string[] sValue = pData[j].Substring(pData[j].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) + 1).Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            // Lines whose value has fewer than two non-empty comma parts are
                            // ignored rather than stored with a missing type or description.
                            if (sValue.Count() >= 2)
                            {
                                dUserPriority.Add(sProgramName.ToLowerInvariant(), new priority(sProgramName, sValue[0], i, sValue[1]));
                            }
                        }
                    }
                }
                pData.Clear();
                // Settings entries go into a separate map under the same level index, so a program
                // can hold one level in each file.
                pData = getSectionAllKey(sLevel[i], sSettingPath);
                for (int j = 0; j < pData.Count(); j++)
                {
                    if (pData[j] != string.Empty && pData[j].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) > 0)
                    {
                        string sProgramName = pData[j].Substring(0, pData[j].IndexOf("=", StringComparison.InvariantCultureIgnoreCase));
                        if (!dSettingPriority.ContainsKey(sProgramName.ToLowerInvariant()))
                        {
                            string[] sValue = pData[j].Substring(pData[j].IndexOf("=", StringComparison.InvariantCultureIgnoreCase) + 1).Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (sValue.Count() >= 2)
                            {
                                dSettingPriority.Add(sProgramName.ToLowerInvariant(), new priority(sProgramName, sValue[0], i, sValue[1]));
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
