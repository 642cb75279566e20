// Stand-in for the local traffic-shaping service: the real one is a driver and its service, which
// these machines lack. It answers the commands that cfos_obj sends to
// http://localhost:1487/cfosspeed/spd?COMMAND from state held in memory; the live measurements
// (@stat_infos, @connections) come from files its user writes into the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace cfos_service
{
    public class Service
    {
        public const string sPrefix = "http://localhost:1487/cfosspeed/";

        static readonly string[] sOptions = { "avoid_loss", "expand_rwin", "fg_detect", "handle_mss", "latency",
            "router_info", "shape", "store_dns_names", "strict_rtp_check", "user1" };
        static readonly string[] sSets = { "rx_limit", "tx_limit", "maxrx", "maxtxraw" };

        readonly string sDataFolder;
        readonly object locker = new object();
        readonly Dictionary<string, string> dOptions = new Dictionary<string, string>();
        readonly Dictionary<string, string> dSets = new Dictionary<string, string>();
        readonly List<KeyValuePair<string, string>> lClasses = new List<KeyValuePair<string, string>>();
        readonly List<string> lFilters = new List<string>();
        HttpListener listener;

        public Service(string _sDataFolder)
        {
            sDataFolder = _sDataFolder;
            // Every option starts at "0" and every value at "inf" on each start, nothing is read
            // from or written to disk, and changes last only until the process ends; the real
            // service keeps its settings across restarts.
            foreach (string sName in sOptions) dOptions[sName] = "0";
            foreach (string sName in sSets) dSets[sName] = "inf";
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add(sPrefix);
            listener.Start();
            HttpListener current = listener;
            new Thread(() => Serve(current)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve(HttpListener current)
        {
            while (current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = current.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    string sRaw = context.Request.RawUrl;
                    string sCommand = sRaw.IndexOf('?') >= 0 ? Uri.UnescapeDataString(sRaw.Substring(sRaw.IndexOf('?') + 1)) : "";
                    byte[] body = Encoding.UTF8.GetBytes(WebUtility.HtmlEncode(Answer(sCommand)));
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // A request the listener already answered itself (e.g. 411) has no response
                    // left to write; the next request is served as usual.
                }
            }
        }

        /// <summary>
        /// The plain-text answer to one command, before HTML encoding.
        /// </summary>
        string Answer(string sCommand)
        {
            string[] sArgs = sCommand.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            lock (locker)
            {
                if (sArgs.Length == 0) return "error: no command";
                switch (sArgs[0])
                {
                    case "gset":
                        if (sArgs.Length >= 3 && dOptions.ContainsKey(sArgs[1])) dOptions[sArgs[1]] = sArgs[2];
                        else if (sArgs.Length != 1) return "error: unknown option";
                        return string.Join("\n", sOptions.Select(s => s + " = " + dOptions[s]));
                    case "set":
                        if (sArgs.Length >= 3 && dSets.ContainsKey(sArgs[1])) dSets[sArgs[1]] = sArgs[2];
                        else if (sArgs.Length != 1) return "error: unknown value";
                        return string.Join("\n", sSets.Select(s => s + " = " + dSets[s]));
                    case "limit":
                        return Limit(sCommand, sArgs);
                    case "showsect":
                        if (sArgs.Length == 2 && sArgs[1] == "limit_classes")
                            return "[limit_classes]\n" + string.Join("", lClasses.Select(c => "class=" + c.Key + " -speed " + c.Value + "\n"));
                        if (sArgs.Length == 2 && sArgs[1] == "limit_filters")
                            return "[limit_filters]\n" + string.Join("", lFilters.Select((f, i) => "index=" + i + " " + f + "\n"));
                        return "error: unknown section";
                    case "reload":
                        return "OK";
                    case "@stat_infos":
                        return ReadData("stat_infos.json", "[]");
                    case "@connections":
                        return ReadData("connections.txt", "");
                }
                return "error: unknown command";
            }
        }

        string Limit(string sCommand, string[] sArgs)
        {
            if (sArgs.Length >= 4 && sArgs[1] == "class" && sArgs[2] == "-D")
            {
                lClasses.RemoveAll(c => c.Key == sArgs[3]);
                return "OK";
            }
            if (sArgs.Length >= 5 && sArgs[1] == "class" && sArgs[3] == "-speed")
            {
                int i = lClasses.FindIndex(c => c.Key == sArgs[2]);
                KeyValuePair<string, string> entry = new KeyValuePair<string, string>(sArgs[2], sArgs[4]);
                if (i >= 0) lClasses[i] = entry;
                else lClasses.Add(entry);
                return "OK";
            }
            if (sArgs.Length >= 4 && sArgs[1] == "filter" && sArgs[2] == "-A")
            {
                // Listed as the spec, then the class and its flags: -rx -prog "game.exe" -c
                // c_rx_prog_game.exe is listed as rx_prog:game.exe c_rx_prog_game.exe.
                string sFilter = sCommand.Substring(sCommand.IndexOf("-A ") + 3).Trim();
                int iName = sFilter.IndexOf(" \"") + 2;
                int iClass = sFilter.IndexOf("\" -c ");
                if (iName < 2 || iClass < iName) return "error: unknown filter";
                lFilters.Add(sFilter.Substring(0, iName - 2).Replace(" -", "_").TrimStart('-') + ":" + sFilter.Substring(iName, iClass - iName) + " " + sFilter.Substring(iClass + 5));
                return "OK";
            }
            int iIndex;
            if (sArgs.Length >= 4 && sArgs[1] == "filter" && sArgs[2] == "-D" && int.TryParse(sArgs[3], out iIndex)
                && iIndex >= 0 && iIndex < lFilters.Count)
            {
                lFilters.RemoveAt(iIndex);
                return "OK";
            }
            return "error: unknown limit command";
        }

        string ReadData(string sFile, string sMissing)
        {
            string sPath = Path.Combine(sDataFolder, sFile);
            return File.Exists(sPath) ? File.ReadAllText(sPath) : sMissing;
        }

        static void Main(string[] args)
        {
            Service service = new Service(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory());
            service.Start();
            Console.WriteLine("Listening on " + sPrefix + " (Ctrl+C stops)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
