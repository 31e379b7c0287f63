/*
 * Settings written by XmlSerializer: the public fields and read-write properties become XML
 * elements, so a renamed member loads as its default from an existing file.
 */
using System;
using System.Collections.Generic;

namespace RRRT
{
    /// <summary>
    /// 予約タスクの設定 (Setting\TaskSetting.xml)
    /// </summary>
    public class TaskSettings
    {
        public string USER_ID = "";
        public string USER_Passwd = "";      //TaskSkedulerSettings.encode したもの
        /// <summary>
        /// Start empty, so a new object, which is what load returns when there is no file, can be
        /// enumerated straight away.
        /// </summary>
        public List<TaskCommand> CmdPreset = new List<TaskCommand>();
        public List<AppliCommand> AppPreset = new List<AppliCommand>();
        public bool AutoReserve_joinprogram;  //番組(1)(2)…を連結して予約する
    }

    /// <summary>
    /// 予約で実行するコマンドのプリセット
    /// </summary>
    public class TaskCommand
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public string Arguments { get; set; }
        /// <summary>
        /// Kept as text, exactly as typed in the grid's margin column.
        /// </summary>
        public string Margin { get; set; }        //秒
        public bool AfterExecute { get; set; }    //番組の終了後に実行する
    }

    /// <summary>
    /// 番組に対して実行するアプリのプリセット
    /// </summary>
    public class AppliCommand
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public string Arguments { get; set; }
    }
}
