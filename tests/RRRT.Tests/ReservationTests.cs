/*
 * Drives the reservation commands the page sends to Form1 through Page.Post, then checks the
 * reservation list Form1 reports and the task XML files written under Tasks/RRRT in each test's
 * own work folder. Most tests save the two command presets first and then post programmes naming
 * one of them. The name that results, title-yyyyMMddHHmmss-preset, is the key that later disable,
 * delete and task lookups use. The last test posts to exec_app and waits for the application
 * preset to write its file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RRRT.Tests
{
    [Collection("radio")]
    public class ReservationTests
    {
        public ReservationTests(RadioServer server)
        {
        }

        /// <summary>A node of a task that the Task Scheduler stand-in keeps.</summary>
        static XmlNode TaskNode(WorkFolder work, string name, string path)
        {
            // Reads Tasks/RRRT/<name>.xml, so name must be the full reservation name with its
            // stamp and preset.
            XmlDocument doc = new XmlDocument();
            doc.Load(work.PathOf("Tasks", "RRRT", name + ".xml"));
            // The task schema is a default namespace, and XPath matches namespaced elements only
            // through a prefix, so t is bound to it.
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("t", "http://schemas.microsoft.com/windows/2004/02/mit/task");
            // Each step gets the prefix: Triggers/TimeTrigger/StartBoundary becomes
            // /t:Task/t:Triggers/t:TimeTrigger/t:StartBoundary, and a trigger kind the task lacks
            // gives null.
            return doc.SelectSingleNode("/t:Task/t:" + path.Replace("/", "/t:"), ns);
        }

        [Fact]
        public void ReservationsAreAddedListedDisabledAndDeleted()
        {
            using (var work = new WorkFolder())
            {
                Page.SavePresets();
                using (var form = new Form1())
                {
                    DateTime start = Page.Tomorrow.AddHours(20);
                    Assert.Equal("OK", (string)Page.Post(form, "SendAddTaskReserve", new[] { Page.Programme(start, 1800, "ラジオドラマ 星の海(1)", "録音") })["status"]);
                    Assert.Equal("OK", (string)Page.Post(form, "SendAddTaskReserve", new[] { Page.Programme(start.AddHours(1), 10800, "ミュージック・ナイト", "録音", 34) })["status"]);

                    JArray list = Page.Reserves(form);
                    Assert.Equal(2, list.Count);
                    JToken once = list.Single(r => (string)r["Title"] == "ラジオドラマ 星の海(1)");
                    Assert.Equal("TBSラジオ", (string)once["StationName"]);
                    Assert.Equal(1, (int)once["ServiceID"]);
                    Assert.Equal(start, (DateTime)once["StartTime"]);
                    Assert.Equal(1800, (int)once["DurationSecond"]);
                    Assert.Equal("録音", (string)once["RecFileNameList"][0]);
                    Assert.Equal(0, (int)once["param1"]);
                    Assert.Equal(267011, (int)once["ReserveStatus"]);
                    Assert.Equal(0, (int)once["RecSetting"]["RecMode"]);
                    Assert.Equal(34, (int)list.Single(r => (string)r["Title"] == "ミュージック・ナイト")["param1"]);

                    // RecFilePath comes back as title, start stamp and preset joined by hyphens,
                    // not as the preset name that was posted, and the disable and delete commands
                    // take this string.
                    string name = (string)once["RecFilePath"];
                    Assert.Equal("ラジオドラマ 星の海(1)-" + start.ToString("yyyyMMddHHmmss") + "-録音", name);
                    Assert.Equal("OK", (string)Page.Post(form, "SendDisableReserve", new[] { name })["status"]);
                    JArray after = Page.Reserves(form);
                    // Disabling sets RecMode to 5 only on the named reservation; the other one
                    // keeps 0.
                    Assert.Equal(5, (int)after.Single(r => (string)r["RecFilePath"] == name)["RecSetting"]["RecMode"]);
                    Assert.Equal(0, (int)after.Single(r => (string)r["RecFilePath"] != name)["RecSetting"]["RecMode"]);

                    Assert.Equal("OK", (string)Page.Post(form, "SendDelReserve", new[] { name })["status"]);
                    Assert.Equal(new[] { "ミュージック・ナイト" }, Page.Reserves(form).Select(r => (string)r["Title"]));
                }
            }
        }
        [Fact]
        public void RegistTimesTheTaskByThePresetAndFillsItsArguments()
        {
            using (var work = new WorkFolder())
            {
                Page.SavePresets();
                using (var form = new Form1())
                {
                    DateTime start = Page.Tomorrow.AddHours(20);
                    string stamp = start.ToString("yyyyMMddHHmmss");
                    foreach (string preset in new[] { "録音", "終了後" })
                        Assert.Equal("OK", (string)Page.Post(form, "SendAddTaskReserve", new[] { Page.Programme(start, 1800, "ラジオドラマ 星の海(1)", preset) })["status"]);
                    string once = "ラジオドラマ 星の海(1)-" + stamp + "-録音";
                    // The 録音 preset's margin of 60 moves the trigger a minute early, so a 20:00:00
                    // start fires at 19:59:00; the trigger expires seven days after the start.
                    Assert.Equal(start.AddSeconds(-60).ToString("s"), TaskNode(work, once, "Triggers/TimeTrigger/StartBoundary").InnerText);
                    Assert.Equal(start.AddDays(7).ToString("s"), TaskNode(work, once, "Triggers/TimeTrigger/EndBoundary").InnerText);
                    // The 終了後 preset runs after the programme: 20:00:00 plus 1800 s plus the 60 s
                    // margin gives 20:31:00.
                    Assert.Equal(start.AddSeconds(1800 + 60).ToString("s"), TaskNode(work, "ラジオドラマ 星の海(1)-" + stamp + "-終了後", "Triggers/TimeTrigger/StartBoundary").InnerText);
                    Assert.Equal("/usr/bin/rec", TaskNode(work, once, "Actions/Exec/Command").InnerText);
                    // The placeholders expand in order: title, station id, 1800/60 = 30 minutes,
                    // start stamp and margin 60.
                    Assert.Equal("ラジオドラマ 星の海(1) TBS 30 " + stamp + " 60", TaskNode(work, once, "Actions/Exec/Arguments").InnerText);

                    // a start already past runs 10 s from now, and weekly at its own time
                    DateTime past = DateTime.Today.AddHours(DateTime.Now.Hour).AddHours(-2);
                    // past is the current full hour less two, so 14:37 gives 12:00, already over;
                    // the time is taken before posting so that the lower bound below holds.
                    DateTime before = DateTime.Now;
                    Assert.Equal("OK", (string)Page.Post(form, "SendAddTaskReserve", new[] { Page.Programme(past, 3600, "おはようラジオ", "録音") })["status"]);
                    DateTime run = DateTime.Parse(TaskNode(work, "おはようラジオ-" + past.ToString("yyyyMMddHHmmss") + "-録音", "Triggers/TimeTrigger/StartBoundary").InnerText);
                    // The task is set to run 10 s after the call, so its time lies between before
                    // + 9 s and now + 10 s.
                    Assert.InRange(run, before.AddSeconds(9), DateTime.Now.AddSeconds(10));
                    // Posting the same programme again with param1 127 replaces the same-named
                    // task with a calendar trigger at the original start less the margin, with no
                    // 10 s delay.
                    Assert.Equal("OK", (string)Page.Post(form, "SendAddTaskReserve", new[] { Page.Programme(past, 3600, "おはようラジオ", "録音", 127) })["status"]);
                    Assert.Equal(past.AddSeconds(-60).ToString("s"), TaskNode(work, "おはようラジオ-" + past.ToString("yyyyMMddHHmmss") + "-録音", "Triggers/CalendarTrigger/StartBoundary").InnerText);

                    Assert.Equal("NG", (string)Page.Post(form, "SendAddTaskReserve", new[] { Page.Programme(start, 1800, "ラジオドラマ 星の海(2)", "無いプリセット") })["status"]);

                    // Reposting the first programme with param1 34 overwrites its task file with a
                    // weekly calendar trigger.
                    Assert.Equal("OK", (string)Page.Post(form, "SendAddTaskReserve", new[] { Page.Programme(start, 1800, "ラジオドラマ 星の海(1)", "録音", 34) })["status"]);
                    XmlNode days = TaskNode(work, once, "Triggers/CalendarTrigger/ScheduleByWeek/DaysOfWeek");
                    // The day elements are sorted by name, so the expected Monday and Friday
                    // compare as Friday, Monday.
                    Assert.Equal(new[] { "Friday", "Monday" }, days.ChildNodes.Cast<XmlNode>().Select(d => d.LocalName).OrderBy(d => d));
                    Assert.Equal(start.AddSeconds(-60).ToString("s"), TaskNode(work, once, "Triggers/CalendarTrigger/StartBoundary").InnerText);
                }
            }
        }

        [Fact]
        public void PresetNamesForThePageComeFromTheSettings()
        {
            using (var work = new WorkFolder())
            using (var form = new Form1())
            {
                Assert.Equal("{\"cmdpreset\":[],\"apppreset\":[]}", Page.Get(form, "cmd=getPreset")["result"].ToString(Newtonsoft.Json.Formatting.None));

                TaskSettings ts = Page.SavePresets();
                ts.AppPreset.Add(new AppliCommand { Name = "再生", Command = "/usr/bin/player" });
                TaskSkedulerSettings.save(ts);
                // The form was created before these settings were saved and still reports them, so
                // getPreset reads the settings on each call, with names in saved order.
                Assert.Equal("{\"cmdpreset\":[\"録音\",\"終了後\"],\"apppreset\":[\"再生\"]}", Page.Get(form, "cmd=getPreset")["result"].ToString(Newtonsoft.Json.Formatting.None));
            }
        }

        [Fact]
        public void ApplicationPresetRunsAsTheFirstCallAfterAStart()
        {
            using (var work = new WorkFolder())
            {
                string output = work.PathOf("app.txt");
                TaskSettings ts = new TaskSettings();
                ts.AppPreset.Add(new AppliCommand { Name = "記録", Command = "/bin/sh", Arguments = "-c \"echo '%title%' %st_id% > " + output + "\"" });
                TaskSkedulerSettings.save(ts);
                using (var form = new Form1())
                {
                    // exec_app takes the programme object itself rather than an array, and its
                    // RecFilePath names the application preset.
                    Assert.Equal("OK", (string)Page.Post(form, "exec_app", Page.Programme(Page.Tomorrow.AddHours(20), 1800, "ラジオドラマ 星の海(1)", "記録"))["status"]);
                }
                // The application runs on its own, so the file is polled every 100 ms for up to 5
                // s.
                for (int i = 0; i < 50 && !File.Exists(output); i++) Thread.Sleep(100);
                Assert.Equal("ラジオドラマ 星の海(1) TBS\n", File.ReadAllText(output));
            }
        }
    }
}
