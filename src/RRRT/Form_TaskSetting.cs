/*
 * Settings dialog that fills its text boxes and two preset grids from TaskSettings when built. On
 * OK it copies them back, saves the file, then adds or removes the daily auto-reservation task
 * only if the checkbox differs from the state read at construction.
 */
using System;
using System.Windows.Forms;

namespace RRRT {
	public partial class Form_TaskSetting : Form
	{
		private TaskSkeduler task = new TaskSkeduler();
		private TaskSettings settings;
		private bool autoreserve;

		public Form_TaskSetting()
		{
			InitializeComponent();

			settings = TaskSkedulerSettings.load();
			textBoxUserId.Text = settings.USER_ID;
			// The stored password is Base64, so it is decoded for display; a stored value that is
			// not valid Base64 throws here.
			textBoxPassword.Text = TaskSkedulerSettings.decode(settings.USER_Passwd);
			foreach (TaskCommand c in settings.CmdPreset) {
				dataGridViewCmd.Rows.Add(c.Name, c.Command, c.Arguments, c.Margin, c.AfterExecute);
			}
			foreach (AppliCommand c in settings.AppPreset) {
				dataGridViewApp.Rows.Add(c.Name, c.Command, c.Arguments);
			}
			checkBoxJoin.Checked = settings.AutoReserve_joinprogram;
			autoreserve = task.check_autoreserve();
			checkBoxAutoReserve.Checked = autoreserve;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// Commits a cell still being edited; without this, the text being typed is not yet in
			// Cells[].Value when the rows are read.
			dataGridViewCmd.EndEdit();
			dataGridViewApp.EndEdit();
			settings.USER_ID = textBoxUserId.Text;
			settings.USER_Passwd = TaskSkedulerSettings.encode(textBoxPassword.Text);
			settings.AutoReserve_joinprogram = checkBoxJoin.Checked;
			settings.CmdPreset.Clear();
			foreach (DataGridViewRow row in dataGridViewCmd.Rows) {
				// Skips the grid's blank entry row.
				if (row.IsNewRow) continue;
				settings.CmdPreset.Add(new TaskCommand {
					Name = (string)row.Cells[0].Value, Command = (string)row.Cells[1].Value, Arguments = (string)row.Cells[2].Value,
					Margin = (string)row.Cells[3].Value, AfterExecute = Equals(row.Cells[4].Value, true) });
			}
			settings.AppPreset.Clear();
			foreach (DataGridViewRow row in dataGridViewApp.Rows) {
				if (row.IsNewRow) continue;
				settings.AppPreset.Add(new AppliCommand {
					Name = (string)row.Cells[0].Value, Command = (string)row.Cells[1].Value, Arguments = (string)row.Cells[2].Value });
			}
			TaskSkedulerSettings.save(settings);

			// 毎日の自動予約タスクは変えたときだけ登録・削除する
			if (checkBoxAutoReserve.Checked && !autoreserve) task.regist_autoreserve();
			if (!checkBoxAutoReserve.Checked && autoreserve) task.unregist_autoreserve();

			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
