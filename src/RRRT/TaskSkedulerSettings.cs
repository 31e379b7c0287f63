/*
 * Reads and writes TaskSettings as XML in Setting\TaskSetting.xml under the current working
 * directory. It also turns the password into Base64 of its UTF-8 bytes, and back again.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace RRRT
{
    static class TaskSkedulerSettings
    {
        static string setting_filename = "\\Setting\\TaskSetting.xml";

        /// <summary>
        /// 保存した設定を読む。ファイルが無ければ空の設定。
        /// </summary>
        public static TaskSettings load()
        {
            // Only a missing file yields defaults; a missing Setting folder or malformed XML still
            // throws to the caller.
            try
            {
                FileStream fs = new FileStream(Directory.GetCurrentDirectory() + setting_filename, FileMode.Open);
                XmlSerializer serializer = new XmlSerializer(typeof(TaskSettings));
                TaskSettings ts = (TaskSettings)serializer.Deserialize(fs);
                fs.Close();
                return ts;
            }
            catch (FileNotFoundException) { }
            return new TaskSettings();
        }

        public static void save(TaskSettings ts)
        {
            // Overwrites any existing file, as UTF-8 without a byte order mark.
            StreamWriter sw = new StreamWriter(Directory.GetCurrentDirectory() + setting_filename, false, new UTF8Encoding(false));
            XmlSerializer serializer = new XmlSerializer(typeof(TaskSettings));
            serializer.Serialize(sw, ts);
            sw.Close();
        }

        /// <summary>
        /// パスワードを保存する形にする (UTF-8 の Base64)
        /// </summary>
        public static string encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string decode(string text)
        {
            // Inverse of encode; text that is not valid Base64 throws FormatException.
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
