/*
 * Entry point: the volume-alignment switches do their work and exit at once; otherwise a second
 * running copy is refused, Form1 is constructed and a message loop runs with no main form.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace OtherHaMute
{
    internal static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // アプリケーション実行時の引数を取得する
            String[] arAppStartupArg = Environment.GetCommandLineArgs();

            // Element 0 is the executable path, so a length of 2 means exactly one argument; /a
            // aligns volumes and confirms, /a2 aligns silently.
            if (arAppStartupArg.Length == 2)
            {   // 引数が2個のとき
                if (arAppStartupArg[1] == "/a")
                {   // 引数に"/a"があったら

                    ManagingVolumne.AlignVolume();

                    MessageBox.Show("全アプリケーションの音量をデバイスの音量に揃えました。", "確認 - あざ～HAみゅ～と", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    return;
                }
                else if (arAppStartupArg[1] == "/a2")
                {   // 引数に"/a2"があったら

                    ManagingVolumne.AlignVolume();

                    return;
                }
            }

            // 自身のプロセス名で検索
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {   // 同じプロセスが1つでも見つかったら

                // 「多重起動はできません」
                MessageBox.Show("多重起動はできません。", "確認 - あざ～HAみゅ～と", MessageBoxButtons.OK, MessageBoxIcon.Information);

                // The count includes this process, so more than one means another copy is already
                // running.
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            new Form1();
            // No form is passed, so closing a window does not end the loop; it runs until
            // Application.Exit or ExitThread is called.
            Application.Run();

        }// static void Main()
    }
}
