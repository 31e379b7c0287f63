/*
 * Checks the station list and programme guide commands that Form1 answers from the radio server.
 * It covers the station table written on first start, eight broadcast days of guide per station
 * kept in a cache file, the guide for service 9, past days looked up by date, and the timefree
 * command. The shared server is held so that one test can stop it to show the cache is read, and
 * then restart it for the tests that follow.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RRRT.Tests
{
    [Collection("radio")]
    public class StationGuideTests
    {
        readonly RadioServer server;

        public StationGuideTests(RadioServer server)
        {
            this.server = server;
        }

        static DateTime BroadcastDay(JToken e)
        {
            // Broadcast days start at 05:00, so 5 h are taken off before the date: 02:30 counts on
            // the previous day, while 05:00 counts on its own day.
            return ((DateTime)e["start_time"]).AddHours(-5).Date;
        }

        [Fact]
        public void FirstStartListsTheStationsOfEveryAreaOnceWithTheExternalOnes()
        {
            using (var work = new WorkFolder())
            using (var form = new Form1())
            {
                JArray list = (JArray)Page.Get(form, "cmd=SendEnumRadioService")["result"];

                // Every area's stations appear once each, followed by the three entries whose
                // remote_control_key_id is 0.
                Assert.Equal(new[] { "TBS", "QRR", "LFR", "FMT", "RN1", "ABC", "MBS", "OBC", "JOAK", "JOAB", "JOAK-FM" },
                    list.Select(s => (string)s["service_provider_name"]));
                Assert.Equal(new[] { 13, 13, 13, 13, 13, 27, 27, 27, 0, 0, 0 }, list.Select(s => (int)s["remote_control_key_id"]));
                Assert.Equal("NHKラジオ第1（東京）", (string)list[8]["service_name"]);
                // The table is saved to Setting/radio_station.json with the last entries included.
                Assert.Contains("\"JOAK-FM\"", File.ReadAllText(work.PathOf("Setting", "radio_station.json")));
            }
        }

        [Fact]
        public void RadikoGuideRunsFromTodayToAWeekAheadAndIsReusedFromTheCache()
        {
            using (var work = new WorkFolder())
            {
                JArray guide;
                using (var form = new Form1())
                {
                    guide = (JArray)Page.Get(form, "cmd=SendEnumRadioPgInfo&service=1")["result"];
                }
                DateTime today = DateTime.Now.AddHours(-5).Date;
                // The guide covers eight broadcast days, today through today + 7, with no gap.
                Assert.Equal(Enumerable.Range(0, 8).Select(i => today.AddDays(i)), guide.Select(BroadcastDay).Distinct().OrderBy(d => d));
                Assert.Contains(guide, e => (string)e["ShortInfo"]["event_name"] == "ラジオドラマ 星の海(1)" && (uint)e["durationSec"] == 1800);
                Assert.True(File.Exists(work.PathOf("cache", "epg_cache_TBS.json")));

                // With the server down, a new Form1 must answer from epg_cache_TBS.json with a
                // guide deep-equal to the fetched one; the finally block restarts the server for
                // later tests.
                server.Stop();
                try
                {
                    using (var form = new Form1())
                    {
                        Assert.True(JToken.DeepEquals(guide, Page.Get(form, "cmd=SendEnumRadioPgInfo&service=1")["result"]));
                    }
                }
                finally
                {
                    server.Start();
                }
            }
        }

        [Fact]
        public void GuideOfAStationAfterOneMissingFromTheStationTable()
        {
            using (var work = new WorkFolder())
            {
                // radiko's area guide holds a station that came after the table was built (QRR)
                new Form1().Dispose();
                // The first start wrote the table; its entry under key 2 is removed before the
                // next start reads the file.
                JObject table = JObject.Parse(File.ReadAllText(work.PathOf("Setting", "radio_station.json")));
                table.Remove("2");
                File.WriteAllText(work.PathOf("Setting", "radio_station.json"), table.ToString());
                using (var form = new Form1())
                {
                    JArray guide = (JArray)Page.Get(form, "cmd=SendEnumRadioPgInfo&service=3")["result"];
                    Assert.Contains(guide, e => (string)e["ShortInfo"]["event_name"] == "野球中継");
                }
            }
        }

        [Fact]
        public void NhkGuideComesFromItsApiAndAnUnknownServiceIsNG()
        {
            using (var work = new WorkFolder())
            using (var form = new Form1())
            {
                JArray guide = (JArray)Page.Get(form, "cmd=SendEnumRadioPgInfo&service=9")["result"];

                JToken news = guide.First(e => (string)e["ShortInfo"]["event_name"] == "ラジオ朝のニュース");
                // The programme keeps its 05:00 start and one hour length, and service_id echoes
                // the requested 9.
                Assert.Equal(5, ((DateTime)news["start_time"]).Hour);
                Assert.Equal(3600, (int)news["durationSec"]);
                Assert.Equal("アナウンサー", (string)news["ShortInfo"]["text_char"]);
                Assert.Equal(9, (int)news["service_id"]);
                Assert.Equal(8, guide.Select(BroadcastDay).Distinct().Count());

                // A service value that is not a decimal number gets the bare NG answer with no
                // result.
                Assert.Equal("{\"status\":\"NG\"}", form.cgi_get("/cgi?cmd=SendEnumRadioPgInfo&service=ff"));
            }
        }

        [Fact]
        public void PastGuideOfYesterdayAnswersThatDay()
        {
            using (var work = new WorkFolder())
            using (var form = new Form1())
            {
                DateTime yesterday = DateTime.Now.AddHours(-5).Date.AddDays(-1);
                // a station whose guide was not loaded yet, and a day older than eight days
                JArray mbs = (JArray)Page.Get(form, "cmd=SendEnumOldPgInfo&service=7&date=" + yesterday.ToString("yyyy/MM/dd"))["result"];
                // Only entries on yesterday's broadcast day are compared, in the order the answer
                // lists them.
                Assert.Equal(new[] { "朝の毎日", "昼の毎日", "夜の毎日", "深夜の毎日" },
                    mbs.Where(e => BroadcastDay(e) == yesterday).Select(e => (string)e["ShortInfo"]["event_name"]));
                JArray older = (JArray)Page.Get(form, "cmd=SendEnumOldPgInfo&service=1&date=" + yesterday.AddDays(-9).ToString("yyyy/MM/dd"))["result"];
                // Nine days before yesterday, the first entry starts at 05:00, the start of that
                // broadcast day.
                Assert.Equal(yesterday.AddDays(-9).AddHours(5), (DateTime)older[0]["start_time"]);
                // The current guide of service 6 is loaded first, so the past-day query below
                // follows a guide already fetched.
                Assert.Equal("OK", (string)Page.Get(form, "cmd=SendEnumRadioPgInfo&service=6")["status"]);

                JArray guide = (JArray)Page.Get(form, "cmd=SendEnumOldPgInfo&service=6&date=" + yesterday.ToString("yyyy/MM/dd"))["result"];

                Assert.Equal(new[] { "おはよう大阪", "お昼のラジオ", "野球ナイター", "深夜のラジオ" },
                    guide.Where(e => BroadcastDay(e) == yesterday).Select(e => (string)e["ShortInfo"]["event_name"]));
            }
        }

        [Fact]
        public void TimefreeOpensTheRadikoPageOfTheProgramme()
        {
            using (var work = new WorkFolder())
            using (var form = new Form1())
            {
                // Mono 6.8 runs a URL given to Process.Start as a program path from the working
                // folder and never reaches xdg-open: a program recording its call stands there.
                string url = "http://radiko.jp/#!/ts/TBS/20261213200000";
                string opened = work.PathOf("opened.txt");
                // The URL is read as a path relative to the work folder, and its folders are made
                // so the script can be written there.
                Directory.CreateDirectory(Path.GetDirectoryName(work.PathOf(url)));
                File.WriteAllText(work.PathOf(url), "#!/bin/sh\necho \"$0\" > " + opened + "\n");
                // Waiting here makes the script executable before timefree runs it.
                System.Diagnostics.Process.Start("chmod", "+x \"" + work.PathOf(url) + "\"").WaitForExit();

                // The date and ServiceID 1 must produce exactly the URL above for the script to be
                // found.
                Assert.Equal("OK", (string)Page.Post(form, "timefree", new { date = "20261213200000", ServiceID = 1 })["status"]);
                for (int i = 0; i < 50 && !File.Exists(opened); i++) Thread.Sleep(100);
                // $0 is the path the script was started by, so this shows the URL was run as a
                // program path.
                Assert.Equal(work.PathOf(url) + "\n", File.ReadAllText(opened));
            }
        }
    }
}
