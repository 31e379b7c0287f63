using System;
using System.IO;
using System.Windows.Forms;

namespace RRRT {
	static class Program
	{
		/// <summary>
		/// /delayreserve TAG: 自動予約の条件 TAG を確認する (regist_autoreservecheck のタスクから)
		/// /autoreserve: 毎日の自動予約 (regist_autoreserve のタスクから)
		/// それ以外はメイン画面を開く
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// RadioEpg.init, Form1 と設定は Setting フォルダに書くが、フォルダは作らない
			Directory.CreateDirectory(Directory.GetCurrentDirectory() + @"\Setting");

			if (args.Length > 0 && (args[0] == "/delayreserve" || args[0] == "/autoreserve")) {
				RadioEpg radio = new RadioEpg();
				radio.init();
				radio.autoreserve_exec(args[0] == "/delayreserve" ? string.Join(" ", args, 1, args.Length - 1) : null);
				return;
			}

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1());
		}
	}
}
