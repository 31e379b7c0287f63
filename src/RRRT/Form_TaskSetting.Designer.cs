namespace RRRT {
	partial class Form_TaskSetting
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBoxUserId;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBoxPassword;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.DataGridView dataGridViewCmd;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnCmdName;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnCmdCommand;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnCmdArguments;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnCmdMargin;
		private System.Windows.Forms.DataGridViewCheckBoxColumn columnCmdAfterExecute;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.DataGridView dataGridViewApp;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnAppName;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnAppCommand;
		private System.Windows.Forms.DataGridViewTextBoxColumn columnAppArguments;
		private System.Windows.Forms.CheckBox checkBoxJoin;
		private System.Windows.Forms.CheckBox checkBoxAutoReserve;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.textBoxUserId = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxPassword = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.dataGridViewCmd = new System.Windows.Forms.DataGridView();
			this.columnCmdName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnCmdCommand = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnCmdArguments = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnCmdMargin = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnCmdAfterExecute = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.label4 = new System.Windows.Forms.Label();
			this.dataGridViewApp = new System.Windows.Forms.DataGridView();
			this.columnAppName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnAppCommand = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnAppArguments = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.checkBoxJoin = new System.Windows.Forms.CheckBox();
			this.checkBoxAutoReserve = new System.Windows.Forms.CheckBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewCmd)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewApp)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(59, 12);
			this.label1.TabIndex = 0;
			this.label1.Text = "ユーザー名";
			// 
			// textBoxUserId
			// 
			this.textBoxUserId.Location = new System.Drawing.Point(100, 12);
			this.textBoxUserId.Name = "textBoxUserId";
			this.textBoxUserId.Size = new System.Drawing.Size(200, 19);
			this.textBoxUserId.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(52, 12);
			this.label2.TabIndex = 2;
			this.label2.Text = "パスワード";
			// 
			// textBoxPassword
			// 
			this.textBoxPassword.Location = new System.Drawing.Point(100, 37);
			this.textBoxPassword.Name = "textBoxPassword";
			this.textBoxPassword.Size = new System.Drawing.Size(200, 19);
			this.textBoxPassword.TabIndex = 3;
			this.textBoxPassword.UseSystemPasswordChar = true;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(12, 66);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(131, 12);
			this.label3.TabIndex = 4;
			this.label3.Text = "予約コマンドのプリセット";
			// 
			// dataGridViewCmd
			// 
			this.dataGridViewCmd.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.dataGridViewCmd.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewCmd.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.columnCmdName,
			this.columnCmdCommand,
			this.columnCmdArguments,
			this.columnCmdMargin,
			this.columnCmdAfterExecute});
			this.dataGridViewCmd.Location = new System.Drawing.Point(12, 81);
			this.dataGridViewCmd.Name = "dataGridViewCmd";
			this.dataGridViewCmd.RowTemplate.Height = 21;
			this.dataGridViewCmd.Size = new System.Drawing.Size(576, 150);
			this.dataGridViewCmd.TabIndex = 5;
			// 
			// columnCmdName
			// 
			this.columnCmdName.HeaderText = "名前";
			this.columnCmdName.Name = "columnCmdName";
			// 
			// columnCmdCommand
			// 
			this.columnCmdCommand.HeaderText = "コマンド";
			this.columnCmdCommand.Name = "columnCmdCommand";
			this.columnCmdCommand.Width = 150;
			// 
			// columnCmdArguments
			// 
			this.columnCmdArguments.HeaderText = "引数";
			this.columnCmdArguments.Name = "columnCmdArguments";
			this.columnCmdArguments.Width = 150;
			// 
			// columnCmdMargin
			// 
			this.columnCmdMargin.HeaderText = "マージン(秒)";
			this.columnCmdMargin.Name = "columnCmdMargin";
			this.columnCmdMargin.Width = 70;
			// 
			// columnCmdAfterExecute
			// 
			this.columnCmdAfterExecute.HeaderText = "終了後に実行";
			this.columnCmdAfterExecute.Name = "columnCmdAfterExecute";
			this.columnCmdAfterExecute.Width = 60;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 240);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(101, 12);
			this.label4.TabIndex = 6;
			this.label4.Text = "アプリのプリセット";
			// 
			// dataGridViewApp
			// 
			this.dataGridViewApp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.dataGridViewApp.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridViewApp.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.columnAppName,
			this.columnAppCommand,
			this.columnAppArguments});
			this.dataGridViewApp.Location = new System.Drawing.Point(12, 255);
			this.dataGridViewApp.Name = "dataGridViewApp";
			this.dataGridViewApp.RowTemplate.Height = 21;
			this.dataGridViewApp.Size = new System.Drawing.Size(576, 110);
			this.dataGridViewApp.TabIndex = 7;
			// 
			// columnAppName
			// 
			this.columnAppName.HeaderText = "名前";
			this.columnAppName.Name = "columnAppName";
			// 
			// columnAppCommand
			// 
			this.columnAppCommand.HeaderText = "コマンド";
			this.columnAppCommand.Name = "columnAppCommand";
			this.columnAppCommand.Width = 200;
			// 
			// columnAppArguments
			// 
			this.columnAppArguments.HeaderText = "引数";
			this.columnAppArguments.Name = "columnAppArguments";
			this.columnAppArguments.Width = 200;
			// 
			// checkBoxJoin
			// 
			this.checkBoxJoin.AutoSize = true;
			this.checkBoxJoin.Location = new System.Drawing.Point(12, 375);
			this.checkBoxJoin.Name = "checkBoxJoin";
			this.checkBoxJoin.Size = new System.Drawing.Size(300, 16);
			this.checkBoxJoin.TabIndex = 8;
			this.checkBoxJoin.Text = "番組の連結（自動予約で 番組名(1)(2)… を続けて予約）";
			this.checkBoxJoin.UseVisualStyleBackColor = true;
			// 
			// checkBoxAutoReserve
			// 
			this.checkBoxAutoReserve.AutoSize = true;
			this.checkBoxAutoReserve.Location = new System.Drawing.Point(12, 397);
			this.checkBoxAutoReserve.Name = "checkBoxAutoReserve";
			this.checkBoxAutoReserve.Size = new System.Drawing.Size(180, 16);
			this.checkBoxAutoReserve.TabIndex = 9;
			this.checkBoxAutoReserve.Text = "毎日 自動予約を実行する";
			this.checkBoxAutoReserve.UseVisualStyleBackColor = true;
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.Location = new System.Drawing.Point(432, 435);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 10;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(513, 435);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 11;
			this.buttonCancel.Text = "キャンセル";
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// Form_TaskSetting
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(600, 470);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxUserId);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBoxPassword);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.dataGridViewCmd);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.dataGridViewApp);
			this.Controls.Add(this.checkBoxJoin);
			this.Controls.Add(this.checkBoxAutoReserve);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Form_TaskSetting";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "設定";
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewCmd)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dataGridViewApp)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
