/*
 * Tests automatic reservation end to end against the shared radio fixture. Conditions are saved
 * either as Setting\autoreserve.json or through the page's SendUpdateAutoReserve command. They are
 * then run by the program's /delayreserve entry or by the page's autoreserve_exec command. Each
 * test runs inside a WorkFolder. Results are checked in three places: the reservations read back,
 * the returned log text and autoreserve_log.txt.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RRRT.Tests
{
    /// <summary>
    /// Joining the radio collection lets xUnit inject its RadioServer fixture and run these tests
    /// one at a time with the others in it.
    /// </summary>
    [Collection("radio")]
    public class AutoReserveTests
    {
        public AutoReserveTests(RadioServer server)
        {
        }

        /// <summary>An auto-reservation condition on TBS, as the page's 条件に追加 makes it.</summary>
        static object Condition(string tag, string keyword, string delayCheck = "", int delayHour = 0)
        {
            // DayOfWeek 0 means no day filter: the search test gets eight hits without one. The
            // later check stays off unless delayCheck is given.
            return new
            {
                Tag = tag, Keyword = keyword, NotWord = "", Station = "TBS", Command = "録音",
                SearchTitle = 1, SearchPfm = 0, SearchExplan = 0, DayOfWeek = 0,
                DelayReserveCheck = delayCheck, DelayReserveHour = delayHour
            };
        }

        static JArray Search(Form1 form, object condition)
        {
            return (JArray)Page.Post(form, "SendSearchPg", condition)["result"];
        }

        static DateTime Drama
        {
            // Tomorrow at 20:00, where part (1) of the drama starts and runs for 1800 s; part (2)
            // follows at 20:30.
            get { return Page.Tomorrow.AddHours(20); }
        }

        [Fact]
        public void ScheduledStartReservesTheConditionsOfItsTag()
        {
            using (var work = new WorkFolder())
            {
                Page.SavePresets();
                File.WriteAllText(work.PathOf("Setting", "autoreserve.json"),
                    JsonConvert.SerializeObject(new[] { Condition("夜 ドラマ", "星の海&(1)"), Condition("音楽", "ミュージック・ナイト") }));

                // Runs Main as the scheduled task would. Main joins the arguments after
                // /delayreserve with spaces into the tag 夜 ドラマ, so the 音楽 condition's hit is not
                // reserved.
                typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "/delayreserve", "夜", "ドラマ" } });

                ReserveData[] reserves = new TaskSkeduler().readTask();
                Assert.Contains(reserves, r => r.Title == "ラジオドラマ 星の海(1)" && r.StartTime == Drama && r.DurationSecond == 1800);
                Assert.DoesNotContain(reserves, r => r.Title == "ミュージック・ナイト");
                Assert.Contains("予約成功:ラジオドラマ 星の海(1) TBSラジオ " + Drama.ToString("yyyy/MM/dd HH:mm:ss") + " 条件番号(1)",
                    File.ReadAllText(work.PathOf("Setting", "autoreserve_log.txt")));
            }
        }

        [Fact]
        public void ConditionsSavedByThePageComeBack()
        {
            using (var work = new WorkFolder())
            using (var form = new Form1())
            {
                Assert.Equal("NG", (string)Page.Get(form, "cmd=SendEnumAutoReserve")["status"]);
                JArray conditions = JArray.FromObject(new[] { Condition("夜", "星の海&(1)"), Condition("確認", "ナイター", "1", 3) });

                Assert.Equal("OK", (string)Page.Post(form, "SendUpdateAutoReserve", conditions.ToString(Formatting.None))["status"]);

                Assert.True(JToken.DeepEquals(conditions, Page.Get(form, "cmd=SendEnumAutoReserve")["result"]));
            }
        }

        [Fact]
        public void SearchJoinsWordsByOrAndAndLeavesOutExcludedWordsAndOtherDays()
        {
            using (var work = new WorkFolder())
            using (var form = new Form1())
            {
                // & requires both words, so only part (2) matches, eight times across the days
                // searched.
                JArray both = Search(form, new { Keyword = "星の海&(2)", Station = "TBS" });
                Assert.Equal(8, both.Count);
                Assert.All(both, e => Assert.Equal("ラジオドラマ 星の海(2)", (string)e["ShortInfo"]["event_name"]));

                // A space means either word, NotWord drops every title containing (1), and Station
                // takes a comma list.
                JArray either = Search(form, new { Keyword = "星の海 ナイター", NotWord = "(1)", Station = "TBS,QRR" });
                Assert.Equal(new[] { "ナイター中継", "ラジオドラマ 星の海(2)" }, either.Select(e => (string)e["ShortInfo"]["event_name"]).Distinct().OrderBy(t => t));
                Assert.Equal("ナイター", (string)either.First(e => (string)e["ShortInfo"]["event_name"] == "ナイター中継")["SearchWord"]);

                // With title search off and SearchPfm on, the performer text is matched instead,
                // giving sixteen hits.
                JArray performers = Search(form, new { Keyword = "劇団ほしぞら", Station = "TBS", SearchTitle = 0, SearchPfm = 1 });
                Assert.Equal(16, performers.Count);

                // DayOfWeek is a bit mask indexed by System.DayOfWeek with Sunday as 0. If
                // tomorrow is Tuesday the mask is 1 << 2 = 4, which leaves tomorrow's two parts in
                // start order.
                JArray tomorrow = Search(form, new { Keyword = "星の海", Station = "TBS", DayOfWeek = 1 << (int)Page.Tomorrow.DayOfWeek });
                Assert.Equal(new[] { Drama, Drama.AddMinutes(30) }, tomorrow.Select(e => (DateTime)e["start_time"]));
            }
        }

        [Fact]
        public void AutoReservationReservesTheHitsAndReturnsItsLog()
        {
            using (var work = new WorkFolder())
            {
                Page.SavePresets();
                using (var form = new Form1())
                {
                    Page.Post(form, "SendUpdateAutoReserve", new[] { Condition("夜", "星の海") });

                    // The page command returns the run's log with <br/> between lines; the log
                    // file also gets 自動予約終了.
                    string log = (string)Page.Get(form, "cmd=autoreserve_exec")["result"];

                    Assert.Contains("予約成功:ラジオドラマ 星の海(2) TBSラジオ " + Drama.AddMinutes(30).ToString("yyyy/MM/dd HH:mm:ss") + " 条件番号(1)<br/>", log);
                    JArray reserves = Page.Reserves(form);
                    Assert.Contains(reserves, r => (string)r["Title"] == "ラジオドラマ 星の海(1)" && (DateTime)r["StartTime"] == Drama && (int)r["DurationSecond"] == 1800);
                    Assert.Contains(reserves, r => (string)r["Title"] == "ラジオドラマ 星の海(2)" && (DateTime)r["StartTime"] == Drama.AddMinutes(30));
                    Assert.Contains("自動予約終了", File.ReadAllText(work.PathOf("Setting", "autoreserve_log.txt")));
                }
            }
        }

        [Fact]
        public void AutoReservationJoinsNumberedPartsWhenSet()
        {
            using (var work = new WorkFolder())
            {
                Page.SavePresets(join: true);
                using (var form = new Form1())
                {
                    Page.Post(form, "SendUpdateAutoReserve", new[] { Condition("夜", "星の海") });

                    Page.Get(form, "cmd=autoreserve_exec");

                    JArray reserves = Page.Reserves(form);
                    // With join on, parts (1) and (2) become one reservation without the part
                    // number. It starts at 20:00 and runs 1800 + 1800 = 3600 s, and no separate
                    // 20:30 entry is made.
                    Assert.Contains(reserves, r => (string)r["Title"] == "ラジオドラマ 星の海" && (DateTime)r["StartTime"] == Drama && (int)r["DurationSecond"] == 3600);
                    Assert.DoesNotContain(reserves, r => (DateTime)r["StartTime"] == Drama.AddMinutes(30));
                }
            }
        }

        [Fact]
        public void AutoReservationRegistersALaterCheckWhenAskedAndTheCheckIsMoreThanAnHourAhead()
        {
            using (var work = new WorkFolder())
            {
                Page.SavePresets();
                using (var form = new Form1())
                {
                    // DelayReserveCheck "1" with DelayReserveHour 2 asks for a check two hours
                    // after the broadcast, instead of reserving now.
                    Page.Post(form, "SendUpdateAutoReserve", new[] { Condition("確認", "星の海&(1)", "1", 2) });

                    string log = (string)Page.Get(form, "cmd=autoreserve_exec")["result"];

                    Assert.Contains("放送後予約:ラジオドラマ 星の海(1) TBSラジオ " + Drama.ToString("yyyy/MM/dd HH:mm:ss"), log);
                    JArray reserves = Page.Reserves(form);
                    Assert.DoesNotContain(reserves, r => (string)r["Title"] == "ラジオドラマ 星の海(1)" && (DateTime)r["StartTime"] == Drama);
                    // The check appears as an entry titled 予約実行: followed by the start time as
                    // yyyyMMddHHmmss and the keyword with its part number.
                    JToken check = reserves.Single(r => (string)r["Title"] == "予約実行:" + Drama.ToString("yyyyMMddHHmmss") + "-星の海 (1)");
                    Assert.Equal("確認", (string)check["RecFileNameList"][0]);
                    // 60 s of margin and a minute before the start, then two hours later
                    Assert.Equal(Drama.AddMinutes(118), (DateTime)check["StartTimeEpg"]);
                }
            }
        }
    }
}
