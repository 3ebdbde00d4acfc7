using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace OtherHaMute
{
    /// <summary>
    /// Per-user start at logon: a value under HKCU\...\Run holding the exe's quoted path.
    /// </summary>
    internal static class StartupRegistration
    {
        const String keyRun = @"Software\Microsoft\Windows\CurrentVersion\Run";
        const String valueName = "OtherHaMute";

        // 登録する値（実行ファイルのパスを引用符で囲む）
        static String Command
        {
            get
            {
                return "\"" + Application.ExecutablePath + "\"";
            }
        }

        public static bool IsRegisteredStartup()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyRun))
            {
                // A value that points at another copy of the program does not count.
                return (key != null) && (key.GetValue(valueName) as String == Command);
            }
        }

        public static void OnCmdStartupRegistration()
        {
            try
            {
                bool isRegistered = IsRegisteredStartup();
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyRun))
                {
                    if (isRegistered)
                    {   // 登録済みなら解除
                        key.DeleteValue(valueName);
                    }
                    else
                    {
                        key.SetValue(valueName, Command);
                    }
                }
                DisplayMessage.Show(isRegistered ? "スタートアップの登録を解除しました。" : "スタートアップに登録しました。",
                  "確認 - あざ～HAみゅ～と", MessageBoxIcon.Asterisk);
            }
            catch
            {
                DisplayMessage.Show("スタートアップの登録に失敗しました。", "エラー - あざ～HAみゅ～と",
                  MessageBoxIcon.Hand);
            }
        }
    }
}
