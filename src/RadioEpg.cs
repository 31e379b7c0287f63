/*
 * Keeps a radio program guide for a set of stations and returns it to callers as JSON. init builds
 * the station table from a settings file, or else from area station lists fetched over HTTP plus a
 * tab-separated external table, and then loads cached guides from the cache folder. enum_pginfo
 * and enum_oldpginfo download XML or JSON schedules and merge them into per-station event lists
 * through convert or convert_nhk_json. Stations whose guides changed are tracked in
 * radio_epg_update and written back to the cache, and radio_epg_last records the day each station
 * was fetched. Every day here runs from 05:00 to 05:00 the next morning. The reservation methods
 * pass ReserveData to a task scheduler, and autoreserve_exec runs saved keyword searches over the
 * guide, reserves the programs that match and logs the outcome.
 */
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

class RadioEpg
{
    /// <summary>
    /// These paths are appended to the current directory, so the leading backslash gives
    /// &lt;cwd&gt;\Setting\radio_station.json. The cache names below are joined to the cache folder
    /// and a station tag.
    /// </summary>
    private static string radio_station_filename = "\\Setting\\radio_station.json";
    private static string epg_cache_folder = "\\cache";
    private static string epgcache_date_name = "epg_cache_lastupdate.json";
    private static string epgcache_name = "epg_cache_";
    /// <summary>
    /// Maps station id to station info. Ids added in this class are Count + 1, so they start at 1,
    /// and the lookups below treat 0 as "not found".
    /// </summary>
    private Dictionary<UInt32, RadioStationInfo> station_table = new Dictionary<UInt32, RadioStationInfo>();
    /// <summary>
    /// The live guide for each station id. Merges prune it to events that end after 05:00 eight
    /// days before the current broadcast day, and each station's list is saved to its own cache
    /// file.
    /// </summary>
    private Dictionary<UInt32, List<EpgEventInfo>> radio_epg = new Dictionary<UInt32, List<EpgEventInfo>>();
    /// <summary>
    /// Used as a set of station ids whose radio_epg entries changed since the last save. The value
    /// is always 1, and the set is cleared after each save pass.
    /// </summary>
    private Dictionary<UInt32, UInt32> radio_epg_update = new Dictionary<UInt32, UInt32>();
    /// <summary>
    /// Holds the broadcast day (yyyymmdd) on which each station was last fetched. 19700101 is
    /// written by epgcache_expire, which makes enum_pginfo refetch the station using its shorter
    /// two-day path.
    /// </summary>
    private Dictionary<UInt32, UInt32> radio_epg_last = new Dictionary<UInt32, UInt32>();
    /// <summary>
    /// The next event_id to hand out for each station. It is incremented with ++ and written to the
    /// cache date file, so ids keep rising across runs.
    /// </summary>
    private Dictionary<UInt32, UInt16> radio_epg_event_counter = new Dictionary<UInt32, UInt16>();
    /// <summary>
    /// Holds guides for days older than the eight-day window, fetched on demand by enum_oldpginfo.
    /// It holds only one target day at a time, identified by oldepg_datenum.
    /// </summary>
    private Dictionary<UInt32, List<EpgEventInfo>> old_epg = new Dictionary<UInt32, List<EpgEventInfo>>();
    private RRRT.TaskSkeduler task;
    /// <summary>
    /// One station's record in the cache date file. The file keys these records by station tag, not
    /// by id.
    /// </summary>
    private class EpgCacheInfo
    {
        public UInt32 lastupdate;
        public UInt16 event_id;
    }
    /// <summary>
    /// Rows of the external station table, keyed by their first column. Each row keeps all of its
    /// columns, at least five. enum_pginfo reads columns 3 and 4 as the NHK service id and area
    /// code.
    /// </summary>
    private Dictionary<string, List<string>> external_table;
    /// <summary>
    /// Returns 05:00 of the current broadcast day. Before 05:00 the clock still counts as the
    /// previous day: at 03:30 on the 10th it returns 05:00 on the 9th, and at 05:00 on the 10th it
    /// returns 05:00 on the 10th.
    /// </summary>
    public DateTime get_today()
    {
        DateTime d = DateTime.Now;
        if (d.Hour < 5) d = d.AddDays(-1);
        d = new DateTime(d.Year, d.Month, d.Day, 5, 0, 0);
        return d;
    }
    /// <summary>
    /// Encodes the broadcast day as yyyymmdd. For month 3, day 9 the result is year*10000 + 300 +
    /// 9, a number ending in 0309.
    /// </summary>
    public UInt32 get_todaynum()
    {
        DateTime d = get_today();
        return (UInt32)(d.Year * 10000 + d.Month * 100 + d.Day);
    }
    /// <summary>
    /// Uses the same encoding for any given time and moves times before 05:00 back one day. The
    /// time of day only matters for that shift.
    /// </summary>
    public UInt32 get_daynum(DateTime today)
    {
        if (today.Hour < 5) today = today.AddDays(-1);
        return (UInt32)(today.Year * 10000 + today.Month * 100 + today.Day);
    }
    /// <summary>
    /// Must run before the other methods, because they index station_table and rely on the cache
    /// state loaded here. Each call rebuilds the external table, the station table and the cache
    /// maps.
    /// </summary>
    public void init()
    {
        external_table = new Dictionary<string, List<string>>();

        //外部局定義
        try
        {
            // The file is Shift_JIS text split on tabs. Empty lines and lines starting with // or
            // ; are skipped, as are rows with fewer than five columns or an empty first column.
            StreamReader sr = new StreamReader("external_channel_table.txt", System.Text.Encoding.GetEncoding("Shift_JIS"));
            while (sr.Peek() >= 0)
            {
                string line = sr.ReadLine();
                if (line.Length == 0 || line.IndexOf("//") == 0 || line.IndexOf(";") == 0) continue;
                string[] words = line.Split('\x9');
                if (words.Length < 5 || words[0].Length == 0) continue;
                List<string> vec = new List<string>();
                for (int j = 0; j < words.Length; j++)
                {
                    vec.Add(words[j]);
                }
                external_table.Add(words[0], vec);
            }
            sr.Close();
        }
        catch (FileNotFoundException) { }

        station_table = new Dictionary<UInt32, RadioStationInfo>();
        //局定義
        try
        {
            // A missing station file is tolerated: station_table then stays the empty table
            // created above, and the block below rebuilds it from the network.
            FileStream fs = new FileStream(Directory.GetCurrentDirectory() + radio_station_filename, FileMode.Open);
            StreamReader sr = new StreamReader(fs);
            string msg = sr.ReadToEnd();
            sr.Close();
            fs.Close();
            station_table = JsonConvert.DeserializeObject<Dictionary<UInt32, RadioStationInfo>>(msg);
        }
        catch (FileNotFoundException) { }
        
        // The table is rebuilt only when no stations are known. Each area whose code starts with
        // JP is fetched, external stations are added after those, and the result is saved so that
        // later starts read the file instead.
        if (station_table.Count == 0)
        {
            station_table = new Dictionary<UInt32, RadioStationInfo>();

            //局定義ファイルから局一覧を作る
            StreamReader area = new StreamReader("radio_area.txt", System.Text.Encoding.GetEncoding("Shift_JIS"));
            while (area.Peek() >= 0)
            {
                string[] words = area.ReadLine().Split('\x9');
                if (words[0].IndexOf("JP")==0)
                {
                    // Each list is fetched synchronously and merged by station_convert, which
                    // skips tags already present. A station listed in several areas therefore
                    // keeps the first area it was seen in.
                    HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create("http://radiko.jp/v2/station/list/" + words[0] + ".xml");
                    req.Method = "GET";
                    HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                    Stream resStream = res.GetResponseStream();
                    station_convert(resStream);
                    resStream.Close();
                    res.Close();
                }
            }
            area.Close();

            //外部局ファイルも追加
            foreach (List<string> value in external_table.Values)
            {
                // External stations take the next id after the network stations. Column 1 becomes
                // the name, column 0 the tag and column 2 the area, so an area of NHK sends
                // enum_pginfo down the NHK path.
                UInt32 next_id = (UInt32)(station_table.Count + 1);
                RadioStationInfo radioStationInfo = new RadioStationInfo(next_id, value[1], value[0], value[2]);
                station_table.Add(next_id, radioStationInfo);
            }
            //局定義ファイルを作る
            StreamWriter sw = new StreamWriter(Directory.GetCurrentDirectory() + radio_station_filename, false, new System.Text.UTF8Encoding(false));
            sw.WriteLine(JsonConvert.SerializeObject(station_table));
            sw.Close();
        }

        //EPG情報を保存してるファイルを読み込む
        epgcache_load();
    }
    /// <summary>
    /// Reads a station list whose root carries an area_id attribute and whose children each have id
    /// and name elements. A tag not yet in the table is appended with id Count + 1; a known tag is
    /// left unchanged, including its area.
    /// </summary>
    public void station_convert(Stream s)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(s);
        XmlElement station = doc.DocumentElement;
        String areaId = station.GetAttribute("area_id");
        foreach (XmlNode node in station.ChildNodes) {
            //変換テーブル作成
            string tag = node.SelectSingleNode("id").InnerText;
            string name = node.SelectSingleNode("name").InnerText;
            UInt32 id = 0;
            // A linear search by tag. id stays 0 when no station matches, because ids assigned
            // here start at 1.
            foreach (KeyValuePair<UInt32, RadioStationInfo> kvp in station_table)
            {
                if (kvp.Value.tag == tag)
                {
                    id = kvp.Key;
                    break;
                }
            }

            if (id == 0)
            {
                //見つからなかったので新規追加
                id = (UInt32)(station_table.Count + 1);
                RadioStationInfo radioStationInfo = new RadioStationInfo(id,name,tag, areaId);
                station_table.Add(id, radioStationInfo);
                Console.WriteLine(name);
            }
        }
    }
    /// <summary>
    /// Serializes every station as an EpgServiceInfo: the id goes in SID, the tag in the provider
    /// name and the name in the service, network and TS names. For an area such as JP13 the digits
    /// after JP become remote_control_key_id (13); other areas leave it at 0.
    /// </summary>
    public String enum_station()
    {
        List<EpgServiceInfo> list = new List<EpgServiceInfo>();
        foreach (KeyValuePair<UInt32, RadioStationInfo> kvp in station_table)
        {
            EpgServiceInfo serviceInfo = new EpgServiceInfo();
            serviceInfo.ONID = 0;
            serviceInfo.TSID = 0;
            serviceInfo.SID = (UInt16)kvp.Key;
            serviceInfo.service_type = 1;
            serviceInfo.service_provider_name = kvp.Value.tag;
            serviceInfo.service_name = kvp.Value.name;
            serviceInfo.network_name = kvp.Value.name;
            serviceInfo.remote_control_key_id = 0;
            if (kvp.Value.area.IndexOf("JP") == 0) serviceInfo.remote_control_key_id = Byte.Parse(kvp.Value.area.Substring(2));
            serviceInfo.ts_name = kvp.Value.name;
            list.Add(serviceInfo);
        }
        return JsonConvert.SerializeObject(list);
    }
    /// <summary>
    /// Performs a GET and returns the whole body copied into a MemoryStream set to position 0, so
    /// the HTTP response can be closed before the caller parses the body. On a WebException it logs
    /// the status and returns null, and the callers in this class check for null.
    /// </summary>
    public Stream connect(string url)
    {
        Console.WriteLine(" conn: "+url);
        HttpWebResponse res = null;
        Stream resStream = null;
        try
        {
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            req.Method = "GET";
            res = (HttpWebResponse)req.GetResponse();
            resStream = res.GetResponseStream();
        }
        catch (WebException ex)
        {
            Console.WriteLine("=== WebException ===");
            if (ex.Status == WebExceptionStatus.ProtocolError)
            {
                // For HTTP error statuses the exception carries the response, which is logged and
                // closed here. Other web failures log only the message.
                HttpWebResponse webres = (HttpWebResponse)ex.Response;
                Console.WriteLine(webres.ResponseUri);
                Console.WriteLine("{0}:{1}:{2}", webres.StatusCode, webres.StatusDescription, url);
                webres.Close();
            }
            else
            {
                Console.WriteLine(ex.Message);
            }
        }
        if (resStream != null)
        {
            MemoryStream m = new MemoryStream();
            resStream.CopyTo(m);
            resStream.Close();
            resStream = m;
            resStream.Seek(0, SeekOrigin.Begin);
        }
        if (res != null) res.Close();
        return resStream;
    }
    /// <summary>
    /// Returns the station's guide as JSON, or NG for an unknown id or when no guide exists. It
    /// downloads only when the station has no fetch day or the fetch day is not the current
    /// broadcast day, so repeated calls on the same day are answered from memory.
    /// </summary>
    public String enum_pginfo(UInt32 station_id)
    {
        const string apikey = "YOUR_NHK_API_KEY";
        if (!station_table.ContainsKey(station_id)) return "NG";
        //今日の番組表の取得がまだなら取得する
        UInt32 today = get_todaynum();

        if(!radio_epg_last.ContainsKey(station_id) || radio_epg_last[station_id] != today)
        {
            //取得中を表示
            Form frm = Form.ActiveForm;
            string org = "";
            if (frm != null)
            {
                org = frm.Text;
                frm.Text = org+"（通信中）";
            }
            // A normal refresh fetches eight days starting today. A guide marked 19700101 by
            // epgcache_expire fetches only two: NHK gets today and tomorrow, and other stations
            // get the single today listing.
            int day_count = 8;
            if (radio_epg_last.ContainsKey(station_id) && radio_epg_last[station_id] == 19700101) day_count = 2;
            String tag = station_table[station_id].tag;
            String area = station_table[station_id].area;
            // NHK stations are fetched from a JSON API using the service id and area code in
            // columns 3 and 4 of the external table. The tag must therefore be a key of
            // external_table, or the indexer throws KeyNotFoundException.
            if (area == "NHK")
            {
                DateTime d = get_today();
                List<string> external_info = external_table[tag];
                String nhk_service_id = external_info[3];
                String nhk_area_code = external_info[4];
                // Each pass requests one broadcast date, formatted as yyyy-MM-dd, and advances d
                // by one day.
                for (int i = 0; i < day_count; i++)
                {
                    //http://api.nhk.or.jp/v2/pg/list/{area}/{service}/{date}.json?key={key}
                    String url = "http://api.nhk.or.jp/v2/pg/list/" + nhk_area_code + "/" + nhk_service_id + "/" + d.ToString("yyyy-MM-dd") + ".json?key=" + apikey;
                    Stream resStream = connect(url);
                    if (resStream != null)
                    {
                        convert_nhk_json(resStream, tag, nhk_service_id);
                        resStream.Close();
                    }
                    d = d.AddDays(1);
                }
            }
            else if (day_count == 2)
            {
                //URLからXML取得
                string url = "http://radiko.jp/v3/program/today/" + area + ".xml";
                // For an expired guide, a non-NHK station refetches only its area's today listing,
                // in a single request.
                Stream resStream = connect(url);
                //取得したXMLの処理
                if (resStream!=null)
                {
                    // An area listing covers all of its stations, so convert updates every known
                    // station it contains, not only station_id, and marks each one for saving.
                    convert(resStream, radio_epg, true);
                    resStream.Close();
                }
            }
            else
            {
                // Otherwise one request is made per date, each covering the whole area. Eight
                // requests fill eight days for every station in the area.
                DateTime d = get_today();
                for (int i = 0; i < day_count; i++)
                {
                    //URL組み立てる
                    string url = "http://radiko.jp/v3/program/date/" + d.ToString("yyyyMMdd") + "/" + area + ".xml";
                    //URLからXML取得
                    Stream resStream = connect(url);
                    //取得したXMLの処理
                    if (resStream != null)
                    {
                        convert(resStream, radio_epg, true);
                        resStream.Close();
                    }
                    d = d.AddDays(1);
                }
            }
            // Times only the cache writes below and prints the elapsed time to the console.
            Stopwatch w;
            w = new Stopwatch();
            w.Start();
            //EPGをキャッシュに保存
            foreach (UInt32 svid in radio_epg_update.Keys)
            {
                // Saves every station touched by the fetch, not only the requested one. Clearing
                // the set afterwards stops the next call from rewriting unchanged files.
                epgcache_save(svid);
            }
            w.Stop();
            Console.WriteLine("処理時間:" + w.Elapsed);
            radio_epg_update.Clear();
            //取得中表示を元に戻す
            if (frm != null) frm.Text = org;
        }
        // If the fetch failed, radio_epg_last was not advanced for this station, so the next call
        // retries. When the station has never had a guide, the result is NG.
        return radio_epg.ContainsKey(station_id)?JsonConvert.SerializeObject(radio_epg[station_id]):"NG";
    }
    /// <summary>
    /// Rewrites the whole date file with one record per station in radio_epg_last, keyed by tag.
    /// Each record holds the last fetch day and the next event id, or 0 when the station has no
    /// counter.
    /// </summary>
    public void epgcache_date_save()
    {
        Dictionary<string, EpgCacheInfo> savedic = new Dictionary<string, EpgCacheInfo>();
        foreach (KeyValuePair<UInt32, UInt32> kvp in radio_epg_last)
        {
            EpgCacheInfo info = new EpgCacheInfo();
            info.lastupdate = kvp.Value;
            info.event_id = 0;
            if(radio_epg_event_counter.ContainsKey(kvp.Key)) info.event_id = radio_epg_event_counter[kvp.Key];
            savedic.Add(station_table[kvp.Key].tag, info);
        }
        StreamWriter sw = new StreamWriter(Directory.GetCurrentDirectory() + epg_cache_folder + "\\" + epgcache_date_name, false, new System.Text.UTF8Encoding(false));
        sw.WriteLine(JsonConvert.SerializeObject(savedic));
        sw.Close();
    }
    /// <summary>
    /// Writes one station's list to epg_cache_&lt;tag&gt;.json and then rewrites the date file, so
    /// a save pass over several stations rewrites the date file once per station.
    /// </summary>
    public void epgcache_save(UInt32 svid)
    {
        string filename = epgcache_name + station_table[svid].tag + ".json";
        StreamWriter sw = new StreamWriter(Directory.GetCurrentDirectory() + epg_cache_folder + "\\" + filename, false, new System.Text.UTF8Encoding(false));
        sw.WriteLine(JsonConvert.SerializeObject(radio_epg[svid]));
        sw.Close();
        //日付リストも保存する
        epgcache_date_save();
    }
    /// <summary>
    /// Rebuilds the fetch-day and counter maps from the date file and loads the guide file of each
    /// station listed there. A station is recorded only if its guide file exists, so a station
    /// without one is downloaded on its next request.
    /// </summary>
    public void epgcache_load()
    {
        radio_epg_last = new Dictionary<uint, uint>();
        radio_epg_event_counter = new Dictionary<uint, ushort>();
        string msg = "";
        //date のファイルを読み込んで終了日時の情報を読み込む
        try
        {
            // A missing cache folder is created so that later saves can write into it. Either
            // missing case leaves msg empty, and the method returns.
            FileStream fs = new FileStream(Directory.GetCurrentDirectory() + epg_cache_folder + "\\" + epgcache_date_name, FileMode.Open);
            StreamReader sr = new StreamReader(fs);
            msg = sr.ReadToEnd();
            sr.Close();
            fs.Close();
        }
        catch (FileNotFoundException) { }
        catch (DirectoryNotFoundException) {
            //cache フォルダを作る
            Directory.CreateDirectory(Directory.GetCurrentDirectory() + epg_cache_folder);
        }
        if (msg == null || msg.Equals("")) return;
        bool old_format = false;
        try
        {
            // The current format maps each tag to an object holding lastupdate and event_id. The
            // older format maps each tag straight to a day number; that fails this parse with
            // JsonSerializationException and is parsed again below without event counters.
            foreach (KeyValuePair<string, EpgCacheInfo> kvp in JsonConvert.DeserializeObject<Dictionary<string, EpgCacheInfo>>(msg))
            {
                uint svid = stationtag_to_id(kvp.Key).index;
                if (_epgcache_load(svid))
                {
                    radio_epg_last.Add(svid, kvp.Value.lastupdate);
                    radio_epg_event_counter.Add(svid, kvp.Value.event_id);
                }
            }
        }
        catch (JsonSerializationException)
        {
            //古い形式のファイルなので互換を保つ
            old_format = true;
        }
        if (!old_format) return;
        try
        {
            foreach (KeyValuePair<string, uint> kvp in JsonConvert.DeserializeObject<Dictionary<string, uint>>(msg))
            {
                uint svid = stationtag_to_id(kvp.Key).index;
                if (_epgcache_load(svid))
                {
                    radio_epg_last.Add(svid, kvp.Value);
                }
            }
        }
        catch (JsonSerializationException)
        {
        }
    }
    /// <summary>
    /// Loads one station's cached guide into radio_epg and returns false only when the file does
    /// not exist. If the first event's service_id differs from svid, every event is renumbered to
    /// svid, which covers a cache written under a different id for the same tag.
    /// </summary>
    public bool _epgcache_load(uint svid)
    {
        string filename = epgcache_name + station_table[svid].tag + ".json";
        try
        {
            FileStream fs = new FileStream(Directory.GetCurrentDirectory() + epg_cache_folder + "\\" + filename, FileMode.Open);
            StreamReader sr = new StreamReader(fs);
            string msg = sr.ReadToEnd();
            sr.Close();
            fs.Close();
            radio_epg[svid] = JsonConvert.DeserializeObject<List<EpgEventInfo>>(msg);
            if (radio_epg[svid].Count>0 && radio_epg[svid][0].service_id!=svid)
            {
                Console.WriteLine("epg局ID修正");
                foreach(var a in radio_epg[svid])
                {
                    a.service_id = (ushort)svid;
                }
            }
            return true;
        }
        catch (FileNotFoundException) { }
        return false;
    }
    /// <summary>
    /// Removes from memory the events of one station that start within date's broadcast day, from
    /// 05:00 that day up to but not including 05:00 the next. The time part of date is ignored, and
    /// the cache file is not rewritten here.
    /// </summary>
    public void epgcache_delete(string tag, DateTime date)
    {
        //局のIDを求める
        RadioStationInfo ri = stationtag_to_id(tag);
        UInt32 svid = ri.index;
        //処理対象の放送日の指定
        var dt = new DateTime(date.Year, date.Month, date.Day, 5, 0, 0, DateTimeKind.Utc);
        //存在しなければ取得の必要がないので何もせず終わる
        if (radio_epg[svid].Count == 0) return;
        //一つ日が指定されたらその日のプログラムを削除
        for (int i = radio_epg[svid].Count - 1; i >= 0; i--)
        {
            EpgEventInfo e = radio_epg[svid][i];
            // An event at 05:00 gives d = 0 and is removed. One at 04:59 the next morning is just
            // under a day and is removed. One at 05:00 the next morning has TotalDays 1 and is
            // kept.
            var d = (e.start_time - dt);
            if (d.TotalSeconds < 0) continue;
            if (d.TotalDays >= 1) continue;
            Console.WriteLine("削除:"+tag+" "+e.start_time);
            // Walking the list backwards keeps the lower indexes valid while items are removed.
            radio_epg[svid].Remove(e);
        }
    }
    /// <summary>
    /// Deletes every file in the cache folder, including the date file. Guides in memory are
    /// untouched, so the next save recreates the files.
    /// </summary>
    public void epgcache_delete()
    {
        DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()+epg_cache_folder);
        foreach(FileInfo f in d.GetFiles())
        {
            Console.WriteLine("削除:"+f.Name);
            f.Delete();
        }
    }
    /// <summary>
    /// Marks each station fetched on the current broadcast day with 19700101, so its next
    /// enum_pginfo call refetches it. Stations last fetched on another day already refetch and are
    /// left unchanged.
    /// </summary>
    public void epgcache_expire()
    {
        var today = get_todaynum();
        //今日取得した番組表のキャッシュを期限切れにする
        List<UInt32> radio_ids = new List<UInt32>(radio_epg_last.Keys);
        // The keys are copied first, because assigning into the dictionary while enumerating its
        // own Keys can invalidate the enumerator.
        foreach (UInt32 id in radio_ids)
        {
            if (radio_epg_last[id] == today)
            {
                radio_epg_last[id] = 19700101;
            }
        }
    }
    /// <summary>
    /// The day number of the single past day whose guides old_epg holds; 0 until the first fetch.
    /// </summary>
    private UInt32 oldepg_datenum = 0;
    /// <summary>
    /// Returns a guide for a past broadcast day, or NG for today or later. Inside the eight-day
    /// window it serves radio_epg if that holds any event on the day, and otherwise downloads that
    /// date into radio_epg. Older days go to old_epg, which holds one day at a time.
    /// </summary>
    public String enum_oldpginfo(UInt32 station_id, DateTime target_day)
    {
        //その日が今日以降なら終わる
        var today = get_today();
        // target_day is compared with 05:00 of the current broadcast day, so any time from that
        // moment on counts as today or later.
        if (today <= target_day) return "NG";
        if (!station_table.ContainsKey(station_id)) return "NG";
        String area = station_table[station_id].area;
        String url = "http://radiko.jp/v3/program/date/" + target_day.ToString("yyyyMMdd") + "/" + area + ".xml";
        //日時から最初と終わりの日を求める
        if (today.AddDays(-8) <= target_day && radio_epg.ContainsKey(station_id)) {
            //放送日の指定
            DateTime d = new DateTime(target_day.Year, target_day.Month, target_day.Day, 5, 0, 0);
            //終わりの日時は放送開始日＋一日
            DateTime d2 = d.AddDays(1);
            //キャッシュを探して無ければ取得
            for (int i = radio_epg[station_id].Count - 1; i >= 0; i--)
            {
                EpgEventInfo e = radio_epg[station_id][i];
                // As soon as one event falls in [05:00, 05:00 the next day), the whole station
                // list is returned, not just that day.
                if (d <= e.start_time && e.start_time < d2) return JsonConvert.SerializeObject(radio_epg[station_id]);
            }
        }
        //NHK系は最終日+1から取れていないので、再生はキャッシュがある場合だけになってしまう
        if (area == "NHK") return "NG";
        // On a miss inside the window, only that date is fetched. convert is told not to touch
        // radio_epg_last, so enum_pginfo's daily refresh is unaffected, but the stations it
        // touched are still saved to the cache.
        if (today.AddDays(-8) <= target_day)
        {
            //取得中を表示
            Form frm = Form.ActiveForm;
            string org = "";
            if (frm != null)
            {
                org = frm.Text;
                frm.Text = org + "（通信中）";
            }
            //URLからXML取得
            Stream resStream = connect(url);
            //取得したXMLの処理
            if (resStream != null)
            {
                convert(resStream, radio_epg,false);
                resStream.Close();
            }
            // NG when the date listing did not include this station and the station had no guide
            // before. The window title is restored on this path too.
            if (!radio_epg.ContainsKey(station_id))
            {
                if (frm != null) frm.Text = org;
                return "NG";
            }
            //EPGをキャッシュに保存
            foreach (UInt32 svid in radio_epg_update.Keys)
            {
                epgcache_save(svid);
            }
            radio_epg_update.Clear();
            //取得中表示を元に戻す
            if (frm != null) frm.Text = org;
            return JsonConvert.SerializeObject(radio_epg[station_id]);
        }
        //以前取得して保存しているものがあればそちらを使う
        UInt32 dnum = get_daynum(target_day);
        // Beyond the window, old_epg is identified by the broadcast day of target_day. Asking for
        // a different day discards the old guides of every station.
        if (dnum != oldepg_datenum)
        {
            //日付が変わったら作り直し
            old_epg = new Dictionary<uint, List<EpgEventInfo>>();
            oldepg_datenum = dnum;
        }
        if (old_epg.ContainsKey(station_id))
        {
            return JsonConvert.SerializeObject(old_epg[station_id]);
        }
        
        //取得
        Form frm2 = Form.ActiveForm;
        string org2 = "";
        if (frm2 != null)
        {
            org2 = frm2.Text;
            frm2.Text = org2 + "（通信中）";
        }
        //URLからXML取得
        Stream f = connect(url);
        //取得したXMLの処理
        if (f != null)
        {
            // The area listing fills old_epg for all of its known stations, so a later request for
            // another station in the same area and day is answered from memory. Because old_epg is
            // not radio_epg, nothing is marked for saving and these guides stay in memory only.
            convert(f, old_epg, false);
            f.Close();
        }
        if (frm2 != null) frm2.Text = org2;
        return old_epg.ContainsKey(station_id) ? JsonConvert.SerializeObject(old_epg[station_id]) : "NG";
    }
    /// <summary>
    /// Merges a program XML into epgdic. For each station element whose id attribute matches a
    /// known tag, it first prunes old events, then adds each prog as a new event, trimming or
    /// removing the existing events it overlaps. Station elements with unknown tags are skipped.
    /// </summary>
    public void convert(Stream stream, Dictionary<UInt32, List<EpgEventInfo>> epgdic,bool lastupdatemodify)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(stream);
        XmlNode node = doc.DocumentElement.SelectSingleNode("stations");
        foreach (XmlNode childNode in node.ChildNodes)
        {
            //局ID取得
            string tag = ((XmlElement)childNode).GetAttribute("id");
            //対象局のチャンネルIDを探す
            UInt32 id = 0;
            foreach(KeyValuePair<UInt32,RadioStationInfo> kvp in station_table)
            {
                if (kvp.Value.tag == tag)
                {
                    id = kvp.Key;
                    break;
                }
            }
            if (id == 0)
            {
                //見つからなかったら次の局へ
                continue;
            }
            //存在しないならおく
            if (!epgdic.ContainsKey(id)) epgdic.Add(id, new List<EpgEventInfo>());
            // Event ids come from the shared per-station counter, so events merged into old_epg
            // take ids from the same sequence as radio_epg.
            if (!radio_epg_event_counter.ContainsKey(id)) radio_epg_event_counter.Add(id,0);
            //一週間前以前は除外
            DateTime d = get_today().AddDays(-8);
            // The cutoff is 05:00 eight days before the current broadcast day. An event ending
            // exactly at the cutoff is dropped, because the test is end_time <= d. Only events
            // already in the list are pruned; new ones are added without this check.
            for (int i = epgdic[id].Count - 1; i >= 0; i--)
            {
                DateTime end_time = epgdic[id][i].start_time.AddSeconds(epgdic[id][i].durationSec);
                if (end_time <= d) epgdic[id].Remove(epgdic[id][i]);
            }
            //radiko形式のXMLでscdが無いときは番組が直下にある
            XmlNode node2 = childNode.SelectSingleNode("scd");
            if (node2 == null) node2 = childNode;
            // Every progs group found is merged in the same way.
            XmlNodeList progsList = node2.SelectNodes("progs");
            foreach (XmlNode progs in progsList)
            {
                XmlNodeList progList = progs.SelectNodes("prog");
                if (progList == null) continue;
                foreach (XmlNode prog in progList)
                {
                    //番組日時情報
                    string ftStr = ((XmlElement)prog).GetAttribute("ft");

                    //番組情報構築
                    EpgEventInfo ei = new EpgEventInfo();
                    ei.original_network_id = 0;
                    ei.transport_stream_id = 0;
                    ei.service_id = (UInt16)id;
                    ei.event_id = radio_epg_event_counter[id]++;
                    ei.StartTimeFlag = 1;
                    // ft is read by fixed positions as yyyyMMddHHmmss: 0-3 year, 4-5 month, 6-7
                    // day, 8-9 hour, 10-11 minute, 12-13 second. The clock value is kept as given
                    // but marked Utc, and DateTime comparisons elsewhere ignore Kind.
                    ei.start_time = new DateTime(Int32.Parse(ftStr.Substring(0,4)), Int32.Parse(ftStr.Substring(4, 2)), Int32.Parse(ftStr.Substring(6, 2)), Int32.Parse(ftStr.Substring(8, 2)), Int32.Parse(ftStr.Substring(10, 2)), Int32.Parse(ftStr.Substring(12, 2)), DateTimeKind.Utc);
                    ei.DurationFlag = 1;
                    // dur is read as whole seconds. The title, pfm and info elements must each be
                    // present, otherwise SelectSingleNode returns null and InnerText throws.
                    ei.durationSec = UInt32.Parse(((XmlElement)prog).GetAttribute("dur"));
                    ei.ShortInfo = new EpgShortEventInfo();
                    ei.ShortInfo.event_name = prog.SelectSingleNode("title").InnerText;
                    ei.ShortInfo.text_char = prog.SelectSingleNode("pfm").InnerText;
                    ei.ExtInfo = new EpgExtendedEventInfo();
                    ei.ExtInfo.text_char = prog.SelectSingleNode("info").InnerText;
                    ei.FreeCAFlag = 0;

                    DateTime new_s = ei.start_time;
                    DateTime new_e = ei.start_time.AddSeconds(ei.durationSec);
                    for (int i = epgdic[id].Count - 1; i >= 0; i--)
                    {
                        var start_time = epgdic[id][i].start_time;
                        var end_time = start_time.AddSeconds(epgdic[id][i].durationSec);

                        // Case 1: the new event covers the head of an existing one. The existing
                        // event is trimmed to start at the new end. For existing 10:00–11:00 and
                        // new 09:30–10:30, sa is 1800 s and the existing event becomes 10:30 with
                        // 1800 s.
                        if (new_s < start_time && start_time < new_e && new_e < end_time) {
                            var sa = new_e - epgdic[id][i].start_time;
                            epgdic[id][i].start_time = new_e;
                            epgdic[id][i].durationSec -= (uint)sa.TotalSeconds;
                        }
                        else if ((new_s <= start_time && start_time < new_e) || (new_s < end_time && end_time <= new_e))
                        {
                            // Case 2: an existing event that starts inside the new one, or ends
                            // inside it, is removed. An existing event that fully encloses the new
                            // one matches neither test and stays, so both are kept.
                            epgdic[id].Remove(epgdic[id][i]);
                        }
                    }
                    // The new event is appended, not inserted in order, so each list keeps arrival
                    // order.
                    epgdic[id].Add(ei);
                }
            }
            //番組表を取得した日を記録
            if (lastupdatemodify)
            {
                // Only stations present in this listing get their fetch day set to the current
                // broadcast day.
                if (radio_epg_last.ContainsKey(id))
                {
                    radio_epg_last[id] = get_todaynum();
                }
                else
                {
                    radio_epg_last.Add(id, get_todaynum());
                }
            }
            // A reference comparison: only merges into the live guide mark a station for saving.
            if (epgdic == radio_epg) radio_epg_update[id] = 1;
        }
    }
    /// <summary>
    /// Merges an NHK XML listing of item elements into radio_epg for the one station given by tag.
    /// It uses the same eight-day pruning as convert, then records the current broadcast day as the
    /// fetch day and marks the station for saving.
    /// </summary>
    public void convert_nhk(Stream s, string tag)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(s);
        XmlNode node = doc.DocumentElement;
        UInt32 id = 0;
        foreach (KeyValuePair<UInt32, RadioStationInfo> kvp in station_table)
        {
            if (kvp.Value.tag == tag)
            {
                id = kvp.Key;
                break;
            }
        }
        if (id == 0)
        {
            //見つからなかったら終わる
            return;
        }
        if (!radio_epg.ContainsKey(id)) radio_epg.Add(id, new List<EpgEventInfo>());
        if (!radio_epg_event_counter.ContainsKey(id)) radio_epg_event_counter.Add(id, 0);
        //一週間前以前は除外
        DateTime d = get_today().AddDays(-8);
        for (int i = radio_epg[id].Count - 1; i >= 0; i--)
        {
            DateTime end_time = radio_epg[id][i].start_time.AddSeconds(radio_epg[id][i].durationSec);
            if (end_time <= d) radio_epg[id].Remove(radio_epg[id][i]);
        }
        XmlNodeList itemList = node.SelectNodes("item");
        foreach (XmlNode item in itemList)
        {
            //番組日時情報
            string ftStr = item.SelectSingleNode("starttime").InnerText;
            // starttime and endtime are read by fixed positions as yyyy-MM-ddTHH:mm:ss, skipping
            // the separators at 4, 7, 10, 13 and 16. Anything after the seconds is ignored, and
            // the clock value is marked Utc.
            DateTime st = new DateTime(Int32.Parse(ftStr.Substring(0, 4)), Int32.Parse(ftStr.Substring(5, 2)), Int32.Parse(ftStr.Substring(8, 2)), Int32.Parse(ftStr.Substring(11, 2)), Int32.Parse(ftStr.Substring(14, 2)), Int32.Parse(ftStr.Substring(17, 2)), DateTimeKind.Utc);
            ftStr = item.SelectSingleNode("endtime").InnerText;
            DateTime en = new DateTime(Int32.Parse(ftStr.Substring(0, 4)), Int32.Parse(ftStr.Substring(5, 2)), Int32.Parse(ftStr.Substring(8, 2)), Int32.Parse(ftStr.Substring(11, 2)), Int32.Parse(ftStr.Substring(14, 2)), Int32.Parse(ftStr.Substring(17, 2)), DateTimeKind.Utc);

            TimeSpan ts = (en - st);
            // The duration is the whole-second difference; 10:00 to 10:50 gives 3000.
            UInt32 dur = (UInt32)ts.TotalSeconds;

            //番組情報構築
            EpgEventInfo ei = new EpgEventInfo();
            ei.original_network_id = 0;
            ei.transport_stream_id = 0;
            ei.service_id = (UInt16)id;
            ei.event_id = radio_epg_event_counter[id]++;
            ei.StartTimeFlag = 1;
            ei.start_time = st;
            ei.DurationFlag = 1;
            ei.durationSec = dur;
            ei.ShortInfo = new EpgShortEventInfo();
            ei.ShortInfo.event_name = item.SelectSingleNode("title").InnerText;
            ei.ShortInfo.text_char = "";
            ei.FreeCAFlag = 0;
            //丸被り、頭潰れ、尻潰れなら削除
            for (int i = radio_epg[id].Count - 1; i >= 0; i--)
            {
                var start_time = radio_epg[id][i].start_time;
                var end_time = start_time.AddSeconds(radio_epg[id][i].durationSec);
                // Unlike convert, nothing is trimmed. An existing event that starts in [st, en) or
                // ends in (st, en] is removed outright, so a new 09:30–10:30 event removes an
                // existing 10:00–11:00 one.
                if (ei.start_time <= start_time && start_time < en)
                {
                    radio_epg[id].Remove(radio_epg[id][i]);
                    continue;
                }
                if (ei.start_time < end_time && end_time <= en)
                {
                    radio_epg[id].Remove(radio_epg[id][i]);
                    continue;
                }
            }
            radio_epg[id].Add(ei);
        }
        //番組表を取得したことを記録
        if (radio_epg_last.ContainsKey(id))
        {
            radio_epg_last[id] = get_todaynum();
        }else
        {
            radio_epg_last.Add(id, get_todaynum());
        }
        radio_epg_update[id] = 1;
    }
    /// <summary>
    /// Parses the NHK JSON body, takes the array under list.&lt;service id&gt;, and merges each
    /// program into radio_epg for the station with the given tag. Pruning, overlap removal,
    /// fetch-day recording and save marking work the same way as in convert_nhk.
    /// </summary>
    public void convert_nhk_json(Stream s, string tag, string nhk_service_id)
    {
        StreamReader sr = new StreamReader(s);
        string msg = sr.ReadToEnd();
        // Closing the reader also closes s, so the caller's later Close acts on a stream that is
        // already closed, which Stream allows.
        sr.Close();

        //パース
        JObject o = (JObject)JsonConvert.DeserializeObject(msg);
        JObject o2 = (JObject)o.GetValue("list");
        JArray ja = (JArray)o2.GetValue(nhk_service_id);

        UInt32 id = 0;
        foreach (KeyValuePair<UInt32, RadioStationInfo> kvp in station_table)
        {
            if (kvp.Value.tag == tag)
            {
                id = kvp.Key;
                break;
            }
        }
        if (id == 0)
        {
            //見つからなかったら終わる
            return;
        }
        if (!radio_epg.ContainsKey(id)) radio_epg.Add(id, new List<EpgEventInfo>());
        if (!radio_epg_event_counter.ContainsKey(id)) radio_epg_event_counter.Add(id, 0);
        //一週間前以前は除外
        DateTime d = get_today().AddDays(-8);
        for (int i = radio_epg[id].Count - 1; i >= 0; i--)
        {
            DateTime end_time = radio_epg[id][i].start_time.AddSeconds(radio_epg[id][i].durationSec);
            if (end_time <= d) radio_epg[id].Remove(radio_epg[id][i]);
        }
        foreach (JToken jt in ja)
        {
            JObject program_info = (JObject)jt;
            //番組日時情報
            DateTime st = (DateTime)((JValue)program_info["start_time"]).Value;
            st = new DateTime(st.Year, st.Month, st.Day, st.Hour, st.Minute, st.Second, DateTimeKind.Utc);
            DateTime en = (DateTime)((JValue)program_info["end_time"]).Value;
            en = new DateTime(en.Year, en.Month, en.Day, en.Hour, en.Minute, en.Second, DateTimeKind.Utc);

            TimeSpan ts = (en - st);
            UInt32 dur = (UInt32)ts.TotalSeconds;

            //番組情報構築
            EpgEventInfo ei = new EpgEventInfo();
            ei.original_network_id = 0;
            ei.transport_stream_id = 0;
            ei.service_id = (UInt16)id;
            ei.event_id = radio_epg_event_counter[id]++;
            ei.StartTimeFlag = 1;
            ei.start_time = st;
            ei.DurationFlag = 1;
            ei.durationSec = dur;
            ei.ShortInfo = new EpgShortEventInfo();
            ei.ShortInfo.event_name = (string)((JValue)program_info["title"]).Value;
            ei.ShortInfo.text_char = (string)((JValue)program_info["act"]).Value;
            ei.ExtInfo = new EpgExtendedEventInfo();
            ei.ExtInfo.text_char = "";
            if(ei.ExtInfo.text_char.Length>0) ei.ExtInfo.text_char += "<br/>";
            ei.ExtInfo.text_char += (string)((JValue)program_info["content"]).Value;
            ei.FreeCAFlag = 0;
            // The first two characters of each genre string become nibble level 1 and the next two
            // level 2, parsed as decimal bytes, so 0105 gives 1 and 5. An empty genres array
            // leaves ContentInfo unset.
            JArray jgenres = (JArray)program_info.GetValue("genres");
            if (jgenres.Count > 0)
            {
                ei.ContentInfo = new EpgContentInfo();
                ei.ContentInfo.nibbleList = new List<EpgContentData>();
                foreach (JToken jgen in jgenres)
                {
                    string gen = (string)((JValue)jgen).Value;
                    EpgContentData cd = new EpgContentData();
                    cd.content_nibble_level_1 = Byte.Parse(gen.Substring(0,2));
                    cd.content_nibble_level_2 = Byte.Parse(gen.Substring(2, 2));
                    ei.ContentInfo.nibbleList.Add(cd);
                }
            }
            //丸被り、頭潰れ、尻潰れなら削除
            for (int i = radio_epg[id].Count - 1; i >= 0; i--)
            {
                var start_time = radio_epg[id][i].start_time;
                var end_time = start_time.AddSeconds(radio_epg[id][i].durationSec);
                // The same removal test as convert_nhk, combined into one condition.
                if ((ei.start_time <= start_time && start_time < en)
                    || ei.start_time < end_time && end_time <= en)
                {
                    radio_epg[id].Remove(radio_epg[id][i]);
                    continue;
                }
            }
            radio_epg[id].Add(ei);
        }
        //番組表を取得したことを記録
        if (radio_epg_last.ContainsKey(id))
        {
            radio_epg_last[id] = get_todaynum();
        }
        else
        {
            radio_epg_last.Add(id, get_todaynum());
        }
        radio_epg_update[id] = 1;
    }
    /// <summary>
    /// Registers each reservation with the scheduler, created on first use. The station tag looked
    /// up from ServiceID and the first RecFileNameList entry (empty if there is none) are passed
    /// along. Returns how many registrations reported success, 0 for an empty list.
    /// </summary>
    public int task_reserve(List<ReserveData> list)
    {
        if (task == null) task = new RRRT.TaskSkeduler();
        int ret = 0;
        foreach(ReserveData rd in list)
        {
            string recname = "";
            if (rd.RecFileNameList != null && rd.RecFileNameList.Count > 0)
                recname = rd.RecFileNameList[0];
            if (task.regist(rd.StartTime, rd.DurationSecond, (int)rd.param1, rd.Title, rd.StationName
                , station_table[rd.ServiceID].tag, rd.Comment, rd.RecFilePath,recname)) ret++;
        }
        return ret;
    }
    /// <summary>
    /// Takes a JSON array of ReserveData. OK means at least one registration succeeded.
    /// </summary>
    public string task_reserve(string text)
    {
        List<ReserveData> list = JsonConvert.DeserializeObject<List<ReserveData>>(text);
        if (task_reserve(list) > 0) return "OK";
        return "NG";
    }
    /// <summary>
    /// Returns the record of the first station whose tag equals tag exactly, using ordinal string
    /// equality, or null when no station matches.
    /// </summary>
    private RadioStationInfo stationtag_to_id(string tag)
    {
        //変換テーブル作成
        foreach (KeyValuePair<uint,RadioStationInfo> kvp in station_table)
        {
            if(kvp.Value.tag.Equals(tag))
            {
                return kvp.Value;
            }
        }
        return null;
    }
    /// <summary>
    /// Reads the scheduler's tasks, whose StationName holds a station tag, and rewrites each
    /// matched task in place with the display name, the service id and zeroed network ids. EventID
    /// is found by start time in the station's guide, which can trigger a download through
    /// enum_pginfo. Tasks with unknown tags are returned unchanged.
    /// </summary>
    private ReserveData[] _task_enum_reserve()
    {
        if (task == null) task = new RRRT.TaskSkeduler();
        ReserveData[] data = task.readTask();
        //DataをTVcontrolのものに変換
        for (int i = 0; i < data.Length; i++)
        {
            ReserveData r = data[i];
            //変換テーブル作成
            RadioStationInfo ri = stationtag_to_id(r.StationName);
            if (ri != null)
            {
                r.StationName = ri.name;
                r.ServiceID = (UInt16)ri.index;
                //TVcontrolの番組IDは普通算出できないので放送時刻から検索する
                r.OriginalNetworkID = 0;
                r.TransportStreamID = 0;
                enum_pginfo(ri.index);
                if (radio_epg.ContainsKey(ri.index))
                {
                    foreach (EpgEventInfo e in radio_epg[ri.index])
                    {
                        // DateTime equality compares ticks only, so the Utc mark on guide events
                        // does not matter here. The first match wins.
                        if (e.start_time.Equals(r.StartTime))
                        {
                            r.EventID = e.event_id;
                            break;
                        }
                    }
                }           
            }
        }
        return data;
    }
    public string task_enum_reserve()
    {
        return JsonConvert.SerializeObject(_task_enum_reserve());
    }
    /// <summary>
    /// Passes a JSON array of strings straight to the scheduler and always answers OK;
    /// task_disable_reserve below works the same way.
    /// </summary>
    public string task_delete_reserve(string text)
    {
        List<string> list = JsonConvert.DeserializeObject<List<string>>(text);
        if (task == null) task = new RRRT.TaskSkeduler();
        task.deleteTask(list);
        return "OK";
    }
    public string task_disable_reserve(string text)
    {
        List<string> list = JsonConvert.DeserializeObject<List<string>>(text);
        if (task == null) task = new RRRT.TaskSkeduler();
        task.disableTask(list);
        return "OK";
    }

    /// <summary>
    /// The JSON request body for timefree. Json.NET falls back to the private parameterless
    /// constructor and then fills date and ServiceID.
    /// </summary>
    private class TimefreeStruct
    {
        public string date;
        public UInt16 ServiceID;

        private TimefreeStruct()
        {
            date = null;
            ServiceID = 0;
        }
    }

    /// <summary>
    /// Opens the station's time-shift page with the default handler, with the tag and date escaped
    /// as URL path parts; a missing date becomes an empty part. An unknown ServiceID throws
    /// KeyNotFoundException.
    /// </summary>
    public string timefree(string text)
    {
        TimefreeStruct ts = JsonConvert.DeserializeObject<TimefreeStruct>(text);
        var tag = station_table[ts.ServiceID].tag;
        System.Diagnostics.Process.Start("http://radiko.jp/#!/ts/" + Uri.EscapeDataString(tag) + "/" + Uri.EscapeDataString(ts.date ?? ""));
        return "OK";
    }
    /// <summary>
    /// Returns JSON with two arrays, cmdpreset and apppreset, listing the preset names from the
    /// scheduler settings in their stored order.
    /// </summary>
    public string getPreset()
    {
        List<string> cmdpreset = new List<string>();
        RRRT.TaskSettings s = RRRT.TaskSkedulerSettings.load();
        foreach (RRRT.TaskCommand c in s.CmdPreset)
        {
            cmdpreset.Add(c.Name);
        }
        List<string> apppreset = new List<string>();
        foreach (RRRT.AppliCommand c in s.AppPreset)
        {
            apppreset.Add(c.Name);
        }
        Dictionary<string, List<string>> pre = new Dictionary<string, List<string>>();
        pre["cmdpreset"] = cmdpreset;
        pre["apppreset"] = apppreset;
        string json = JsonConvert.SerializeObject(pre);
        Console.WriteLine("プリセット:" + json);

        return json;
    }
    /// <summary>
    /// Runs the application preset whose Name equals the request's RecFilePath, after the scheduler
    /// expands the preset arguments with the program's fields. With an empty Command the expanded
    /// argument string itself is started; otherwise Command runs with its own folder as the working
    /// directory. Only the first match runs, and OK is returned whether or not any preset matched.
    /// </summary>
    public string exec_app(string text)
    {
        if (task == null) task = new RRRT.TaskSkeduler();
        ReserveData r = JsonConvert.DeserializeObject<ReserveData>(text);
        RRRT.TaskSettings s = RRRT.TaskSkedulerSettings.load();
        foreach (RRRT.AppliCommand c in s.AppPreset)
        {
            if (c.Name == r.RecFilePath)
            {
                var exe = c.Command;
                var argument = c.Arguments;
                argument = task.replace(argument, r.StartTime, r.DurationSecond, (int)r.param1, r.Title, r.StationName
                , station_table[r.ServiceID].tag, r.Comment, r.RecFilePath, "");
                if (exe.Equals(""))
                {
                    System.Diagnostics.Process.Start(argument);
                    break;
                }
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = exe;
                startInfo.Arguments = argument;
                startInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(exe);
                System.Diagnostics.Process.Start(startInfo);
                break;
            }
        }
        return "OK";
    }
    /// <summary>
    /// The last word group that search_line examined. After a true result it holds the group that
    /// matched, which search_program copies before the NotWord checks overwrite it.
    /// </summary>
    private string search_word = "";
    /// <summary>
    /// Spaces separate alternatives and &amp; joins words that must all appear. For "a&amp;b c", a
    /// text hits if it contains both a and b, or if it contains c. IndexOf(string) is a
    /// culture-sensitive substring search. Empty words input, or null text, gives false.
    /// </summary>
    private bool search_line(string text, string words)
    {
        if (text == null) return false;
        string[] ws = words.Split(' ');
        foreach (string w in ws)
        {
            search_word = w;
            if (w.Length == 0) continue;
            string[] words2 = w.Split('&');
            bool hit = false;
            bool no_hit = false;
            foreach (string w2 in words2)
            {
                if (w2.Length == 0) continue;
                if (text.IndexOf(w2) >= 0) hit = true;
                else no_hit = true;
            }
            // A group hits only when at least one non-empty word was found and none was missing,
            // so a group made only of & never hits.
            if (hit && !no_hit) return true;
        }
        return false;
    }
    /// <summary>
    /// Collects events from the comma-separated station tags in condition.Station. An event
    /// qualifies when an enabled field matches Keyword and no enabled field matches NotWord. Each
    /// station's guide is fetched first through enum_pginfo, and unknown tags are skipped.
    /// </summary>
    private List<EpgEventInfo> search_program(SearchStruct condition)
    {
        List<EpgEventInfo> list = new List<EpgEventInfo>();

        string[] stations = condition.Station.Split(',');
        foreach (string station in stations)
        {
            Console.WriteLine("search:" + station);
            RadioStationInfo ri = stationtag_to_id(station);
            if (ri != null)
            {
                enum_pginfo(ri.index);
                if (radio_epg.ContainsKey(ri.index))
                {
                    foreach (EpgEventInfo e in radio_epg[ri.index])
                    {
                        if (condition.DayOfWeek > 0)
                        {
                            // DayOfWeek is a bit mask with bit 0 for Sunday, so 2 keeps Mondays
                            // only and 65 keeps Saturdays and Sundays. 0 turns the filter off.
                            if ((condition.DayOfWeek & (1 << (int)e.start_time.DayOfWeek)) == 0) continue;
                        }
                        if ((condition.SearchTitle == 1 && search_line(e.ShortInfo.event_name, condition.Keyword)) ||
                            (condition.SearchPfm == 1 && search_line(e.ShortInfo.text_char, condition.Keyword)) ||
                            (condition.SearchExplan == 1 && e.ExtInfo != null && search_line(e.ExtInfo.text_char, condition.Keyword)))
                        {
                            //検索していたワードを覚えておく
                            string str = search_word;
                            // Exclusion checks the same enabled fields. An empty NotWord never
                            // excludes anything, because search_line returns false for it.
                            if (condition.SearchTitle == 1 && search_line(e.ShortInfo.event_name, condition.NotWord)) continue;
                            if (condition.SearchPfm == 1 && search_line(e.ShortInfo.text_char, condition.NotWord)) continue;
                            if (condition.SearchExplan == 1 && e.ExtInfo != null && search_line(e.ExtInfo.text_char, condition.NotWord)) continue;
                            // SearchWord is set on the guide event object itself, which stays in
                            // radio_epg, so the value persists there.
                            e.SearchWord = str;
                            list.Add(e);
                        }
                    }
                }
            }
        }
        Console.WriteLine("result:"+list.Count);
        return list;
    }
    public string search_program(string text)
    {
        SearchStruct condition = JsonConvert.DeserializeObject<SearchStruct>(text);
        return JsonConvert.SerializeObject(search_program(condition));
    }

    /// <summary>
    /// One search condition, read from autoreserve.json or from a request. Json.NET calls the
    /// private constructor first, so fields missing from the JSON keep its defaults, such as
    /// title-only search with no day filter.
    /// </summary>
    private class SearchStruct
    {
        public int ReserveID;
        public string Tag;          //キーワードの種類
        public string Keyword;      //検索キーワード
        public string NotWord;      //検索除外キーワード
        public int SearchTitle;     //番組名で検索するか否か
        public int SearchPfm;       //出演者で検索するか否か
        public int SearchExplan;    //詳細で検索するか否か
        public int DayOfWeek;       //曜日（ビット指定 0:日,1:月,...,6:土 ビット0～6）
        public string DelayReserveCheck = "";   //番組表判定是否用「1」
        public int DelayReserveHour;            //番組表を取得した時間
        public string Area;         //放送地域
        public string Station;      //対象局
        public string Command;      //プリセット

        private SearchStruct()
        {
            ReserveID = -1;
            Tag = "";
            Keyword = "";
            NotWord = "";
            SearchTitle = 1;
            SearchPfm = 0;
            SearchExplan = 0;
            DayOfWeek = 0;
            DelayReserveCheck = "";
            DelayReserveHour = -1;
            Area = "";
            Station = "";
            Command = "";
        }
    }

    /// <summary>
    /// Relative to the current directory. log_save cuts the file down once it exceeds 8192 bytes.
    /// </summary>
    private static string log_file_name = "Setting\\autoreserve_log.txt";
    /// <summary>
    /// Holds the entries that log_add buffers during one run; log_save writes them all together.
    /// </summary>
    private List<string> log_list = new List<string>();
    /// <summary>
    /// Runs each saved condition, or only those whose Tag equals search_tag, and reserves hits
    /// inside a time window. When the setting is on, it joins numbered continuation parts, and it
    /// skips programs already reserved. It defers some reservations to a later check. It returns
    /// the run log, with lines joined by &lt;br/&gt;, as a JSON string.
    /// </summary>
    public string autoreserve_exec(string search_tag)
    {
        log_clear();
        log_add("自動予約実行");

        RRRT.TaskSettings s = RRRT.TaskSkedulerSettings.load();
        bool joinprogram = s.AutoReserve_joinprogram;
        string json = null;
        try
        {
            FileStream fs = new FileStream(Directory.GetCurrentDirectory() + "\\Setting\\autoreserve.json", FileMode.Open);
            StreamReader sr = new StreamReader(fs);
            json = sr.ReadToEnd();
            sr.Close();
            fs.Close();
        }
        catch (FileNotFoundException) { }
        // NG when the condition file is missing.
        if (json == null) return "NG";
        int n = 0;
        //放送日の始まりを計算
        DateTime top_d = DateTime.Now;
        if (top_d.Hour < 5) top_d = top_d.AddDays(-1);
        // The window ends at 05:00 two broadcast days after the current one. At 03:00 the current
        // day began at 05:00 yesterday, so the end is 05:00 tomorrow.
        DateTime top_d2 = new DateTime(top_d.Year, top_d.Month, top_d.Day, 5, 0, 0);
        DateTime start_t = DateTime.Now;
        DateTime end_t = top_d2.AddDays(2);
        Console.WriteLine("top   time:" + top_d2.ToString());
        Console.WriteLine("start time:" + start_t.ToString());
        Console.WriteLine("end   time:" + end_t.ToString());

        //予約一覧を取得する
        ReserveData[] alreadyreserve = _task_enum_reserve();

        // _task_enum_reserve has already created task, so task is not null at this call.
        task.unregist_autoreservecheck(search_tag);

        //各キーワード検索を行う
        List<SearchStruct> list = JsonConvert.DeserializeObject<List<SearchStruct>>(json);
        for (int loop = 0; loop < list.Count; loop++)
        {
            var condition = list[loop];
            // A null search_tag runs every condition; otherwise only conditions with a matching
            // Tag run.
            if (search_tag != null && search_tag != condition.Tag) continue;

            bool afterex = false;
            int margin = 0;
            foreach (RRRT.TaskCommand c in s.CmdPreset)
            {
                // The command preset named by the condition supplies the margin in seconds and
                // whether it runs after the program. With no match they stay 0 and false.
                // int.Parse throws on a non-numeric Margin.
                if (c.Name.Equals(condition.Command))
                {
                    afterex = c.AfterExecute;
                    margin = int.Parse(c.Margin);
                    break;
                }
            }

            // May download guides for the condition's stations through enum_pginfo.
            var r = search_program(condition);
            //ヒットしたら予約
            var rc = r.Count;
            for (int i=0;i<rc;i++)
            {
                var e = r[i];
                Console.WriteLine("hit:"+ e.ShortInfo.event_name+" "+e.start_time.ToString("s"));
                //開始が計測終了日時を過ぎていたら対象外
                if (e.start_time > end_t) continue;
                // A run over all conditions skips programs that have already started. A run for
                // one tag accepts anything from the start of the current broadcast day.
                if (search_tag == null && e.start_time < start_t) continue;
                if (search_tag != null && e.start_time < top_d2) continue;

                //予約実行
                ReserveData rd = new ReserveData();
                rd.StartTime = e.start_time;
                rd.DurationSecond = e.durationSec;
                rd.param1 = 0;
                rd.Title = e.ShortInfo.event_name;
                rd.ServiceID = e.service_id;
                rd.StationName = station_table[rd.ServiceID].name;
                rd.Comment = e.ShortInfo.text_char;
                rd.RecFilePath = condition.Command;
                // The matched search word is put in the file name list, and task_reserve passes it
                // to the scheduler as the file name.
                rd.RecFileNameList.Add(e.SearchWord);
                //番組延長連結
                if (joinprogram) {
                    DateTime end = rd.StartTime.AddSeconds(rd.DurationSecond);
                    
                    //終了を捜して連結してる番組を見つける
                    Regex reg = new Regex("(?<title>.+)[（(][１1][）)]$", RegexOptions.Singleline);
                    var mc = reg.Match(e.ShortInfo.event_name);
                    if (mc.Success)
                    {
                        var title = mc.Groups["title"].Value.Trim();
                        while (i < rc-1)
                        {
                            e = r[i+1];
                            Regex r2 = new Regex("(?<title>.+)[（(][2-9２-９]+[）)]$", RegexOptions.Singleline);
                            mc = r2.Match(e.ShortInfo.event_name);
                            if (!mc.Success) break;
                            if (!title.Equals(mc.Groups["title"].Value.Trim())) break;
                            if (end != e.start_time) break;
                            i++;
                            rd.DurationSecond += e.durationSec;
                            rd.Title = title;
                            end = e.start_time.AddSeconds(e.durationSec);
                        }
                    }
                }
                Console.WriteLine(rd.Title);
                bool srsv = false;
                // A reservation at the same station and start with no file name list counts as
                // already done, and srsv is set. One with the same preset is marked and reserved
                // again. One with a different preset leaves a second reservation to be made
                // alongside it.
                foreach (ReserveData r2 in alreadyreserve)
                {
                    if (rd.ServiceID == r2.ServiceID && rd.StartTime == r2.StartTime)
                    {
                        if (r2.RecFileNameList.Count==0)
                        {
                            Console.WriteLine("予約済み");
                            srsv = true;
                            //自動調整予約-1は予約結果の反映が無いのでここで予約完了に書き換える
                            r2.ReserveID = uint.MaxValue;
                            break;
                        } else if (r2.RecFileNameList[0].Equals(condition.Command))
                        {
                            Console.WriteLine("同じプリセット:上書き");
                            r2.ReserveID = uint.MaxValue;
                            break;
                        }else
                        {
                            Console.WriteLine("プリセット違い");
                        }
                    }
                }
                if (!srsv) {
                    // fn is the label used in log lines; it includes the condition's number
                    // counted from 1.
                    string fn = rd.Title+ " " + rd.StationName+ " "+ rd.StartTime.ToString("yyyy/MM/dd HH:mm:ss") + " 条件番号(" + (loop+1) + ")";
                    //放送後の番組表取得チェック
                    if (condition.DelayReserveCheck == "1")
                    {
                        // The check time is the start minus the margin, or the end plus the margin
                        // for after-execute presets, then one minute earlier and h hours later.
                        // With start 20:00, margin 60, not after-execute and h 2, it goes 19:59,
                        // 19:58, 21:58. If that is more than an hour away, the check is registered
                        // and nothing is reserved now; otherwise the program is reserved at once.
                        int h = condition.DelayReserveHour;
                        //開始時刻（マージン込み）を基準
                        DateTime checkTime = rd.StartTime.AddSeconds(-1 * margin);
                        if (afterex) checkTime = rd.StartTime.AddSeconds(rd.DurationSecond + margin);
                        //設定は開始直後
                        checkTime = checkTime.AddMinutes(-1);
                        //START + 設定時間
                        checkTime = checkTime.AddHours(h);
                        //１時間はあとにする
                        DateTime th = DateTime.Now.AddHours(1);
                        if (checkTime > th)
                        {
                            log_add("放送後予約:" + fn);
                            //登録
                            string ktag = rd.StartTime.ToString("yyyyMMddHHmmss")+"-"+condition.Keyword.Replace("&"," ");
                            task.regist_autoreservecheck(checkTime,ktag,condition.Tag);
                            continue;
                        }
                    }

                    Console.WriteLine("予約実行");
                    var part = new List<ReserveData>();
                    part.Add(rd);
                    // Each program is reserved on its own, so every success or failure gets its
                    // own log line.
                    if (task_reserve(part) > 0)
                    {
                        Console.WriteLine("予約成功");
                        log_add("予約成功:" + fn);
                        n++;
                    }
                    else
                    {
                        Console.WriteLine("予約失敗");
                        log_add("予約失敗:" + fn);
                    }
                }
            }
        }
        log_add("自動予約終了");
        // Writes the buffered entries to the log file and receives them back joined for the reply.
        var lmsg = log_save();
        return JsonConvert.SerializeObject(lmsg);
    }
    public void log_clear()
    {
        log_list = new List<string>();
    }
    /// <summary>
    /// Adds a local timestamp prefix. Nothing touches the disk until log_save runs.
    /// </summary>
    public void log_add(string text)
    {
        //まとめて保存
        string d = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " " + text;
        log_list.Add(d);
    }
    public string log_save()
    {
        string msg = "";

        //サイズ制限
        string fp = Directory.GetCurrentDirectory() + "\\" + log_file_name;
        FileInfo fi = new FileInfo(fp);
        long size = fi.Exists ? fi.Length : 0;
        FileStream f_cut = null;
        StreamWriter sw = null;
        StreamReader sr = null;
        if (size>8192)
        {
            // Opened with exclusive read and write access, so the file can be read in full,
            // truncated to zero length and rewritten through the same handle.
            f_cut = new FileStream(fp, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            sr = new StreamReader(f_cut);
            sw = new StreamWriter(f_cut);

            //すべて読み込む
            List<string> list = new List<string>();
            while (sr.Peek() >= 0) {
                list.Add(sr.ReadLine());
            }
            f_cut.Position = 0;
            f_cut.SetLength(0);
            for (var i = list.Count / 2; i < list.Count; i++)
            {
                sw.WriteLine(list[i]);
            }
        }
        else
        {
            // A small file is appended to, in UTF-8 without a byte order mark.
            sw = new StreamWriter(fp, true, new System.Text.UTF8Encoding(false));
        }
        foreach (string s in log_list)
        {
            sw.WriteLine(s);
            msg = msg + s + "<br/>";
        }
        sw.Flush();
        // The writer is flushed before anything closes. Closing either wrapper also closes f_cut,
        // so the CanRead and CanWrite checks skip a wrapper whose stream is already closed.
        if (sr != null && sr.BaseStream.CanRead) sr.Close();
        if (sw != null && sw.BaseStream.CanWrite) sw.Close();
        if (f_cut != null) f_cut.Close();
        return msg;
    }
}
