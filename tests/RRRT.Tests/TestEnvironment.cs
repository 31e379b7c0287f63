using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RRRT.Tests
{
    /// <summary>
    /// The radio stand-in (stubs/radio_server.py), started once for all the tests on a free port;
    /// the program reaches it through http_proxy, as in the README's start command.
    /// </summary>
    public class RadioServer : IDisposable
    {
        public readonly int Port;
        Process process;

        public RadioServer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
            Start();
        }

        public void Start()
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs", "radio_server.py");
            process = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + Port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            process.BeginErrorReadLine();
            process.StandardOutput.ReadLine(); // listening
        }

        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
        }
    }

    [CollectionDefinition("radio")]
    public class RadioCollection : ICollectionFixture<RadioServer>
    {
    }

    /// <summary>
    /// A working folder of each test's own, holding the runtime files and a Setting folder, made
    /// the current folder while the test runs.
    /// </summary>
    public class WorkFolder : IDisposable
    {
        public readonly string Dir;
        readonly string previous = Directory.GetCurrentDirectory();

        public WorkFolder()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Dir = Path.Combine(Path.GetTempPath(), "rrrt-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Dir, "Setting"));
            foreach (string pattern in new[] { "*.txt", "task_*.xml" })
            {
                foreach (string file in Directory.GetFiles(bin, pattern))
                    File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            }
            Directory.SetCurrentDirectory(Dir);
        }

        public string PathOf(params string[] parts)
        {
            return Path.Combine(Dir, Path.Combine(parts));
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// The page's calls on Form1 (window.external), and what it sends.
    /// </summary>
    static class Page
    {
        /// <summary>The broadcast day after today's (a broadcast day runs 05:00 to 29:00).</summary>
        public static DateTime Tomorrow
        {
            get { return DateTime.Now.AddHours(-5).Date.AddDays(1); }
        }

        /// <summary>A programme of TBS (service 1) as the page sends it to be reserved.</summary>
        public static object Programme(DateTime start, uint seconds, string title, string preset, int param1 = 0)
        {
            return new
            {
                StartTime = start.ToString("yyyy-MM-ddTHH:mm:ss") + "Z",
                DurationSecond = seconds,
                param1 = param1,
                Title = title,
                StationName = "TBSラジオ",
                ServiceID = 1,
                Comment = "劇団ほしぞら",
                RecFilePath = preset,
                RecFileNameList = new string[0]
            };
        }

        /// <summary>Settings with the command presets 録音 (60 s before) and 終了後 (60 s after the end).</summary>
        public static TaskSettings SavePresets(bool join = false)
        {
            string args = "%title% %st_id% %duration_min% %datetime% %margin%";
            TaskSettings ts = new TaskSettings { AutoReserve_joinprogram = join };
            ts.CmdPreset.Add(new TaskCommand { Name = "録音", Command = "/usr/bin/rec", Arguments = args, Margin = "60" });
            ts.CmdPreset.Add(new TaskCommand { Name = "終了後", Command = "/usr/bin/rec", Arguments = args, Margin = "60", AfterExecute = true });
            TaskSkedulerSettings.save(ts);
            return ts;
        }

        public static JObject Get(Form1 form, string query)
        {
            return JObject.Parse(form.cgi_get("/cgi?" + query));
        }

        public static JArray Reserves(Form1 form)
        {
            return (JArray)Get(form, "cmd=SendEnumReserve")["result"];
        }

        public static JObject Post(Form1 form, string cmd, object param)
        {
            string json = param as string ?? JsonConvert.SerializeObject(param);
            return JObject.Parse(form.cgi_post("/cgi", "cmd=" + cmd + "&param=" + Uri.EscapeDataString(json)));
        }
    }
}
