using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace OtherHaMute.Tests
{
    /// <summary>
    /// The tray menu's jobs, run through Form1 as Program.Main creates it, with the stand-in
    /// sessions as the host: 500 is the foreground, 700 was muted before the program started.
    /// </summary>
    [TestFixture]
    public class TrayMenuTests
    {
        static readonly String sessions = Environment.GetEnvironmentVariable("OTHERHAMUTE_SESSIONS");
        static readonly String iniPath = Path.Combine(TestHost.Folder, Environment.UserName + "_OtherHaMute.ini");
        static readonly String listPath = Path.Combine(TestHost.Folder, Environment.UserName + "_OtherHaMute_exclusion_list.txt");
        Form1 form;

        [SetUp]
        public void Start()
        {
            ManagingIni.TimerInterval = 100;
            ManagingIni.MsgDisplayStyle = 0;
            ManagingIni.IsMuteSystemSound = false;
            ManagingIni.IsOmitLastActive = false;
            File.Delete(listPath);
            TestHost.LaySessions(sessions, 500, "0 system 0 1.00", "500 front 0 0.50", "600 back 0 0.70", "700 muted 1 1.00");
            form = new Form1();
            TestHost.WaitFor(() => Muted("back"), "the first timer pass");
        }

        [TearDown]
        public void Stop()
        {
            // As 終了 does: Mono's NotifyIcon is left out of the form's components.
            Icon.Dispose();
            form.Dispose();
        }

        static bool Muted(String id) { return TestHost.IsMuted(sessions, id); }
        static NotifyIcon Icon { get { return DisplayMessage.notifyIcon1; } }

        static void SetForeground(uint pid)
        {
            String[] lines = File.ReadAllLines(sessions);
            TestHost.LaySessions(sessions, pid, lines.Where(l => !l.StartsWith("foreground")).ToArray());
        }

        static String Ini() { return File.ReadAllText(iniPath); }

        [Test]
        public void EachTimerPassMutesAllButTheForeground()
        {
            Assert.IsTrue(Icon.Visible && Icon.Icon != null, "the tray icon is up");
            Assert.IsFalse(Muted("front"));
            Assert.IsTrue(Muted("muted"));
            Assert.IsFalse(Muted("system"), "system sounds stay audible unless the setting says so");

            SetForeground(600);
            TestHost.WaitFor(() => !Muted("back") && Muted("front"), "the foreground to move to 600");

            SetForeground(700);
            TestHost.WaitFor(() => Muted("back"), "the foreground to move to 700");
            Assert.IsTrue(Muted("muted"), "a session muted before the program started stays muted");
        }

        [Test]
        public void SystemSoundsAreMutedOnlyWithTheSetting()
        {
            TestHost.ClickMenu("設定", "システム音");
            TestHost.WaitFor(() => Muted("system"), "the system sounds to be muted");
            StringAssert.Contains("MUTE_SYSTEM_SOUND=1", Ini());

            TestHost.ClickMenu("設定", "システム音");
            TestHost.WaitFor(() => !Muted("system"), "the system sounds to be audible again");
        }

        [Test]
        public void LastActiveProcessStaysAudibleWhileAnExcludedOneIsInFront()
        {
            using (Process helper = Process.Start("sleep", "60"))
            {
                File.WriteAllText(listPath, "sleep\n");
                TestHost.ClickMenu("設定", "直近アクティブ", "直近アクティブ");
                TestHost.ClickMenu("設定", "直近アクティブ", "更新");
                StringAssert.Contains("OMIT_LAST_ACTIVE=1", Ini());
                Thread.Sleep(500);   // passes that take 500 as the last real foreground process

                TestHost.LaySessions(sessions, (uint)helper.Id, File.ReadAllLines(sessions).Skip(1)
                    .Concat(new[] { helper.Id + " helper 0 1.00" }).ToArray());
                TestHost.WaitFor(() => Muted("helper"), "a pass with the excluded process in front");
                Assert.IsFalse(Muted("front"), "the last real foreground process stays audible");
                helper.Kill();
            }
        }

        [Test]
        public void EditingTheExclusionListCreatesItWhenMissing()
        {
            TestHost.ClickMenu("設定", "直近アクティブ", "編集");
            Assert.IsTrue(File.Exists(listPath));
        }

        [Test]
        public void AlignSetsEverySessionToFullVolume()
        {
            ManagingIni.MsgDisplayStyle = 1;
            TestHost.ClickMenu("揃える");
            foreach (String id in new[] { "system", "front", "back", "muted" })
                Assert.AreEqual("1.00", TestHost.Session(sessions, id)[3], id);
            Assert.AreEqual("全アプリケーションの音量をデバイスの音量に揃えました。", Icon.BalloonTipText);
        }

        [Test]
        public void MuteAllAndUnmuteAllLastThroughPause()
        {
            String[] all = { "system", "front", "back", "muted" };
            TestHost.ClickMenu("ミュート");
            TestHost.ClickMenu("一時停止");
            Assert.IsTrue(all.All(Muted), "muted all, then paused");

            TestHost.ClickMenu("一時停止");
            TestHost.ClickMenu("解除");
            TestHost.WaitFor(() => Muted("back"), "a pass after unmuting all");
            TestHost.ClickMenu("一時停止");
            Assert.IsFalse(all.Any(Muted), "unmuted all, then paused");
        }

        [Test]
        public void PauseRestoresTheSessionsAndResumeFollowsAgain()
        {
            ManagingIni.MsgDisplayStyle = 1;
            Icon normal = Icon.Icon;
            // A double click on the tray icon pauses.
            typeof(NotifyIcon).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Icon, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
            Assert.IsFalse(Muted("back"), "the session's own state is back");
            Assert.IsTrue(Muted("muted"));
            Assert.AreNotSame(normal, Icon.Icon);
            Assert.AreEqual("監視処理を一時停止しました。", Icon.BalloonTipText);
            Assert.AreEqual(CheckState.Checked, TestHost.MenuItem("一時停止").CheckState);

            SetForeground(600);
            Thread.Sleep(500);
            Assert.IsFalse(Muted("front"), "nothing follows the foreground while paused");

            TestHost.ClickMenu("一時停止");
            TestHost.WaitFor(() => Muted("front"), "a pass after resuming");
            Assert.AreSame(normal, Icon.Icon);
            Assert.AreEqual("監視処理の一時停止を解除しました。", Icon.BalloonTipText);
        }

        [Test]
        public void ActivePidWindowShowsTheForegroundProcess()
        {
            using (Process helper = Process.Start("sleep", "60"))
            {
                SetForeground((uint)helper.Id);
                TestHost.ClickMenu("設定", "直近アクティブ", "アクティブ表示");
                FormPidOutput window = Application.OpenForms.OfType<FormPidOutput>().Single();
                Label pid = TestHost.Field<Label>(window, "labelPid");
                TestHost.WaitFor(() => pid.Text == helper.Id.ToString(), "the window to show the foreground id");
                Assert.AreEqual("sleep", TestHost.Field<Label>(window, "labelName").Text);
                Assert.IsTrue(window.TopMost);

                CheckBox topmost = TestHost.Field<CheckBox>(window, "cbTopmost");
                typeof(CheckBox).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(topmost, new object[] { EventArgs.Empty });
                Assert.IsFalse(window.TopMost);
                window.Close();
                helper.Kill();
            }
        }

        [Test]
        public void MessageDisplayStyleChoosesHowMessagesShow()
        {
            const String updated = "「アクティブプロセス対象除外リスト」を最新の状態に更新しました。";
            TestHost.ClickMenu("設定", "メッセージ表示形式", "1");
            StringAssert.Contains("MSG_DISPLAY_STYLE=1", Ini());
            Assert.AreEqual(CheckState.Indeterminate, TestHost.MenuItem("設定", "メッセージ表示形式", "1").CheckState);
            TestHost.ClickMenu("設定", "直近アクティブ", "更新");
            Assert.AreEqual(updated, Icon.BalloonTipText);

            Icon.BalloonTipText = "";
            TestHost.ClickMenu("設定", "メッセージ表示形式", "0");
            TestHost.ClickMenu("設定", "直近アクティブ", "更新");
            Assert.AreEqual("", Icon.BalloonTipText);

            String boxTitle = null;
            TestHost.ClickMenu("設定", "メッセージ表示形式", "2");
            TestHost.WhenShown(f => f.Text.EndsWith("あざ～HAみゅ～と"), f => { boxTitle = f.Text; f.Close(); });
            TestHost.ClickMenu("設定", "直近アクティブ", "更新");
            Assert.AreEqual("確認 - あざ～HAみゅ～と", boxTitle);
            Assert.AreEqual("", Icon.BalloonTipText);
        }

        [Test]
        public void OptionsSetTheTimerInterval()
        {
            decimal shown = -1;
            TestHost.WhenShown(f => f is FormOption, f =>
            {
                shown = ((FormOption)f).NumericUpDown1.Value;
                ((FormOption)f).NumericUpDown1.Value = 60000;
                f.AcceptButton.PerformClick();
            });
            TestHost.ClickMenu("設定", "オプション");
            Assert.AreEqual(100, shown);
            StringAssert.Contains("INTERVAL=60000", Ini());
            Thread.Sleep(300);   // the pass that the restart runs at once
            SetForeground(600);
            Thread.Sleep(500);
            Assert.IsFalse(Muted("front"), "the timer now waits a minute");

            TestHost.WhenShown(f => f is FormOption, f => { ((FormOption)f).NumericUpDown1.Value = 5000; f.CancelButton.PerformClick(); });
            TestHost.ClickMenu("設定", "オプション");
            Assert.AreEqual(60000u, ManagingIni.TimerInterval);

            TestHost.WhenShown(f => f is FormOption, f => { ((FormOption)f).NumericUpDown1.Value = 0; f.AcceptButton.PerformClick(); });
            TestHost.ClickMenu("設定", "オプション");
            Assert.AreEqual(1u, ManagingIni.TimerInterval);
            TestHost.WaitFor(() => Muted("front"), "the timer to follow again");
        }

        [Test]
        public void VersionDialogShowsTheProductAndVersion()
        {
            String[] texts = null;
            TestHost.WhenShown(f => f is FormVersion, f =>
            {
                texts = f.Controls.OfType<Label>().Select(l => l.Text).ToArray();
                f.AcceptButton.PerformClick();
            });
            TestHost.ClickMenu("ヘルプ", "バージョン情報(&A)");
            CollectionAssert.AreEqual(new[] { "あざ～HAみゅ～と", "バージョン 1.0.0.0" }, texts);
        }

        [Test]
        public void ReadmeIsShippedWhereTheMenuOpensIt()
        {
            TestHost.ClickMenu("ヘルプ", "Readme.txt(&H)");
            StringAssert.Contains("/a2", File.ReadAllText(Application.StartupPath + "\\Readme.txt"));
        }

        [Test]
        public void StartupRegistrationToggles()
        {
            bool before = StartupRegistration.IsRegisteredStartup();
            TestHost.ClickMenu("設定", "スタートアップ");
            Assert.AreNotEqual(before, StartupRegistration.IsRegisteredStartup());
            Assert.AreEqual(before ? CheckState.Unchecked : CheckState.Checked, TestHost.MenuItem("設定", "スタートアップ").CheckState);
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                Assert.AreEqual(before ? null : "\"" + Application.ExecutablePath + "\"", run.GetValue("OtherHaMute"));

            TestHost.ClickMenu("設定", "スタートアップ");
            Assert.AreEqual(before, StartupRegistration.IsRegisteredStartup());
        }

        [Test]
        public void SettingsAreReadBackOnTheNextStart()
        {
            ManagingIni.TimerInterval = 250;
            ManagingIni.IsMuteSystemSound = true;
            ManagingIni.IsOmitLastActive = true;
            ManagingIni.MsgDisplayStyle = 1;
            File.WriteAllText(iniPath, Ini().Replace("MSG_DISPLAY_STYLE=1", "MSG_DISPLAY_STYLE=7"));

            typeof(ManagingIni).TypeInitializer.Invoke(null, null);   // what the next start runs
            Assert.AreEqual(250u, ManagingIni.TimerInterval);
            Assert.IsTrue(ManagingIni.IsMuteSystemSound);
            Assert.IsTrue(ManagingIni.IsOmitLastActive);
            Assert.AreEqual(2u, ManagingIni.MsgDisplayStyle);
            StringAssert.Contains("MSG_DISPLAY_STYLE=2", Ini());
        }
    }
}
