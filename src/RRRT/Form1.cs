/*
 * Hosts a local HTML page in a WebBrowser and exposes the form to the page's script through
 * ObjectForScripting, so script can call cgi_get, cgi_post, getItem, setItem and delete_cache.
 * Each cgi call reaches cgi_exec, which parses a URL-encoded query string, dispatches on its "cmd"
 * value to the current RadioEpg instance or to JSON files under Setting, and wraps the outcome in
 * a JSON status object through response. A string dictionary plays the role of the page's
 * localStorage: it is loaded from disk in the constructor, changed in memory by setItem, and
 * written back when the form closes, together with the window bounds and state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Web;
using System.Collections.Specialized;
using Newtonsoft.Json;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace RRRT {
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class Form1 : Form
	{
		/// <summary>
		/// Resolved against the process's current working directory, not the executable's folder.
		/// </summary>
		private static string localStorage_filename = @"\Setting\localStorage.json";
		/// <summary>
		/// Replaced by delete_cache; every cgi command uses whichever instance is current.
		/// </summary>
		private RadioEpg radio;
		private TaskSkeduler task = new TaskSkeduler();
		private Dictionary<String,String> localStorage = new Dictionary<string,string>();

		public Form1()
		{
			InitializeComponent();
			// Bounds are applied before WindowState, so a window that opens maximized still
			// returns to the saved normal rectangle when restored.
			this.Bounds = global::RRRT.Properties.Settings.Default.Bounds;
			WindowState = global::RRRT.Properties.Settings.Default.WindowState;
			this.FormClosing += this.Form1_FormClosing;

			TaskSkedulerSettings.load();
			localStorage_load();
			// WebBrowserはCOMクライアント
			webBrowser1.ObjectForScripting = this;
			webBrowser1.Navigate(System.IO.Directory.GetCurrentDirectory()+@"\public_html\index.html");
			radio = new RadioEpg();
			radio.init();
		}
		private void Form1_FormClosing(Object sender, FormClosingEventArgs e) {
			localStorage_save();
			this.savesttings();
			// When minimized or maximized, RestoreBounds is saved instead, so the stored size is
			// always the normal-state one.
			if (this.WindowState == FormWindowState.Normal) {
				global::RRRT.Properties.Settings.Default.Bounds = this.Bounds;
			} else {
				global::RRRT.Properties.Settings.Default.Bounds = this.RestoreBounds;
			}
			global::RRRT.Properties.Settings.Default.WindowState = WindowState;
			global::RRRT.Properties.Settings.Default.Save();
		}

		private void savesttings() {
		}

		private void Form1_Load(object sender, EventArgs e)
		{
		}

		private void button_apply_Click(object sender, EventArgs e)
		{
		    this.savesttings();
		}
		private void button_web_back_Click(object sender, EventArgs e) {
			this.webBrowser1.GoBack();
		}
		public void dbg(String text) {
			Console.WriteLine("dbg:" + text);
		}
		public String cgi_get(String url) {
			Console.WriteLine("url:" + url);
			// Only the text after the first five characters of url is parsed, so url must be at
			// least five characters long or Substring throws.
			return this.cgi_exec(url.Substring(5));
		}
		/// <summary>
		/// The url argument is only logged; the command and its arguments come from param alone.
		/// </summary>
		public String cgi_post(String url,String param) {
			Console.WriteLine("url:" + url);
			Console.WriteLine("param:" + param);
			return this.cgi_exec(param);
		}
		/// <summary>
		/// A missing key returns an empty string, so script cannot tell an absent key from one
		/// stored as "".
		/// </summary>
		public String getItem(String key) {
			Console.WriteLine("getItem:"+key);
			if (!localStorage.ContainsKey(key)) {
				return "";
			}
			return localStorage[key];
		}
		/// <summary>
		/// Overwrites any existing key; nothing reaches disk until the form closes.
		/// </summary>
		public void setItem(string key,string value) {
			localStorage[key] = value;
		}

        public void delete_cache(string text)
        {
			Console.WriteLine("delete_cache:" + text);
			// The old instance clears its cache first; a fresh RadioEpg is then built and
			// initialised for later commands.
			radio.epgcache_delete();
			radio = null;
			radio = new RadioEpg();
			radio.init();
			// The refresh is handed back to the UI thread, which owns the browser control. The
			// 10 ms sleep only lets this call return to the page script first.
			Task.Run(() =>
			{
				System.Threading.Thread.Sleep(10);
				this.BeginInvoke(new MethodInvoker(this.webBrowser1.Refresh));
				return;
			});
		}

        private void localStorage_save() {
			// Rewrites the whole file as one JSON object in UTF-8 without a byte-order mark.
			StreamWriter sw = new StreamWriter(System.IO.Directory.GetCurrentDirectory()+ "\\" + localStorage_filename,false,new System.Text.UTF8Encoding(false));
			sw.WriteLine(JsonConvert.SerializeObject(localStorage));
			sw.Close();
		}
		private void localStorage_load() {
			try {
				// Only a missing file is tolerated, which leaves the dictionary empty; other I/O
				// or JSON errors propagate out of the constructor.
				FileStream inFile = new FileStream(System.IO.Directory.GetCurrentDirectory() + "\\" + localStorage_filename, FileMode.Open);
				StreamReader sr = new StreamReader(inFile);
				string writedJson = sr.ReadToEnd();
				sr.Close();
				inFile.Close();
				localStorage = JsonConvert.DeserializeObject<Dictionary<String,String>>(writedJson);
			} catch (System.IO.FileNotFoundException) {
			}

		}
		private String cgi_exec(String paramtext) {
			MemoryStream output = new MemoryStream();
			NameValueCollection param = new NameValueCollection();
			String cmd;

			if (paramtext.Length > 0) {

				// Each pair must contain '=', or val[1] throws; text after a second '=' is
				// dropped. A repeated key is kept twice, and Get then returns both values joined
				// by a comma.
				string[] vals = paramtext.Split('&');
				foreach (string v in vals) {
					string[] val = v.Split('=');
					string key = val[0];
					string data = HttpUtility.UrlDecode(val[1]);
					param.Add(key, data);
				}
			}

			// Empty input leaves cmd null, which falls through to "NOT FOUND".
			cmd = param.Get("cmd");
			StreamWriter osw;
			osw = new StreamWriter(output);

			// Writes nothing, so the caller receives an empty string.
			if (cmd == "dummy") {

			} else if (cmd == "ls_store") {
				String data;
				data = param.Get("param");
				// A file of its own: Form1_FormClosing rewrites localStorage_filename from the
				// in-memory dictionary.
				FileStream outFile = new FileStream(System.IO.Directory.GetCurrentDirectory()+ @"\Setting\localstorage_backup.json", System.IO.FileMode.Create);
				StreamWriter sw = new StreamWriter(outFile);
				sw.WriteLine(data);
				sw.Close();
				outFile.Close();
				response(osw, "OK");
			}else if (cmd == "ls_restore") {
				try {
					FileStream inFile = new FileStream(System.IO.Directory.GetCurrentDirectory() + @"\Setting\localstorage_backup.json", System.IO.FileMode.Open);
					StreamReader sr = new StreamReader(inFile);
					String writedJson = sr.ReadToEnd();
					sr.Close();
					inFile.Close();
					response(osw, writedJson);
				} catch (System.IO.FileNotFoundException) {
					response(osw, null);
				}
			} else if (cmd == "SendEnumRadioService") {
				String resultString = radio.enum_station();
				response(osw, resultString);

			} else if (cmd == "SendEnumRadioPgInfo") {
				String resultString;
				// The hex service id keeps only its low 32 bits: "100000005" parses to 0x100000005
				// and becomes 5.
				ulong key = Convert.ToUInt64(param.Get("service"), 16);
				resultString = radio.enum_pginfo((UInt32)(key & 0xffffffff));
				response(osw, resultString);
			} else if (cmd == "SendEnumOldPgInfo") {
				String resultString;
				ulong key = Convert.ToUInt64(param.Get("service"), 16);
				// DateTime.Parse follows the current culture's date format.
				DateTime date = DateTime.Parse(param.Get("date"));
				resultString = radio.enum_oldpginfo((UInt32)(key & 0xffffffff),date);
				response(osw, resultString);
			} else if (cmd == "SendAddTaskReserve") {
				String resultString;
				resultString = radio.task_reserve(param.Get("param"));
				response(osw, resultString);
			} else if (cmd == "SendEnumReserve") {
				String resultString;
				resultString = radio.task_enum_reserve();
				response(osw, resultString);
			} else if (cmd == "SendDelReserve") {
				String resultString;
				resultString = radio.task_delete_reserve(param.Get("param"));

				response(osw, resultString);
			} else if (cmd == "SendDisableReserve") {
				String resultString;
				resultString = radio.task_disable_reserve(param.Get("param"));

				response(osw, resultString);
			} else if (cmd == "timefree") {

				String resultString;
				resultString = radio.timefree(param.Get("param"));
				response(osw, resultString);
			} else if (cmd == "getPreset") {
				String resultString;
				resultString = radio.getPreset();
				response(osw, resultString);
			} else if (cmd == "SendUpdateAutoReserve") {

				String data;

				data = param.Get("param");

				// The page's text is stored unchecked; SendEnumAutoReserve later returns it
				// verbatim.
				FileStream outFile = new FileStream(System.IO.Directory.GetCurrentDirectory() + @"\Setting\autoreserve.json", System.IO.FileMode.Create);
				StreamWriter sw = new StreamWriter(outFile);
				sw.WriteLine(data);
				sw.Close();
				outFile.Close();
				response(osw, "OK");
			} else if (cmd == "SendEnumAutoReserve") {
				try {
					FileStream inFile = new FileStream(System.IO.Directory.GetCurrentDirectory() + @"\Setting\autoreserve.json", System.IO.FileMode.Open);
					StreamReader sr = new StreamReader(inFile);
					String writedJson = sr.ReadToEnd();
					sr.Close();
					inFile.Close();
					// The raw file becomes the "result" value, so it must hold valid JSON for the
					// reply to parse.
					response(osw, writedJson);
				} catch (System.IO.FileNotFoundException) {
					response(osw, null);
				}
			} else if (cmd == "SendSearchPg") {

				String resultString;
				resultString = radio.search_program(param.Get("param"));
				response(osw, resultString);
			} else if (cmd == "autoreserve_exec") {

				String resultString;
				// Called with null, the same argument for every request from the page.
				resultString = radio.autoreserve_exec(null);
				response(osw, resultString);
			} else if (cmd == "exec_app") {

				String resultString;
				resultString = radio.exec_app(param.Get("param"));
				response(osw, resultString);
			} else {
				// The only reply that is not JSON.
				osw.WriteLine("NOT FOUND");
			}
			// Flush moves the writer's buffered text into the MemoryStream; without it the decoded
			// string could be empty or truncated.
			osw.Flush();
			String str = new UTF8Encoding(false).GetString(output.ToArray());
			output.Close();

			return str;
		}

		public void response(StreamWriter sw, String result) {
			// Null, empty and "NG" all become an NG status. Any other text is inserted raw as the
			// result value, so "[1,2]" yields {"status":"OK","result":[1,2]}.
			if ((result == null) || (result.Length == 0) || (result == "NG")) {
				sw.Write("{\"status\":\"NG\"}");

			} else if (result == "OK") {
				sw.Write("{\"status\":\"OK\"}");
			} else {
				String s = "{\"status\":\"OK\",\"result\":";
				s += result;
				s += "}";
				sw.Write(s);
			}


		}

        private void toolStripButton1_Click(object sender, EventArgs e)
        {
			this.webBrowser1.GoBack();
		}

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
			this.webBrowser1.Refresh();
		}

        private void toolStripButton3_Click(object sender, EventArgs e)
        {
			// Shown modally with this form as owner; it is disposed only after the user closes it.
			Form_TaskSetting dlg = new Form_TaskSetting();
			dlg.ShowDialog(this); // モーダルとして起動
			dlg.Dispose();
		}
    }
}
