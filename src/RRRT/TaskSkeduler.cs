/*
 * Turns reservation data into Windows Task Scheduler tasks and reads them back. Registration
 * methods load an XML task template from the working directory and fill its registration date,
 * user, trigger times and command through namespace-qualified XPath. They then hand the document
 * to registerTask, which stores it under the \RRRT folder through the Task Scheduler COM API.
 * readTask lists that folder and rebuilds ReserveData from each task's description text, which
 * regist writes as comma-separated fields, so the two must agree on field order. Each method loads
 * TaskSettings itself and opens and releases its own COM objects, so no call order is required.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Xml;
using System.Windows.Forms;
using TaskScheduler;
using Newtonsoft.Json;

namespace RRRT
{
    /// <summary>
    /// Keeps no instance state; the only shared data are the static folder and task-name constants
    /// below.
    /// </summary>
    class TaskSkeduler
    {
        public TaskSkeduler()
        {
        }

        /// <summary>
        /// Task Scheduler folder that holds every task this class creates, reads, deletes or
        /// disables; readTask lists only this folder.
        /// </summary>
        static string task_root_folder = @"\RRRT";
        /// <summary>
        /// Exact name of the recurring task from regist_autoreserve; check_autoreserve compares
        /// names with Equals, so check tasks, whose prefix begins with the same characters, do not
        /// match.
        /// </summary>
        static string autoreserve_task_name = "RRRT自動予約";
        /// <summary>
        /// Prefix of the one-shot tasks from regist_autoreservecheck; readTask and
        /// unregist_autoreservecheck recognise those tasks by it and treat the rest of the name as
        /// the reservation name.
        /// </summary>
        static string autoreservecheck_task_name = "RRRT自動予約：";

        /// <summary>
        /// Prints the title of every reservation readTask finds to the console, one per line.
        /// </summary>
        public void test()
        {
            ReserveData[] rlist = readTask();

            foreach (ReserveData data in rlist)
            {
                Console.WriteLine(data.Title);
            }
        }

        /// <summary>
        /// Replaces each character that Path.GetInvalidFileNameChars reports with an underscore, so
        /// the length never changes.
        /// </summary>
        private static string ValidFileName(string s)
        {
            string str = s;

            foreach (char invalidFileNameChar in Path.GetInvalidFileNameChars())
            {
                str = str.Replace(invalidFileNameChar, '_');
            }

            return str;
        }

        /// <summary>
        /// Maps the reserved path characters to full-width look-alikes so they stay readable, then
        /// lets ValidFileName turn any remaining invalid character into an underscore; "A/B:C"
        /// becomes "A／B：C". The substitutes are themselves valid, so escaping an escaped string
        /// again changes nothing.
        /// </summary>
        private string escape(string text)
        {
            text = text.Replace("\\", "￥");
            text = text.Replace("/", "／");
            text = text.Replace(":", "：");
            text = text.Replace("*", "＊");
            text = text.Replace("?", "？");
            text = text.Replace("<", "＜");
            text = text.Replace(">", "＞");
            text = text.Replace("|", "｜");

            text = ValidFileName(text);

            return text;
        }

        /// <summary>
        /// Expands the %name% placeholders in a command-argument template, with text fields escaped
        /// so they can appear in file names and time fields taken from start_time; unknown
        /// placeholders stay as they are. Replace is ordinal and case-sensitive, which keeps %MM%
        /// (month) apart from %mm% (minute), and a null preset or hitword simply removes its
        /// placeholder.
        /// </summary>
        public string replace(string arg, DateTime start_time, uint duration, int dayofweek, string title, string station, string tag, string perfomer, string preset, string hitword)
        {
            title = escape(title);
            station = escape(station);
            tag = escape(tag);
            perfomer = escape(perfomer);

            arg = arg.Replace("%st_id%", tag);
            arg = arg.Replace("%st_name%", station);
            arg = arg.Replace("%title%", title);
            arg = arg.Replace("%duration_sec%", duration.ToString());
            // Rounds up to whole minutes: 0 gives 0, 60 gives 1, 61 gives 2.
            arg = arg.Replace("%duration_min%", ((duration + 59) / 60).ToString());
            arg = arg.Replace("%artist%", perfomer);

            arg = arg.Replace("%preset%", preset);
            arg = arg.Replace("%keyword%", hitword);

            // For a start at 21:05:09 these give fourteen digits ending 210509, twelve ending
            // 2105, and ten with a two-digit year, all in start_time's own clock with no zone
            // conversion.
            arg = arg.Replace("%datetime%", start_time.ToString("yyyyMMddHHmmss"));
            arg = arg.Replace("%datetime2%", start_time.ToString("yyyyMMddHHmm"));
            arg = arg.Replace("%datetime3%", start_time.ToString("yyMMddHHmm"));
            arg = arg.Replace("%yyyy%", start_time.ToString("yyyy"));
            arg = arg.Replace("%MM%", start_time.ToString("MM"));
            arg = arg.Replace("%dd%", start_time.ToString("dd"));
            arg = arg.Replace("%HH%", start_time.ToString("HH"));
            arg = arg.Replace("%mm%", start_time.ToString("mm"));
            arg = arg.Replace("%ss%", start_time.ToString("ss"));

            // End is start plus the duration in seconds: 1800 from 21:00:00 gives 21:30:00 in
            // %enddatetime%.
            DateTime end_time = start_time.AddSeconds(duration);
            arg = arg.Replace("%enddatetime%", end_time.ToString("yyyyMMddHHmmss"));

            // The short forms keep the first 50 and 80 UTF-16 characters of the escaped values;
            // shorter values pass through unchanged.
            arg = arg.Replace("%short_title%", title.Length > 50 ? title.Substring(0, 50) : title);
            arg = arg.Replace("%short_artist%", perfomer.Length > 80 ? perfomer.Substring(0, 80) : perfomer);

            return arg;
        }

        /// <summary>
        /// Registers one recording task: dayofweek 0 means a single run, otherwise it is a bit mask
        /// of weekdays, and preset names the TaskCommand whose command, arguments and margin are
        /// used. Failures inside the try are written to the console and reported as false.
        /// </summary>
        public bool regist(DateTime start_time, uint duration, int dayofweek, string title, string station, string tag, string perfomer, string preset, string hitword)
        {
            title = escape(title);
            station = escape(station);
            tag = escape(tag);
            perfomer = escape(perfomer);

            int KeywordReserve = 0;
            // Keyword flag stored as the last description field: 1 when a hit word is present, 0
            // for null or empty.
            if ((hitword != null) && (!hitword.Equals(""))) KeywordReserve = 1;

            TaskSettings ts = TaskSkedulerSettings.load();

            // Takes the first preset whose Name equals preset; with no match the freshly
            // constructed TaskCommand is used as it is.
            TaskCommand cmd = new TaskCommand();
            foreach(TaskCommand c in ts.CmdPreset){
                if (c.Name == preset)
                {
                    cmd = c;
                    break;
                }
            }
             
            try
            {
                XmlDocument doc = new XmlDocument();

                // Templates are read relative to the current directory, a one-time one for
                // dayofweek 0 and a weekly one otherwise. Each node selected below must exist in
                // the chosen template, or the null element makes the assignment throw into the
                // catch.
                if (dayofweek == 0)
                    doc.Load("task_once.xml");
                else
                    doc.Load("task_week.xml");

                string xmlns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
                XmlNamespaceManager context = new XmlNamespaceManager(doc.NameTable);
                context.AddNamespace("pre", xmlns);
                XmlNode root = doc.DocumentElement;

                // タスクスケジューラ登録情報
                XmlElement date = (XmlElement)root.SelectSingleNode("/pre:Task/pre:RegistrationInfo/pre:Date", context);
                XmlElement registerAuther = (XmlElement)root.SelectSingleNode("/pre:Task/pre:RegistrationInfo/pre:Author", context);

                // The "s" format writes local time as yyyy-MM-ddTHH:mm:ss without a zone
                // designator.
                date.InnerText = DateTime.Now.ToString("s");
                // Author is the host name and the configured user joined by a backslash.
                registerAuther.InnerText = Dns.GetHostName() + "\\" + ts.USER_ID;

                // プリンシパル情報
                XmlElement userId = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Principals/pre:Principal/pre:UserId", context);

                userId.InnerText = ts.USER_ID;

                // 実際のテレビ予約開始時刻より、指定秒数前にタスクを実行する
                bool after_execute = cmd.AfterExecute;
                // The margin is preset text that must parse as an integer, or the exception ends
                // in the catch and regist returns false. Start 21:00:00 with margin 60 runs the
                // task at 20:59:00.
                int margin_sec = int.Parse(cmd.Margin);
                DateTime dt_reserve = start_time.AddSeconds(-1 * margin_sec);
                // With AfterExecute the task runs after the programme: start 21:00:00, duration
                // 1800 and margin 60 give 21:31:00.
                if (after_execute)
                    dt_reserve = start_time.AddSeconds(duration + margin_sec);

                // 過去に実行予定だった場合
                if (dayofweek == 0 && dt_reserve < DateTime.Now)
                    dt_reserve = DateTime.Now.AddSeconds(10);

                // A one-time run time already in the past was moved to ten seconds from now just
                // above, so it still fires; weekly start times are kept even when past because the
                // calendar trigger repeats.
                if (dayofweek == 0)
                {
                    // 一回録画のみ

                    // タスク実行時刻
                    XmlElement timerTrigger = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Triggers/pre:TimeTrigger/pre:StartBoundary", context);
                    timerTrigger.InnerText = dt_reserve.ToString("s");

                    // 期限切れ時刻
                    XmlElement timerTriggerEnd = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Triggers/pre:TimeTrigger/pre:EndBoundary", context);
                    // The one-time trigger expires seven days after the programme start, counted
                    // from start_time and not from the adjusted run time.
                    DateTime limit_date = start_time.AddDays(7);
                    timerTriggerEnd.InnerText = limit_date.ToString("s");
                }
                else
                {
                    // 週間予約

                    // タスク実行時刻
                    XmlElement schTrigger = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Triggers/pre:CalendarTrigger/pre:StartBoundary", context);
                    schTrigger.InnerText = dt_reserve.ToString("s");

                    XmlNode daysNode = root.SelectSingleNode("/pre:Task/pre:Triggers/pre:CalendarTrigger/pre:ScheduleByWeek/pre:DaysOfWeek", context);
                    // Empties whatever days the template lists so only the days from the mask
                    // remain.
                    while (daysNode.ChildNodes.Count > 0)
                    {
                        daysNode.RemoveChild(daysNode.ChildNodes[0]);
                    }
                    string[] weeks = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
                    int dw = dayofweek;
                    // Bit i of dayofweek, lowest first, selects weeks[i], Sunday being bit 0; bits
                    // above 6 are ignored. For 34 (binary 100010) bits 1 and 5 add Monday and
                    // Friday, and since PrependChild puts each new day first, Friday ends up
                    // before Monday. Elements are created in the task namespace so the XPath and
                    // schema see them.
                    for (int i = 0; i < 7; i++)
                    {
                        if ((dw % 2) == 1)
                            daysNode.PrependChild(doc.CreateElement(weeks[i], xmlns));
                        dw /= 2;
                    }

                }

                // アクション
                XmlElement cmdline = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Actions/pre:Exec/pre:Command", context);
                cmdline.InnerText = cmd.Command;

                XmlElement workingDir = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Actions/pre:Exec/pre:WorkingDirectory", context);
                // Working directory is the folder part of the command path; for a bare file name
                // it is empty.
                workingDir.InnerText = System.IO.Path.GetDirectoryName(cmd.Command);

                string args = cmd.Arguments;

                // Title, station, tag and performer were escaped above and are escaped again
                // inside replace, which leaves them unchanged.
                args = replace(args, start_time, duration, dayofweek, title, station, tag, perfomer, preset, hitword);

                // %margin% is the one placeholder replace does not handle, so it is filled here
                // with the preset's margin text as written.
                args = args.Replace("%margin%", cmd.Margin);

                XmlElement arguments = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Actions/pre:Exec/pre:Arguments", context);
                arguments.InnerText = args;

                // remark
                XmlNode remark = root.SelectSingleNode("/pre:Task/pre:RegistrationInfo/pre:Description", context);
                // Whole seconds since the FILETIME epoch in UTC; any fraction is dropped. readTask
                // multiplies it back.
                long start = start_time.ToFileTime() / TimeSpan.TicksPerSecond;
                // Description layout read back by readTask: tag, start seconds, duration,
                // dayofweek, title, preset, keyword flag. Commas in title and preset become
                // full-width commas so Split(',') still yields seven fields; readTask uses field 0
                // as the station name, 3 as param1, 5 in RecFileNameList and 6 as TuijyuuFlag.
                remark.InnerText = tag + "," + start + "," + duration + "," + dayofweek + "," + title.Replace(",", "，") + "," + preset.Replace(",", "，") + "," + KeywordReserve;

                // Joins the escaped title, the start as fourteen digits and the preset with
                // hyphens, so registering the same title, start and preset again updates the
                // existing task instead of adding another.
                string task_name = title + "-" + start_time.ToString("yyyyMMddHHmmss") + "-" + preset;

                registerTask(doc, task_name);

                return true;
            }
            catch (Exception e)
            {
                // A missing template or node, a bad margin or a Task Scheduler refusal all arrive
                // here and become false.
                Console.WriteLine(e);
                return false;
            }
        }

        // RRRTの自動予約タスクが存在するかどうか
        public bool check_autoreserve()
        {
            // Returns true only when \RRRT holds a task named exactly autoreserve_task_name. Every
            // error, a missing \RRRT folder included, reaches the outer catches through the inner
            // rethrows and gives false.
            TaskSettings ts = TaskSkedulerSettings.load();

            ITaskService service = null;
            IRegisteredTaskCollection tasks = null;

            try
            {
                service = new TaskScheduler.TaskScheduler();
                // Null arguments connect to the local computer as the current user.
                service.Connect(null, null, null, null);
                ITaskFolder folder = null;
                try
                {
                    folder = service.GetFolder(task_root_folder);
                    try
                    {
                        // Flag 0 lists the folder's tasks without the hidden ones.
                        tasks = folder.GetTasks(0);
                    }
                    catch (System.UnauthorizedAccessException e)
                    {
                        throw e;
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (folder != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }

                // Each task is released in its own finally, the matching one included, before
                // return leaves the loop; the collection and service are released by the outer
                // finally.
                if (tasks != null)
                {
                    foreach (IRegisteredTask task in tasks)
                    {
                        try
                        {
                            if (task.Name.Equals(autoreserve_task_name))
                            {
                                return true;
                            }
                        }
                        catch (System.UnauthorizedAccessException e)
                        {
                        }
                        catch (Exception e)
                        {
                        }
                        finally
                        {
                            if (task != null)
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(task);
                        }
                    }
                }
            }
            catch (System.UnauthorizedAccessException e)
            {
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (tasks != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(tasks);

                if (service != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(service);
            }

            return false;
        }

        // 毎日予約一覧をチェックするタスク
        public bool regist_autoreserve()
        {
            // Registers from task_reserve.xml a task that runs this executable, taking its
            // schedule from the template except for the start time. An existing task of the same
            // name is replaced, and any failure inside the try is printed and gives false.
            TaskSettings ts = TaskSkedulerSettings.load();

            string app_path = System.Windows.Forms.Application.ExecutablePath;

            try
            {
                XmlDocument doc = new XmlDocument();

                doc.Load("task_reserve.xml");

                string xmlns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
                XmlNamespaceManager context = new XmlNamespaceManager(doc.NameTable);
                context.AddNamespace("pre", xmlns);
                XmlElement root = doc.DocumentElement;

                // タスクスケジューラ登録情報
                XmlElement date = (XmlElement)root.SelectSingleNode("/pre:Task/pre:RegistrationInfo/pre:Date", context);
                date.InnerText = DateTime.Now.ToString("s");

                // タスク実行時刻
                XmlElement schTrigger = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Triggers/pre:CalendarTrigger/pre:StartBoundary", context);

                // Picks one of sixty start minutes: rand 0-29 gives 06:00-06:29 and 30-59 gives
                // 05:30-05:59, so rand 10 is 06:10 and 45 is 05:45. The date part is a fixed past
                // day, leaving the template's calendar trigger to repeat from it.
                int rand = new Random().Next(60);
                DateTime dt_reserve = new DateTime(2018, 1, 1, 5 + (rand < 30 ? 1 : 0), rand, 0);
                schTrigger.InnerText = dt_reserve.ToString("s");


                // プリンシパル情報
                XmlElement userId = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Principals/pre:Principal/pre:UserId", context);

                userId.InnerText = ts.USER_ID;

                // アクション
                XmlElement programPath = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Actions/pre:Exec/pre:Command", context);
                // The task starts this executable by the full path from
                // Application.ExecutablePath.
                programPath.InnerText = app_path;

                XmlElement workingDir = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Actions/pre:Exec/pre:WorkingDirectory", context);
                // Working directory is the current directory at registration, so the relative
                // template paths used here resolve the same way when the task starts the program.
                workingDir.InnerText = Directory.GetCurrentDirectory();

                registerTask(doc, autoreserve_task_name);

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        /// <summary>
        /// Deletes the recurring task by name; deleteTask ignores a missing task or folder.
        /// </summary>
        public void unregist_autoreserve()
        {
            List<String> list = new List<String>();

            list.Add(autoreserve_task_name);

            deleteTask(list);
        }

        // X分後録画をチェックするタスク
        public bool regist_autoreservecheck(DateTime task_time, string reserve_name, string rserve_tag)
        {
            // Registers from task_reserve_once.xml a one-shot task that starts this executable at
            // task_time with /delayreserve and the tag. The task name is the check prefix plus
            // reserve_name, and its description holds only the tag, which readTask returns as the
            // first RecFileNameList entry.
            TaskSettings ts = TaskSkedulerSettings.load();

            string app_path = System.Windows.Forms.Application.ExecutablePath;

            try
            {
                XmlDocument doc = new XmlDocument();

                doc.Load("task_reserve_once.xml");

                string xmlns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
                XmlNamespaceManager context = new XmlNamespaceManager(doc.NameTable);
                context.AddNamespace("pre", xmlns);
                XmlElement root = doc.DocumentElement;

                // タスクスケジューラ登録情報
                XmlElement date = (XmlElement)root.SelectSingleNode("/pre:Task/pre:RegistrationInfo/pre:Date", context);
                date.InnerText = DateTime.Now.ToString("s");

                // タスク実行時刻
                XmlElement timerTrigger = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Triggers/pre:TimeTrigger/pre:StartBoundary", context);
                timerTrigger.InnerText = task_time.ToString("s");

                // 期限切れ時刻
                XmlElement timerTriggerEnd = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Triggers/pre:TimeTrigger/pre:EndBoundary", context);
                // The trigger expires one hour after task_time, so a run at 21:00:00 expires at
                // 22:00:00.
                DateTime task_time_end = task_time.AddHours(1);
                timerTriggerEnd.InnerText = task_time_end.ToString("s");


                // プリンシパル情報
                XmlElement userId = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Principals/pre:Principal/pre:UserId", context);

                userId.InnerText = ts.USER_ID;

                // アクション
                XmlElement programPath = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Actions/pre:Exec/pre:Command", context);
                programPath.InnerText = app_path;

                XmlElement workingDir = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Actions/pre:Exec/pre:WorkingDirectory", context);
                workingDir.InnerText = Directory.GetCurrentDirectory();

                // remark
                String args = "/delayreserve " + rserve_tag;

                // The tag is inserted as it is, without the escaping that regist applies.
                XmlElement arguments = (XmlElement)root.SelectSingleNode("/pre:Task/pre:Actions/pre:Exec/pre:Arguments", context);
                arguments.InnerText = args;

                XmlNode remark = root.SelectSingleNode("/pre:Task/pre:RegistrationInfo/pre:Description", context); 
                remark.InnerText = rserve_tag;


                // Registering the same reserve_name again replaces the earlier task, since
                // registerTask creates or updates.
                registerTask(doc, autoreservecheck_task_name + reserve_name);

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        /// <summary>
        /// Deletes the check tasks readTask reports: all of them when tag is null, otherwise only
        /// those whose description equals tag. readTask puts the task name in RecFilePath, and
        /// because it swallows errors, a failed listing deletes nothing.
        /// </summary>
        public void unregist_autoreservecheck(string tag)
        {
            List<String> list = new List<String>();

            ReserveData[] rlist = readTask();

            foreach(ReserveData re in rlist)
            {
                // Only names with the check prefix qualify; every other task is skipped.
                if (re.RecFilePath.StartsWith(autoreservecheck_task_name))
                {
                    if (tag == null)
                    {
                        list.Add(re.RecFilePath);
                    }
                    else
                    {
                        // readTask always adds the description as the first entry for check tasks,
                        // and the count check guards the index.
                        if ((re.RecFileNameList.Count > 0) && (re.RecFileNameList[0] == tag))
                            list.Add(re.RecFilePath);
                    }
                }
            }

            deleteTask(list);
        }


        /// <summary>
        /// Stores the document's XML as \RRRT\task_name, creating the task or replacing one of the
        /// same name, under the configured user with the password from TaskSkedulerSettings.decode.
        /// Every failure reaches the caller, and both COM objects are released in the finally
        /// blocks either way.
        /// </summary>
        public void registerTask(XmlDocument document, string task_name)
        {
            TaskSettings ts = TaskSkedulerSettings.load();

            ITaskService service = null;
            try
            {
                service = new TaskScheduler.TaskScheduler();

                // コンピュータへの接続
                service.Connect(null, null, null, null);

                ITaskFolder folder = null;
                try
                {
                    string fullpath = task_root_folder + "\\" + task_name;

                    folder = service.GetFolder(@"\");
                    // Registering from the root folder with the full path places the task in \RRRT
                    // without first fetching that folder.
                    try
                    {
                        // 作成した定義でコンピュータに登録
                        folder.RegisterTask(fullpath,
                                                        document.InnerXml,
                                                        (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE,
                                                        ts.USER_ID,
                                                        TaskSkedulerSettings.decode(ts.USER_Passwd),
                                                        _TASK_LOGON_TYPE.TASK_LOGON_NONE,
                                                        null);
                    }
                    catch (System.UnauthorizedAccessException e)
                    {
                        throw e;
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                finally
                {
                    if (folder != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }
            }
            finally
            {
                if (service != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(service);
            }
        }

        /// <summary>
        /// Lists the tasks in \RRRT and turns each into a ReserveData, returning an empty array
        /// when the folder cannot be read. Check tasks get their title from the name and their tag
        /// from the description. Other tasks need at least five description fields and are skipped
        /// otherwise.
        /// </summary>
        public ReserveData[] readTask()
        {
            List<ReserveData> r_list = new List<ReserveData>();

            TaskSettings ts = TaskSkedulerSettings.load();

            ITaskService service = null;
            IRegisteredTaskCollection tasks = null;

            try
            {
                service = new TaskScheduler.TaskScheduler();
                service.Connect(null, null, null, null);
                ITaskFolder folder = null;
                try
                {
                    folder = service.GetFolder(task_root_folder);
                    try
                    {
                        tasks = folder.GetTasks(0);
                    }
                    catch (System.UnauthorizedAccessException e)
                    {
                        throw e;
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                catch (System.UnauthorizedAccessException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (folder != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }

                if (tasks != null)
                {
                    // Collects a text dump of each task's name, last result, state, last run time
                    // and description.
                    StringBuilder sb = new StringBuilder();

                    foreach (IRegisteredTask task in tasks)
                    {
                        try
                        {
                            string name = task.Name;
                            int lastResult = task.LastTaskResult;
                            _TASK_STATE state = task.State;
                            DateTime lastRun = task.LastRunTime;

                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(task.Xml);

                            string xmlns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
                            XmlNamespaceManager context = new XmlNamespaceManager(doc.NameTable);
                            context.AddNamespace("pre", xmlns);
                            XmlElement root = doc.DocumentElement;

                            XmlNode remark = root.SelectSingleNode("/pre:Task/pre:RegistrationInfo/pre:Description", context); 
                            XmlNode command = root.SelectSingleNode("/pre:Task/pre:Actions/pre:Exec/pre:Command", context);
                            XmlNode arguments = root.SelectSingleNode("/pre:Task/pre:Actions/pre:Exec/pre:Arguments", context);

                            string remark_val = "";
                            if (remark != null) remark_val = remark.InnerText;
                            string CommandPath = command.InnerText;
                            if (arguments != null) CommandPath += " " + arguments.InnerText;


                            sb.AppendLine("=========");
                            sb.AppendLine(string.Format("タスク名:{0}", name));
                            sb.AppendLine(string.Format("結果:{0}", lastResult));
                            sb.AppendLine(string.Format("状態:{0}", state));
                            sb.AppendLine(string.Format("実行日時:{0}", lastRun.ToString("yyyy/MM/dd HH:mm:ss")));
                            sb.AppendLine(string.Format("desc:{0}", remark_val));
                            sb.AppendLine("=========");

                            if (name.StartsWith(autoreservecheck_task_name))
                            {
                                ReserveData rd = new ReserveData();
                                // Title is the literal label followed by the name after the check
                                // prefix.
                                rd.Title = "予約実行:" + task.Name.Substring(autoreservecheck_task_name.Length);//タイトル
                                // 録画開始時間（運用番組表に記載されている値を使用）
                                DateTime dt = task.NextRunTime;
                                // Start is the next run time, or the last run time once the next
                                // has passed; the wall-clock fields are copied into a value marked
                                // DateTimeKind.Utc without conversion.
                                if (task.NextRunTime < DateTime.Now) dt = task.LastRunTime;
                                rd.StartTimeEpg = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, DateTimeKind.Utc);

                                rd.StartTime = rd.StartTimeEpg;
                                
                                // Check tasks have no duration, station or recording parameters,
                                // so these fields are zero or empty.
                                rd.DurationSecond = 0;
                                rd.RecSetting.TuijyuuFlag = 0;
                                rd.StationName = "";
                                // RecMode 5 marks a disabled task, 0 any other state.
                                if (state == _TASK_STATE.TASK_STATE_DISABLED) rd.RecSetting.RecMode = 5;//録画モード
                                else rd.RecSetting.RecMode = 0;//録画モード

                                // A task whose next run is ahead and that has never run, its
                                // LastRunTime year being below 2000, shows the fixed status value
                                // in place of its last result.
                                if ((task.NextRunTime > DateTime.Now) && (lastRun.Year < 2000))
                                {
                                    lastResult = 267011; // 予約中
                                }

                                rd.RecFilePath = name;
                                rd.Comment = CommandPath;
                                // The signed result is cast to uint, so a negative HRESULT appears
                                // as its unsigned bit pattern.
                                rd.ReserveStatus = (uint)lastResult;
                                rd.param1 = 0;
                                // ReserveID is the position in the returned array, so it shifts
                                // when tasks are added or removed between calls.
                                rd.ReserveID = (uint)r_list.Count;

                                rd.RecFileNameList.Add(remark_val);


                                r_list.Add(rd);
                            }
                            else
                            {
                                // Splits the description that regist wrote; its titles and presets
                                // hold no ASCII commas because regist swapped them for full-width
                                // ones.
                                string[] datas = remark_val.Split(',');
                                if (datas.Length > 4)
                                {
                                    ReserveData rd = new ReserveData();
                                    rd.Title = datas[4];//タイトル
                                    // Field 1 is whole seconds since the FILETIME epoch;
                                    // multiplying by ticks per second restores 100-ns units, so
                                    // 13000000000 becomes 130000000000000000, read back as UTC.
                                    long startlong = long.Parse(datas[1]) * TimeSpan.TicksPerSecond;
                                    rd.StartTime = DateTime.FromFileTimeUtc(startlong);

                                    // 録画開始時間（運用番組表に記載されている値を使用）
                                    DateTime dt = task.NextRunTime;
                                    if (task.NextRunTime < DateTime.Now) dt = task.LastRunTime;
                                    rd.StartTimeEpg = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, DateTimeKind.Utc);

                                    rd.DurationSecond = uint.Parse(datas[2]);
                                    // Field 5, the preset, goes into RecFileNameList when present.
                                    if (datas.Length > 5) rd.RecFileNameList.Add(datas[5]);

                                    rd.RecSetting.TuijyuuFlag = 0;
                                    // Field 6, the keyword flag, becomes TuijyuuFlag; byte.Parse
                                    // rejects anything outside 0-255.
                                    if (datas.Length > 6) rd.RecSetting.TuijyuuFlag = byte.Parse(datas[6]);
                                    // Field 0 holds the tag regist wrote, and it is used as
                                    // StationName.
                                    rd.StationName = datas[0];
                                    if (state == _TASK_STATE.TASK_STATE_DISABLED) rd.RecSetting.RecMode = 5;//録画モード
                                    else rd.RecSetting.RecMode = 0;//録画モード


                                    if ((task.NextRunTime > DateTime.Now) && (lastRun.Year < 2000))
                                    {
                                        lastResult = 267011; // 予約中
                                    }
                                    
                                    rd.RecFilePath = name;
                                    rd.Comment = CommandPath;
                                    rd.ReserveStatus = (uint)lastResult;
                                    // Field 3, the weekday mask or 0 for a single run, is kept in
                                    // param1.
                                    rd.param1 = uint.Parse(datas[3]);
                                    rd.ReserveID = (uint)r_list.Count;

                                    r_list.Add(rd);
                                }
                            }





                        }
                        catch (System.UnauthorizedAccessException e)
                        {
                        }
                        catch (Exception e)
                        {
                            // A task whose description fails to parse is printed and left out, so
                            // the remaining tasks still load.
                            Console.WriteLine(e.Message);
                        }
                        finally
                        {
                            if (task != null)
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(task);
                        }
                    }
                }
            }
            catch (System.UnauthorizedAccessException e)
            {
            }
            catch (Exception e)
            {
                // A failure before enumeration, such as a missing \RRRT folder, leaves the list
                // empty.
                Console.WriteLine(e.Message);
            }
            finally
            {
                if (tasks != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(tasks);

                if (service != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(service);
            }

            return r_list.ToArray();
        }

        /// <summary>
        /// Deletes the named tasks from \RRRT. The first failure ends the loop, later names are not
        /// attempted, and no error reaches the caller, nor does a missing \RRRT folder.
        /// </summary>
        public void deleteTask(List<String> list)
        {
            TaskSettings ts = TaskSkedulerSettings.load();

            ITaskService service = null;

            try
            {
                service = new TaskScheduler.TaskScheduler();
                service.Connect(null, null, null, null);
                ITaskFolder folder = null;
                try
                {
                    try
                    {
                        folder = service.GetFolder(task_root_folder);
                        foreach (string name in list)
                        {
                            // Names are relative to \RRRT, so the RecFilePath values from readTask
                            // can be passed directly.
                            folder.DeleteTask(name, 0);
                        }
                    }
                    catch (System.UnauthorizedAccessException e)
                    {
                    }
                    catch (Exception e)
                    {
                    }
                }
                finally
                {
                    if (folder != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }
            }
            finally
            {
                if (service != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(service);
            }
        }

        /// <summary>
        /// Disables each named task and re-registers it with its XML, which then says it is
        /// disabled, adding TASK_DONT_ADD_PRINCIPAL_ACE. The first failure is thrown to the caller.
        /// </summary>
        public void disableTask(List<String> list)
        {
            TaskSettings ts = TaskSkedulerSettings.load();

            ITaskService service = null;

            try
            {
                service = new TaskScheduler.TaskScheduler();
                service.Connect(null, null, null, null);
                ITaskFolder folder = null;
                try
                {
                    folder = service.GetFolder(task_root_folder);
                    foreach (string name in list)
                    {
                        IRegisteredTask task = null;
                        try
                        {
                            // GetTask throws for a name missing from \RRRT; the exception leaves
                            // the loop, so later names stay unchanged while earlier ones remain
                            // disabled.
                            task = folder.GetTask(name);
                            task.Enabled = false;

                            string xml = task.Xml;

                            folder.RegisterTask(name,
                                                            xml,
                                                            (int)_TASK_CREATION.TASK_UPDATE | (int)_TASK_CREATION.TASK_DONT_ADD_PRINCIPAL_ACE,
                                                            ts.USER_ID,
                                                            TaskSkedulerSettings.decode(ts.USER_Passwd),
                                                            _TASK_LOGON_TYPE.TASK_LOGON_NONE,
                                                            null);

                        }
                        catch (System.UnauthorizedAccessException e)
                        {
                            throw e;
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }
                        finally
                        {
                            if (task != null)
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(task);
                        }
                    }
                }
                finally
                {
                    if (folder != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(folder);
                }
            }
            finally
            {
                if (service != null)
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(service);
            }
        }
    }
}
