/*
 * xUnit tests that drive the cfos_obj classes against a running local service and the files that
 * it and the classes read. Most tests change a value through one object and then check a second,
 * newly constructed object, which proves the value reached the service or file rather than only a
 * field. Tests that need a different server stop service and run their own listener, or none, on
 * the same prefix. They restart service in finally so later tests find it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using cfos_obj;
using Xunit;

namespace NorvaVik.Tests
{
    public class GsetTests : ServiceTest
    {
        [Fact]
        public void Switch_IsSavedAndReadByRefresh()
        {
            // A fresh service reports every option off, so this first check holds before anything
            // is set. avoid_loss staying off below shows that only the chosen option changed.
            cfos_gset c_gset = new cfos_gset();
            Assert.False(c_gset.handle_mss);

            c_gset.c_handle_mss(true);

            Assert.True(c_gset.handle_mss);
            Assert.True(new cfos_gset().handle_mss);
            Assert.False(new cfos_gset().avoid_loss);
        }

        [Fact]
        public void User1_FollowsShape()
        {
            cfos_gset c_gset = new cfos_gset();

            // Switching shape also switches user1, read back through a new object.
            c_gset.c_shape(true);
            Assert.True(new cfos_gset().user1);

            c_gset.c_shape(false);
            Assert.False(new cfos_gset().user1);
        }

        [Fact]
        public void User1_ThatTheServiceKeepsUnlikeShape_IsSetOnce()
        {
            // The service is stopped first because two listeners cannot register the same prefix.
            service.Stop();
            int iUser1Sets = 0;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(cfos_service.Service.sPrefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    // Counts requests that name user1. The answer keeps shape at 0 while reporting
                    // user1 on, so user1 disagrees with shape.
                    if (context.Request.RawUrl.Contains("user1")) iUser1Sets++;
                    // Gives in after ten sets, so a run without a limit ends too.
                    byte[] body = Encoding.UTF8.GetBytes("shape = 0\nuser1 = " + (iUser1Sets < 10 ? "1" : "0"));
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            try
            {
                cfos_gset c_gset = new cfos_gset();

                // Constructing one cfos_gset must send exactly one user1 request and still report
                // user1 on.
                Assert.Equal(1, iUser1Sets);
                Assert.True(c_gset.user1);
            }
            finally
            {
                listener.Close();
                service.Start();
            }
        }

        [Fact]
        public void LatencyOff_IsSentAsTwoAndReadsOff()
        {
            cfos_gset c_gset = new cfos_gset();
            c_gset.c_latency(true);
            Assert.True(new cfos_gset().latency);

            // Off is stored as 2 in the service's raw answer, yet both the same object and a new
            // one read it as off.
            c_gset.c_latency(false);

            Assert.Contains("latency = 2", Send("gset"));
            Assert.False(c_gset.latency);
            Assert.False(new cfos_gset().latency);
        }
    }

    public class SetTests : ServiceTest
    {
        [Fact]
        public void Limit_IsSetAndReadBack()
        {
            // Written by one object and read by another. The untouched tx_limit, which a fresh
            // service holds as inf, reads as -1.
            new cfos_set().c_rx_limit(5000);

            cfos_set c_set = new cfos_set();
            Assert.Equal(5000, c_set.rx_limit);
            Assert.Equal(-1, c_set.tx_limit);
        }

        [Fact]
        public void NegativeLimit_RemovesIt()
        {
            cfos_set c_set = new cfos_set();
            c_set.c_tx_limit(3000);
            Assert.Equal(3000, c_set.tx_limit);

            // Any negative limit becomes -1 in the object and in the service: -5 reads back as -1.
            c_set.c_tx_limit(-5);

            Assert.Equal(-1, c_set.tx_limit);
            Assert.Equal(-1, new cfos_set().tx_limit);
        }

        [Fact]
        public void LineMaxima_ComeFromMaxrxAndMaxtxraw()
        {
            // Send writes raw service values directly: max_rx comes from maxrx and max_tx from
            // maxtxraw, while rx_limit keeps its unset -1.
            Send("set maxrx 100000");
            Send("set maxtxraw 20000");

            cfos_set c_set = new cfos_set();

            Assert.Equal(100000, c_set.max_rx);
            Assert.Equal(20000, c_set.max_tx);
            Assert.Equal(-1, c_set.rx_limit);
        }
    }

    public class StatInfosTests : ServiceTest
    {
        [Fact]
        public void Entries_AreParsed()
        {
            // The second entry lacks link speeds; entries keep the array's order.
            WriteData("stat_infos.json", "[{\"open\":1,\"conn_name\":\"LAN\",\"link_speed_rx\":1000000000,\"link_speed_tx\":500000000},{\"open\":0,\"conn_name\":\"WLAN\"}]");

            List<stat_info> stat_infos = new cfos_stat_infos().stat_infos;

            Assert.Equal(2, stat_infos.Count);
            Assert.Equal(1, stat_infos[0].open);
            Assert.Equal(1000000000, stat_infos[0].link_speed_rx);
            Assert.Equal(500000000, stat_infos[0].link_speed_tx);
            Assert.Equal(0, stat_infos[1].open);
        }

        [Fact]
        public void AnswerThatIsNotJson_LeavesListEmptyAndWritesLog()
        {
            WriteData("stat_infos.json", "[{\"open\":1}]");
            cfos_stat_infos c_stat_infos = new cfos_stat_infos();
            Assert.Single(c_stat_infos.stat_infos);
            // A refresh whose answer is not JSON empties the list instead of keeping the earlier
            // entry. It also writes exactly one new log holding the request and the raw response.
            WriteData("stat_infos.json", "service busy");

            c_stat_infos.refresh();

            Assert.Empty(c_stat_infos.stat_infos);
            string sLog = File.ReadAllText(Assert.Single(NewLogs()));
            Assert.Contains("<request>", sLog);
            Assert.Contains("stat_infos", sLog);
            Assert.Contains("<response>service busy</response>", sLog);
        }
    }

    public class TransmissionDataTests : ServiceTest
    {
        /// <summary>
        /// Monthly log named by the current year and month in yyyy-MM form.
        /// </summary>
        string sLogFile = "C:\\ProgramData\\cFos\\cFosSpeed\\logs\\" + DateTime.Now.ToString("yyyy-MM") + ".ini";

        [Fact]
        public void Connections_AreSummedPerProgram()
        {
            // Fields are split on spaces, and the eighth and ninth are tx and rx. So 12K counts as
            // 12000 and 3M as 3000000, giving chrome.exe 12000 + 1000 = 13000 tx and 3000000 +
            // 2000 = 3002000 rx. The last row has one field too few and is dropped, leaving two
            // programs.
            WriteData("connections.txt",
                "1 tcp out chrome.exe Web a b 12K 3M c d\n" +
                "2 tcp out chrome.exe Web a b 1000 2000 c d\n" +
                "3 udp out game.exe Games a b 5 6 c d\n" +
                "4 udp out short.exe Games a b 5 6 c\n");

            Dictionary<string, cfos_transmission_data.t_data> dData = new cfos_transmission_data().get_transmission_data();

            Assert.Equal(2, dData.Count);
            Assert.Equal(13000, dData["chrome.exe"].tx);
            Assert.Equal(3002000, dData["chrome.exe"].rx);
            Assert.Equal("Web", dData["chrome.exe"].type);
            Assert.Equal(5, dData["game.exe"].tx);
            Assert.Equal(6, dData["game.exe"].rx);
        }

        [Fact]
        public void TodaysSections_AreReadFromMonthlyLog()
        {
            string sToday = DateTime.Now.ToString("yyyy-MM-dd");
            // The other day is yesterday, or tomorrow on the first of the month, so it always
            // falls inside the same monthly file.
            string sOtherDay = DateTime.Now.AddDays(DateTime.Now.Day == 1 ? 1 : -1).ToString("yyyy-MM-dd");
            File.WriteAllText(sLogFile,
                "[programs " + sOtherDay + "]\nold.exe=1 2\n" +
                "[programs " + sToday + "]\nchrome.exe=100 200\ngame.exe=30 40\n" +
                "[protocols " + sToday + "]\nhttp=7 8\n" +
                "[totals " + sToday + "]\ntotal=130 240\n" +
                "[totals " + sOtherDay + "]\ntotal=9 9\n");
            cfos_transmission_data c_trans_data = new cfos_transmission_data();

            // Only sections dated today load: old.exe and the other day's total stay out, and
            // program keys keep file order.
            Assert.True(c_trans_data.refresh_transmission_all_data());

            Assert.Equal(new[] { "chrome.exe", "game.exe" }, c_trans_data.dTransProgramData.Keys.ToArray());
            Assert.Equal(100, c_trans_data.dTransProgramData["chrome.exe"].tx);
            Assert.Equal(200, c_trans_data.dTransProgramData["chrome.exe"].rx);
            Assert.Equal(8, c_trans_data.dTransProtocolData["http"].rx);
            Assert.Single(c_trans_data.dTransTotalData);
            Assert.Equal(240, c_trans_data.dTransTotalData["total"].rx);
        }

        [Fact]
        public void NoLogFile_GivesFalse()
        {
            Assert.False(new cfos_transmission_data().refresh_transmission_all_data());
        }
    }

    public class SettingTests : ServiceTest
    {
        [Fact]
        public void ClassLimit_IsAddedLoadedAndRemoved()
        {
            cfos_setting c_setting = new cfos_setting();

            // Rx and tx limits for the same program end up in one entry, which a new object reads
            // back as 5000 and 2000.
            c_setting.c_add_class_filter_limit(cfos.cRX, cfos.cType_PROG, "game.exe", 5000);
            c_setting.c_add_class_filter_limit(cfos.cTX, cfos.cType_PROG, "game.exe", 2000);

            cfos_setting.limit loaded = new cfos_setting().c_get_class_filter_info("game.exe");
            Assert.Equal(5000, loaded.iRx);
            Assert.Equal(2000, loaded.iTx);

            // Removing the rx limit leaves the entry with iRx -1. Removing tx as well removes the
            // entry, so the lookup gives null.
            c_setting.c_remove_class_filter_limit(cfos.cRX, cfos.cType_PROG, "game.exe");
            Assert.Equal(-1, new cfos_setting().c_get_class_filter_info("game.exe").iRx);
            c_setting.c_remove_class_filter_limit(cfos.cTX, cfos.cType_PROG, "game.exe");
            Assert.Null(c_setting.c_get_class_filter_info("game.exe"));
            Assert.Null(new cfos_setting().c_get_class_filter_info("game.exe"));
        }

        [Fact]
        public void BlockFilter_IsAddedFoundAndRemoved()
        {
            cfos_setting c_setting = new cfos_setting();
            // first.exe is added before game.exe, so a removal that hit the wrong entry would make
            // the last assertion fail.
            c_setting.c_add_block_filter_limit(cfos.cType_PROG, "first.exe");
            c_setting.c_add_block_filter_limit(cfos.cType_PROG, "game.exe");
            Assert.True(c_setting.c_get_block_filter_limit(cfos.cType_PROG, "game.exe"));

            c_setting.c_remove_block_filter_limit(cfos.cType_PROG, "game.exe");

            Assert.False(c_setting.c_get_block_filter_limit(cfos.cType_PROG, "game.exe"));
            Assert.True(c_setting.c_get_block_filter_limit(cfos.cType_PROG, "first.exe"));
        }

        [Fact]
        public void Priority_UserEntryOverSettings()
        {
            // game.exe is level 1 from [highprogs] in the settings file; the user file starts with
            // only an empty section.
            File.WriteAllText(sSettingsIni, "[highprogs]\ngame.exe=Games,Game\n");
            File.WriteAllText(sUserIni, "[normalprogs]\n");
            cfos_setting c_setting = new cfos_setting();
            Assert.Equal(1, c_setting.c_get_priority_info("game.exe").iLevel);

            // Level 0 is written to the user file under [higherprogs] and wins over the settings
            // file.
            c_setting.c_add_priority("Games", 0, "game.exe", "Game");

            Assert.Contains("[higherprogs]" + Environment.NewLine + "game.exe=Games,Game", File.ReadAllText(sUserIni));
            Assert.Equal(0, new cfos_setting().c_get_priority_info("game.exe").iLevel);

            // Choosing the level the settings file already gives drops the user entry instead of
            // writing a duplicate.
            c_setting.c_add_priority("Games", 1, "game.exe", "Game");

            Assert.DoesNotContain("game.exe", File.ReadAllText(sUserIni));
            Assert.False(c_setting.dUserPriority.ContainsKey("game.exe"));
            Assert.Equal(1, new cfos_setting().c_get_priority_info("game.exe").iLevel);
        }

        [Fact]
        public void Priority_UnderTurkishCulture_UsesTheInvariantKey()
        {
            File.WriteAllText(sSettingsIni, "[highprogs]\nIDLE.exe=Other,Idle\n");
            File.WriteAllText(sUserIni, "[normalprogs]\n");
            CultureInfo oldCulture = CultureInfo.CurrentCulture;
            // Under tr-TR, lower-casing IDLE gives a dotless ı, so a key lower-cased by the
            // current culture would not match IDLE.exe. The lookups must still find it, and level
            // 3 goes under [lowprogs].
            CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                cfos_setting c_setting = new cfos_setting();
                c_setting.c_add_priority("Other", 0, "IDLE.exe", "Idle");
                Assert.Equal(0, c_setting.c_get_priority_info("IDLE.exe").iLevel);

                c_setting.c_add_priority("Other", 3, "IDLE.exe", "Idle");

                Assert.Equal(3, c_setting.c_get_priority_info("IDLE.exe").iLevel);
                Assert.Contains("[lowprogs]" + Environment.NewLine + "IDLE.exe=Other,Idle", File.ReadAllText(sUserIni));
            }
            finally
            {
                CultureInfo.CurrentCulture = oldCulture;
            }
        }

        [Fact]
        public void Priority_RemoveAndRemoveAll_EmptyUserIni()
        {
            // other.exe is loaded from the file, not added by this object, yet remove-all must
            // clear it as well.
            File.WriteAllText(sUserIni, "[lowprogs]\nother.exe=Other,Other\n");
            cfos_setting c_setting = new cfos_setting();
            c_setting.c_add_priority("Games", 4, "game.exe", "Game");

            c_setting.c_remove_priority("game.exe");

            Assert.DoesNotContain("game.exe", File.ReadAllText(sUserIni));
            Assert.Null(new cfos_setting().c_get_priority_info("game.exe"));

            c_setting.c_remove_all_priority();

            Assert.DoesNotContain("other.exe", File.ReadAllText(sUserIni));
            Assert.Empty(new cfos_setting().dUserPriority);
        }
    }

    public class IplistTests : ServiceTest
    {
        const string sRegPath = @"SOFTWARE\cFos\cFosSpeed";

        public IplistTests()
        {
            // Points the registry value program_data_dir at the test folder, with a trailing
            // separator, so cfos_iplist uses this folder's user.ini. Writing under
            // HKEY_LOCAL_MACHINE needs an elevated run.
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(sRegPath).SetValue("program_data_dir", sFolder + Path.DirectorySeparatorChar);
            // An empty [iplist] section is followed by another section whose line must survive a
            // clear.
            File.WriteAllText(Path.Combine(sFolder, "user.ini"), "[iplist]\n[other]\nkeep=1\n");
        }

        public override void Dispose()
        {
            Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sRegPath, true).DeleteValue("program_data_dir");
            base.Dispose();
        }

        [Fact]
        public void Entries_AreAddedNewestFirstAndCleared()
        {
            cfos_iplist c_iplist = new cfos_iplist();
            Assert.Empty(c_iplist.sIplists);

            // Two entries added in one call come back newest first and are written as ipfilter=
            // lines.
            c_iplist.set_iplist_ex(new List<string> { "10.0.0.1", "10.0.0.2" });

            Assert.Equal(new[] { "10.0.0.2", "10.0.0.1" }, c_iplist.sIplists);
            Assert.Contains("ipfilter=10.0.0.2", File.ReadAllText(Path.Combine(sFolder, "user.ini")));

            c_iplist.clear();

            Assert.Empty(c_iplist.sIplists);
            string[] sLines = File.ReadAllLines(Path.Combine(sFolder, "user.ini"));
            // Clear removes only the ipfilter lines: the section headers and keep=1 remain, in
            // order.
            Assert.Equal(new[] { "[iplist]", "[other]", "keep=1" }, sLines);
        }
    }

    public class NoServiceTests : ServiceTest
    {
        [Fact]
        public void NothingListening_OptionsOffAndNoStatistics()
        {
            // Shape is turned on and saved, and stat data is present. So the off options and empty
            // list below can only come from having no service to ask, and constructing the objects
            // must not throw.
            Send("gset shape 1 -save");
            WriteData("stat_infos.json", "[{\"open\":1}]");
            service.Stop();
            try
            {
                cfos_gset c_gset = new cfos_gset();
                Assert.False(c_gset.shape);
                Assert.False(c_gset.user1);
                Assert.Empty(new cfos_stat_infos().stat_infos);
            }
            finally
            {
                service.Start();
            }
        }
    }
}
