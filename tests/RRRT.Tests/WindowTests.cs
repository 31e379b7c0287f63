/*
 * Covers state that Form1 keeps between starts (window bounds and page storage), deletion of the
 * guide cache, and the settings dialog. The tests fill the dialog through its controls, found by
 * name, and then click OK. The saved settings are then read back through TaskSkedulerSettings,
 * getPreset and the daily task check.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RRRT.Tests
{
    [Collection("radio")]
    public class WindowTests
    {
        public WindowTests(RadioServer server)
        {
        }

        /// <summary>
        /// Searches nested controls too; Single throws when the name matches no control or more
        /// than one.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void BoundsAndPageStorageAreKeptAcrossStarts()
        {
            using (var work = new WorkFolder())
            {
                Rectangle bounds = new Rectangle(30, 40, 700, 500);
                using (var form = new Form1())
                {
                    form.Show();
                    // Set after Show; the next start in the same folder must come back at exactly
                    // this place and size.
                    form.Bounds = bounds;
                    form.setItem("station", "3");
                    form.Close();
                }
                using (var form = new Form1())
                {
                    form.Show();
                    Assert.Equal(bounds.Location, form.Location);
                    Assert.Equal(bounds.Size, form.Size);
                    Assert.Equal("3", form.getItem("station"));
                    // A key that was never set reads as an empty string.
                    Assert.Equal("", form.getItem("cmdpreset"));

                    // ls_store takes a raw JSON string, which Page.Post sends unchanged, and
                    // ls_restore returns it as stored.
                    Assert.Equal("OK", (string)Page.Post(form, "ls_store", "{\"station\":\"5\"}")["status"]);
                    Assert.Equal("{\"station\":\"5\"}", Page.Get(form, "cmd=ls_restore")["result"].ToString(Newtonsoft.Json.Formatting.None));
                }
            }
        }

        [Fact]
        public void DeleteCacheEmptiesTheCacheAndTheGuideIsFetchedAgain()
        {
            using (var work = new WorkFolder())
            using (var form = new Form1())
            {
                Page.Get(form, "cmd=SendEnumRadioPgInfo&service=1");
                Assert.True(File.Exists(work.PathOf("cache", "epg_cache_TBS.json")));

                // Every file in the cache folder is expected to be gone, while the folder itself
                // remains.
                form.delete_cache("");

                Assert.Empty(Directory.GetFiles(work.PathOf("cache")));
                // With the server still running, the guide is fetched again and the cache file is
                // written anew.
                Assert.Equal("OK", (string)Page.Get(form, "cmd=SendEnumRadioPgInfo&service=1")["status"]);
                Assert.True(File.Exists(work.PathOf("cache", "epg_cache_TBS.json")));
            }
        }

        [Fact]
        public void SettingsDialogSavesWhatIsEnteredAndSetsTheDailyTask()
        {
            using (var work = new WorkFolder())
            {
                using (var dlg = new Form_TaskSetting())
                {
                    dlg.Show();
                    Find<TextBox>(dlg, "textBoxUserId").Text = "radio";
                    Find<TextBox>(dlg, "textBoxPassword").Text = "ひみつ";
                    // The columns are name, command, arguments, margin and the after-execute flag,
                    // read back in that order below.
                    Find<DataGridView>(dlg, "dataGridViewCmd").Rows.Add("録音", "/usr/bin/rec", "%title%", "30", true);
                    Find<DataGridView>(dlg, "dataGridViewApp").Rows.Add("再生", "/usr/bin/player", "%st_id%");
                    Find<CheckBox>(dlg, "checkBoxAutoReserve").Checked = true;
                    Find<Button>(dlg, "buttonOK").PerformClick();
                }

                TaskSettings ts = TaskSkedulerSettings.load();
                Assert.Equal("radio", ts.USER_ID);
                Assert.Equal("ひみつ", TaskSkedulerSettings.decode(ts.USER_Passwd));
                // The password is saved encoded: the stored value differs from the entry, and
                // decode gives the entered text back.
                Assert.NotEqual("ひみつ", ts.USER_Passwd);
                TaskCommand command = ts.CmdPreset.Single();
                Assert.Equal(new object[] { "録音", "/usr/bin/rec", "%title%", "30", true }, new object[] { command.Name, command.Command, command.Arguments, command.Margin, command.AfterExecute });
                Assert.Equal("%st_id%", ts.AppPreset.Single().Arguments);
                using (var form = new Form1())
                {
                    Assert.Equal("{\"cmdpreset\":[\"録音\"],\"apppreset\":[\"再生\"]}", Page.Get(form, "cmd=getPreset")["result"].ToString(Newtonsoft.Json.Formatting.None));
                }
                // Saving with the box checked makes the daily task exist.
                Assert.True(new TaskSkeduler().check_autoreserve());

                using (var dlg = new Form_TaskSetting())
                {
                    dlg.Show();
                    // Reopening the dialog shows the password decoded.
                    Assert.Equal("ひみつ", Find<TextBox>(dlg, "textBoxPassword").Text);
                    Find<CheckBox>(dlg, "checkBoxAutoReserve").Checked = false;
                    Find<Button>(dlg, "buttonOK").PerformClick();
                }
                // Unchecking removes the daily task while the command preset stays saved.
                Assert.False(new TaskSkeduler().check_autoreserve());
                Assert.Equal("録音", TaskSkedulerSettings.load().CmdPreset.Single().Name);
            }
        }
    }
}
