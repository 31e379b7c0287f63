using System;
using System.ComponentModel;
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
			textBoxPassword.Text = TaskSkedulerSettings.decode(settings.USER_Passwd);
			// 表の編集はそのまま設定のリストに入る
			dataGridViewCmd.AutoGenerateColumns = false;
			dataGridViewCmd.DataSource = new BindingList<TaskCommand>(settings.CmdPreset);
			dataGridViewApp.AutoGenerateColumns = false;
			dataGridViewApp.DataSource = new BindingList<AppliCommand>(settings.AppPreset);
			checkBoxJoin.Checked = settings.AutoReserve_joinprogram;
			autoreserve = task.check_autoreserve();
			checkBoxAutoReserve.Checked = autoreserve;
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			dataGridViewCmd.EndEdit();
			dataGridViewApp.EndEdit();
			settings.USER_ID = textBoxUserId.Text;
			settings.USER_Passwd = TaskSkedulerSettings.encode(textBoxPassword.Text);
			settings.AutoReserve_joinprogram = checkBoxJoin.Checked;
			TaskSkedulerSettings.save(settings);

			// 毎日の自動予約タスクは変えたときだけ登録・削除する
			if (checkBoxAutoReserve.Checked && !autoreserve) task.regist_autoreserve();
			if (!checkBoxAutoReserve.Checked && autoreserve) task.unregist_autoreserve();

			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
