// Stand-in for the Windows Task Scheduler (the TaskScheduler type library of taskschd.dll),
// compiled in only where the OS is not Windows; the Windows build uses the real library.
// It holds only what TaskSkeduler calls. Each task is kept as its XML in a file under the
// "Tasks" folder of the working folder, one folder per task folder (\RRRT\name is
// Tasks/RRRT/name.xml). Nothing is ever run: LastRunTime stays 1899-12-30 and LastTaskResult
// 267011 (has not run); NextRunTime is worked out from the task's trigger.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace TaskScheduler
{
    public enum _TASK_STATE
    {
        TASK_STATE_DISABLED = 1,
        TASK_STATE_READY = 3
    }

    public enum _TASK_CREATION
    {
        TASK_UPDATE = 4,
        TASK_CREATE_OR_UPDATE = 6,
        TASK_DONT_ADD_PRINCIPAL_ACE = 0x10
    }

    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_NONE = 0
    }

    public interface ITaskService
    {
        void Connect(object serverName, object user, object domain, object password);
        ITaskFolder GetFolder(string path);
    }

    public interface ITaskFolder
    {
        IRegisteredTaskCollection GetTasks(int flags);
        IRegisteredTask GetTask(string path);
        void DeleteTask(string name, int flags);
        IRegisteredTask RegisterTask(string path, string xmlText, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl);
    }

    public interface IRegisteredTaskCollection : IEnumerable
    {
    }

    public interface IRegisteredTask
    {
        string Name { get; }
        string Xml { get; }
        _TASK_STATE State { get; }
        bool Enabled { get; set; }
        DateTime LastRunTime { get; }
        DateTime NextRunTime { get; }
        int LastTaskResult { get; }
    }

    public class TaskScheduler : ITaskService
    {
        public void Connect(object serverName, object user, object domain, object password)
        {
        }

        /// <summary>
        /// "\" is the root, which is always there; a folder that was never created throws, as
        /// the real one does.
        /// </summary>
        public ITaskFolder GetFolder(string path)
        {
            string dir = StubTaskFolder.ToFilePath(path);
            if (path.Trim('\\').Length == 0) Directory.CreateDirectory(dir);
            if (!Directory.Exists(dir))
                throw new FileNotFoundException("The task folder does not exist.", path);
            return new StubTaskFolder(dir);
        }
    }

    class StubTaskFolder : ITaskFolder
    {
        string dir;

        public StubTaskFolder(string dir)
        {
            this.dir = dir;
        }

        public static string ToFilePath(string path)
        {
            string file = Path.Combine(Directory.GetCurrentDirectory(), "Tasks");
            foreach (string part in path.Split('\\'))
            {
                if (part.Length > 0) file = Path.Combine(file, part);
            }
            return file;
        }

        public IRegisteredTaskCollection GetTasks(int flags)
        {
            StubTaskCollection list = new StubTaskCollection();
            foreach (string file in Directory.GetFiles(dir, "*.xml"))
            {
                list.Add(new StubRegisteredTask(file));
            }
            return list;
        }

        /// <summary>
        /// A path that starts with "\" is taken from the root; any other is inside this folder.
        /// </summary>
        string TaskFile(string path)
        {
            return (path.StartsWith("\\") ? ToFilePath(path) : Path.Combine(dir, path.Replace('\\', Path.DirectorySeparatorChar))) + ".xml";
        }

        /// <summary>
        /// A missing task throws, as the real one does.
        /// </summary>
        string ExistingTaskFile(string path)
        {
            string file = TaskFile(path);
            if (!File.Exists(file))
                throw new FileNotFoundException("The task does not exist.", path);
            return file;
        }

        public IRegisteredTask GetTask(string path)
        {
            return new StubRegisteredTask(ExistingTaskFile(path));
        }

        public void DeleteTask(string name, int flags)
        {
            File.Delete(ExistingTaskFile(name));
        }

        /// <summary>
        /// Creates the task's folders; XML that does not parse is refused.
        /// </summary>
        public IRegisteredTask RegisterTask(string path, string xmlText, int flags, object userId, object password, _TASK_LOGON_TYPE logonType, object sddl)
        {
            new XmlDocument().LoadXml(xmlText);
            string file = TaskFile(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, xmlText);
            return new StubRegisteredTask(file);
        }
    }

    class StubTaskCollection : List<IRegisteredTask>, IRegisteredTaskCollection
    {
    }

    class StubRegisteredTask : IRegisteredTask
    {
        const string xmlns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
        static readonly DateTime never = new DateTime(1899, 12, 30);
        string file;

        public StubRegisteredTask(string file)
        {
            this.file = file;
        }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(file); }
        }

        public string Xml
        {
            get { return File.ReadAllText(file); }
        }

        XmlDocument Load(out XmlNamespaceManager context)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Xml);
            context = new XmlNamespaceManager(doc.NameTable);
            context.AddNamespace("pre", xmlns);
            return doc;
        }

        public bool Enabled
        {
            get
            {
                XmlNamespaceManager context;
                XmlNode node = Load(out context).SelectSingleNode("/pre:Task/pre:Settings/pre:Enabled", context);
                return node == null || node.InnerText.Trim() != "false";
            }
            set
            {
                XmlNamespaceManager context;
                XmlDocument doc = Load(out context);
                XmlNode settings = doc.SelectSingleNode("/pre:Task/pre:Settings", context);
                XmlNode node = settings.SelectSingleNode("pre:Enabled", context);
                if (node == null) node = settings.AppendChild(doc.CreateElement("Enabled", xmlns));
                node.InnerText = value ? "true" : "false";
                File.WriteAllText(file, doc.OuterXml);
            }
        }

        public _TASK_STATE State
        {
            get { return Enabled ? _TASK_STATE.TASK_STATE_READY : _TASK_STATE.TASK_STATE_DISABLED; }
        }

        public DateTime LastRunTime
        {
            get { return never; }
        }

        public int LastTaskResult
        {
            get { return 267011; }
        }

        /// <summary>
        /// A TimeTrigger's StartBoundary while it is ahead; a CalendarTrigger's time of day on
        /// the next day it allows (every day, or the DaysOfWeek of ScheduleByWeek).
        /// </summary>
        public DateTime NextRunTime
        {
            get
            {
                XmlNamespaceManager context;
                XmlDocument doc = Load(out context);
                DateTime now = DateTime.Now;
                XmlNode once = doc.SelectSingleNode("/pre:Task/pre:Triggers/pre:TimeTrigger/pre:StartBoundary", context);
                if (once != null)
                {
                    DateTime start = DateTime.Parse(once.InnerText);
                    return start > now ? start : never;
                }
                XmlNode calendar = doc.SelectSingleNode("/pre:Task/pre:Triggers/pre:CalendarTrigger", context);
                if (calendar == null) return never;
                DateTime t = DateTime.Parse(calendar.SelectSingleNode("pre:StartBoundary", context).InnerText);
                if (t < now) t = now.Date + t.TimeOfDay;
                XmlNode days = calendar.SelectSingleNode("pre:ScheduleByWeek/pre:DaysOfWeek", context);
                for (int i = 0; i < 8; i++, t = t.AddDays(1))
                {
                    if (t <= now) continue;
                    if (days == null || days.SelectSingleNode("pre:" + t.DayOfWeek, context) != null) return t;
                }
                return never;
            }
        }
    }
}

namespace System.Runtime.InteropServices
{
    // Compiled only with the stand-in above. TaskSkeduler releases each Task Scheduler object
    // with Marshal.ReleaseComObject, and Mono's throws for an object that is not a COM object,
    // as the stand-in's are. This one releases nothing and returns 0; the compiler takes it in
    // place of the framework's (warning CS0436).
    static class Marshal
    {
        public static int ReleaseComObject(object o)
        {
            return 0;
        }
    }
}
