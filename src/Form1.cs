/*
 * Runs a tray-only volume watcher that has no visible window of its own. The constructor wires the
 * tray icon and a context menu, then starts a thread-pool timer that calls
 * ManagingVolumne.DoMainTask every ManagingIni.TimerInterval milliseconds. The menu is rebuilt
 * from scratch each time it opens, so its check marks follow the current settings. Its clicks are
 * routed by item Name to one handler per submenu. Pausing stops the timer and restores volumes,
 * and Dispose waits for a running pass before doing the same. DisplayMessage, which receives the
 * tray icon from the constructor, reports results as a balloon, a message box or not at all.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using OtherHaMute.Properties;

namespace OtherHaMute
{
    /// <summary>
    /// Static, so any code can report a message without holding a Form1 reference.
    /// </summary>
    internal static class DisplayMessage
    {
        /// <summary>
        /// Tray icon used for balloons; while it is null, Show falls back to a message box.
        /// </summary>
        public static NotifyIcon notifyIcon1;

        /// <summary>
        /// Style 0 suppresses the message, and style 2 or a null icon gives a message box. Any
        /// other value shows a balloon whose icon is mapped from the MessageBoxIcon; for example,
        /// Hand becomes ToolTipIcon.Error.
        /// </summary>
        public static void Show(string text, string title, MessageBoxIcon icon)
        {
            // エラーの場合の表示
            if (ManagingIni.MsgDisplayStyle == 0u) return;
            // フック時はバルーンが上がらないので通常のメッセージボックスを使う
            if ((notifyIcon1 == null)
              || (ManagingIni.MsgDisplayStyle == 2u))
            {
                // Modal: the calling thread waits here until the user presses OK.
                MessageBox.Show(text, title, MessageBoxButtons.OK, icon);
            }
            else
            {
                notifyIcon1.BalloonTipText = text;
                notifyIcon1.BalloonTipTitle = title;
                // Error, Warning and Information share values with Hand, Exclamation and Asterisk,
                // so callers passing either name reach the same case; Question and None fall to
                // default.
                switch (icon)
                {
                    case MessageBoxIcon.Hand:
                        notifyIcon1.BalloonTipIcon = ToolTipIcon.Error;
                        break;
                    case MessageBoxIcon.Exclamation:
                        notifyIcon1.BalloonTipIcon = ToolTipIcon.Warning;
                        break;
                    case MessageBoxIcon.Asterisk:
                        notifyIcon1.BalloonTipIcon = ToolTipIcon.Info;
                        break;
                    default:
                        notifyIcon1.BalloonTipIcon = ToolTipIcon.None;
                        break;
                }
                // 5000 is the requested display time in milliseconds.
                notifyIcon1.ShowBalloonTip(5000);
            }
        }
    }
}

namespace OtherHaMute
{
    public class Form1 : Form
    {
        /// <summary>
        /// Instance state used by each timer pass, by pause and by shutdown; several menu actions
        /// call static members of the same type instead.
        /// </summary>
        private ManagingVolumne managingVolumne;
        private System.Threading.Timer timer;
        /// <summary>
        /// Set while the option or version dialog is open, so a further click on either item
        /// returns without opening a second dialog.
        /// </summary>
        private bool isChildFormVisible;
        /// <summary>
        /// True while monitoring is paused; the menu reads it for the pause check mark, and the
        /// option handler reads it to avoid restarting a paused timer.
        /// </summary>
        private bool isPauseTimer;
        /// <summary>
        /// Icon loaded from resources by InitializeComponent, kept so that resuming can swap back
        /// from the blue pause icon.
        /// </summary>
        private Icon normalIcon;

        //
        // 通常メソッド
        //
        public Form1()
        {
            // Created before the timer at the end of the constructor, because due time 0 makes the
            // timer call into it at once.
            managingVolumne = new ManagingVolumne();
            InitializeComponent();
            normalIcon = notifyIcon1.Icon;

            // From here on, DisplayMessage can use balloons instead of message boxes.
            DisplayMessage.notifyIcon1 = notifyIcon1;
            // クリック時に開くコンテキストメニューの作製
            notifyIcon1.ContextMenuStrip = new ContextMenuStrip(components);
            notifyIcon1.ContextMenuStrip.Name = "contextMenuStrip1";
            // The real items are created in OnOpeningCms1 each time the menu opens.
            notifyIcon1.ContextMenuStrip.Opening += new CancelEventHandler(OnOpeningCms1);
            notifyIcon1.ContextMenuStrip.ItemClicked += new ToolStripItemClickedEventHandler(OnRootItemClicked);
            // Placeholder entry that OnOpeningCms1 clears before adding the real items.
            notifyIcon1.ContextMenuStrip.Items.Add(new ToolStripSeparator());
            // タイマー生成
            // Due time 0 makes the first check run at once; the callback runs on a thread-pool
            // thread, not the UI thread.
            timer = new System.Threading.Timer(OnTimer, null, 0u, ManagingIni.TimerInterval);
        }

        // 一時停止（オーバーライトしているので通常のメソッド）
        private void PauseTimer()
        {
            // Each call flips the state, so both the menu item and a double-click on the icon
            // toggle between paused and running.
            isPauseTimer = !isPauseTimer;
            if (isPauseTimer)
            {
                // Passing Timeout.Infinite for both values stops the timer without disposing it,
                // so it can be restarted later.
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                // Volumes are put back with the same call Dispose makes at shutdown, so a paused
                // app leaves them as on exit.
                managingVolumne.ReturnVolume();
                notifyIcon1.Icon = Resources.icon_blue;
                DisplayMessage.Show("監視処理を一時停止しました。", "確認 - あざ～HAみゅ～と",
                  MessageBoxIcon.Asterisk);
            }
            else
            {
                // Session info is refreshed before the restart, because due time 0 runs the first
                // pass immediately.
                managingVolumne.UpdateSessionInfoList();
                timer.Change(0u, ManagingIni.TimerInterval);
                notifyIcon1.Icon = normalIcon;
                DisplayMessage.Show("監視処理の一時停止を解除しました。", "確認 - あざ～HAみゅ～と", MessageBoxIcon.Asterisk);
            }
        }

        //
        // イベントメソッド
        //
        private void OnTimer(object o)
        {
            managingVolumne.DoMainTask();
        }

        /// <summary>
        /// Clears and rebuilds the whole tree on every opening, so check states reflect ManagingIni
        /// and the startup registration as they are now. Handlers are attached per submenu and tell
        /// items apart by Name.
        /// </summary>
        private void OnOpeningCms1(object sender, CancelEventArgs e)
        {
            ContextMenuStrip cms1 = notifyIcon1.ContextMenuStrip;
            cms1.Items.Clear();
            ToolStripMenuItem item1;
            // 第1階層
            item1 = new ToolStripMenuItem();
            item1.Name = "揃える";
            item1.Text = "全アプリケーションの音量を揃える(&Z)";
            cms1.Items.Add(item1);
            item1 = new ToolStripMenuItem();
            item1.Name = "ミュート";
            item1.Text = "全アプリケーションをミュート(&M)";
            cms1.Items.Add(item1);
            item1 = new ToolStripMenuItem();
            item1.Name = "解除";
            item1.Text = "全アプリケーションのミュートを解除(&K)";
            cms1.Items.Add(item1);
            cms1.Items.Add(new ToolStripSeparator());
            item1 = new ToolStripMenuItem();
            item1.Name = "一時停止";
            item1.Text = "一時停止(&I)";
            if (isPauseTimer) item1.CheckState = CheckState.Checked;
            cms1.Items.Add(item1);
            cms1.Items.Add(new ToolStripSeparator());
            item1 = new ToolStripMenuItem();
            item1.Name = "設定";
            item1.Text = "設定(&O)";
            // Fires for direct children of 設定 only: オプション, システム音, スタートアップ, 直近アクティブ and メッセージ表示形式.
            item1.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.OnOptionItemClicked);
            cms1.Items.Add(item1);
            // 第2階層
            ToolStripMenuItem item2;
            item2 = new ToolStripMenuItem();
            item2.Name = "オプション";
            item2.Text = "オプション(&O)";
            // Though indented deeper, the items below are added to 設定's own drop-down as siblings
            // of オプション, not inside it.
            item1.DropDownItems.Add(item2);
                ToolStripMenuItem item3;
                item3 = new ToolStripMenuItem();
                item3.Name = "システム音";
                item3.Text = "システム音もミュートにする(&S)";
                if (ManagingIni.IsMuteSystemSound) item3.CheckState = CheckState.Checked;
                item1.DropDownItems.Add(item3);
                item3 = new ToolStripMenuItem();
                item3.Name = "スタートアップ";
                item3.Text = "スタートアップに登録(&T)";
                if (StartupRegistration.IsRegisteredStartup()) item3.CheckState = CheckState.Checked;
                item1.DropDownItems.Add(item3);
                item3 = new ToolStripMenuItem();
                item3.Name = "直近アクティブ";
                item3.Text = "直近のアクティブプロセスはミュートにしない(&C)";
                // Clicking this parent raises only OnOptionItemClicked, which has no case for its
                // Name; the toggle works through the same-named child below.
                item3.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.OnOmitLastActiveItemClicked);
                item1.DropDownItems.Add(item3);
                    // 第3階層
                    ToolStripMenuItem item4;
                    item4 = new ToolStripMenuItem();
                    item4.Name = "直近アクティブ";
                    item4.Text = "直近のアクティブプロセスはミュートにしない(&C)";
                    if (ManagingIni.IsOmitLastActive) item4.CheckState = CheckState.Checked;
                    item3.DropDownItems.Add(item4);
                    item3.DropDownItems.Add(new ToolStripSeparator());
                    item4 = new ToolStripMenuItem();
                    item4.Name = "アクティブ表示";
                    item4.Text = "アクティブプロセスID表示(&A)";
                    item3.DropDownItems.Add(item4);
                    item4 = new ToolStripMenuItem();
                    item4.Name = "編集";
                    item4.Text = "「アクティブプロセス対象除外リストファイル」を編集(&E)";
                    item3.DropDownItems.Add(item4);
                    item4 = new ToolStripMenuItem();
                    item4.Name = "更新";
                    item4.Text = "「アクティブプロセス対象除外リスト」を更新(&U)";
                    item3.DropDownItems.Add(item4);
                item3 = new ToolStripMenuItem();
                item3.Name = "メッセージ表示形式";
                item3.Text = "メッセージ表示形式(&D)";
                item3.DropDownItemClicked += new ToolStripItemClickedEventHandler(OnMsgDisplayStyleItemClicked);
                item1.DropDownItems.Add(item3);
                
                    item4 = new ToolStripMenuItem();
                    // Names 0, 1 and 2 are parsed straight into MsgDisplayStyle by
                    // OnMsgDisplayStyleItemClicked, and Indeterminate marks the current choice.
                    item4.Name = "0";
                    item4.Text = "非表示(&0)";
                    if (ManagingIni.MsgDisplayStyle == 0u) item4.CheckState = CheckState.Indeterminate;
                    item3.DropDownItems.Add(item4);
                    item4 = new ToolStripMenuItem();
                    item4.Name = "1";
                    item4.Text = "バルーン(&1)";
                    if (ManagingIni.MsgDisplayStyle == 1u) item4.CheckState = CheckState.Indeterminate;
                    item3.DropDownItems.Add(item4);
                    item4 = new ToolStripMenuItem();
                    item4.Name = "2";
                    item4.Text = "メッセージボックス(&2)";
                    if (ManagingIni.MsgDisplayStyle == 2u) item4.CheckState = CheckState.Indeterminate;
                    item3.DropDownItems.Add(item4);
            // ヘルプ gets no DropDownItemClicked handler; its unnamed children use Click handlers
            // instead.
            item1 = new ToolStripMenuItem();
            item1.Name = "ヘルプ";
            item1.Text = "ヘルプ(&H)";
            cms1.Items.Add(item1);
                // 第2階層
                item2 = new ToolStripMenuItem();
                item2.Text = "Readme.txt(&H)";
                item2.Click += new EventHandler(this.OnClickedReadme);
                item1.DropDownItems.Add(item2);
                item1.DropDownItems.Add(new ToolStripSeparator());
                item2 = new ToolStripMenuItem();
                item2.Text = "バージョン情報(&A)";
                item2.Click += new EventHandler(this.OnClickedVersion);
                item1.DropDownItems.Add(item2);
            item1 = new ToolStripMenuItem();
            item1.Name = "終了";
            item1.Text = "終了(&X)";
            cms1.Items.Add(item1);

            return;
        }

        private void OnRootItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Separators are skipped; 設定 and ヘルプ also arrive here but match no case.
            if (!(e.ClickedItem is ToolStripMenuItem)) return;
            switch (e.ClickedItem.Name)
            {
                case "終了":
                    // The icon is disposed before exiting so it is removed from the tray.
                    notifyIcon1.Dispose();
                    Application.Exit();
                    break;
                case "揃える":
                    // Static call, unlike the mute and unmute cases, which act on the instance.
                    ManagingVolumne.AlignVolume();
                    DisplayMessage.Show("全アプリケーションの音量をデバイスの音量に揃えました。", "確認 - あざ～HAみゅ～と",
                      MessageBoxIcon.Asterisk);
                    break;
                case "ミュート":
                    managingVolumne.MuteAllSession();
                    DisplayMessage.Show("監視処理停止時から全アプリケーションがミュートとなります。", "確認 - あざ～HAみゅ～と",
                      MessageBoxIcon.Asterisk);
                    break;
                case "解除":
                    managingVolumne.UnmuteAllSession();
                    DisplayMessage.Show("監視処理停止時から全アプリケーションのミュートが解除されます。", "確認 - あざ～HAみゅ～と",
                      MessageBoxIcon.Asterisk);
                    break;
                case "一時停止":
                    this.PauseTimer();
                    break;
            }
        }

        private void OnOptionItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (!(e.ClickedItem is ToolStripMenuItem)) return;
            switch (e.ClickedItem.Name)
            {
                case "オプション":
                    // Only one option dialog at a time; a second click while it is open does
                    // nothing.
                    if (!isChildFormVisible)
                    {
                        isChildFormVisible = true;
                        var optionBox = new FormOption();
                        optionBox.ShowDialog(this);
                        if (optionBox.DialogResult == DialogResult.OK)
                        {
                            try
                            {
                                // Converting a decimal outside the uint range throws
                                // OverflowException, and fractions are truncated, so 1.5 becomes
                                // 1. Any exception in this block, including one from the setter,
                                // shows the error instead.
                                ManagingIni.TimerInterval = (uint)optionBox.NumericUpDown1.Value;
                                // Restarts immediately with the new period; while paused, the
                                // resume starts it with that period.
                                if (!isPauseTimer) timer.Change(0u, ManagingIni.TimerInterval);
                            }
                            catch
                            {
                                DisplayMessage.Show("1以上の整数を入力して下さい。", "エラー - あざ～HAみゅ～と",
                                  MessageBoxIcon.Hand);
                            }
                        }
                        // A form shown with ShowDialog is hidden, not disposed, when it closes, so
                        // it is disposed here.
                        optionBox.Dispose();
                        isChildFormVisible = false;
                    }
                    break;
                case "システム音":
                    // Toggled silently; the new state appears as the check mark the next time the
                    // menu opens.
                    ManagingIni.IsMuteSystemSound = !(ManagingIni.IsMuteSystemSound);
                    break;
                case "スタートアップ":
                    StartupRegistration.OnCmdStartupRegistration();
                    break;
            }
        }

        private void OnOmitLastActiveItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (!(e.ClickedItem is ToolStripMenuItem)) return;
            switch (e.ClickedItem.Name)
            {
                case "直近アクティブ":
                    // Toggled silently; the check mark on the same-named child shows the state on
                    // the next opening.
                    ManagingIni.IsOmitLastActive = !(ManagingIni.IsOmitLastActive);
                    break;
                case "アクティブ表示":
                    FormPidOutput.Open();
                    break;
                case "編集":
                    NtbaProcessListFile.Edit();
                    break;
                case "更新":
                    // Static call; the list is rebuilt at once rather than on the next timer pass.
                    ManagingVolumne.UpdateNtbaPidList();
                    DisplayMessage.Show("「アクティブプロセス対象除外リスト」を最新の状態に更新しました。"
                      , "確認 - あざ～HAみゅ～と", MessageBoxIcon.Asterisk);
                    break;
            }
        }

        private void OnMsgDisplayStyleItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (!(e.ClickedItem is ToolStripMenuItem)) return;
            // A failed parse leaves the style unchanged.
            try { ManagingIni.MsgDisplayStyle = uint.Parse(e.ClickedItem.Name); }
            catch { }
        }

        private void OnClickedReadme(object sender, EventArgs e)
        {
            // Opening a file path with Process.Start launches its associated program; a failure
            // such as a missing file is ignored.
            try { System.Diagnostics.Process.Start(Application.StartupPath + "\\Readme.txt"); }
            catch { }
        }

        private void OnClickedVersion(object sender, EventArgs e)
        {
            // Shares the guard with the option dialog, so neither opens while the other is shown.
            if (isChildFormVisible) return;
            isChildFormVisible = true;
            var versionBox = new FormVersion();
            versionBox.ShowDialog(this);
            versionBox.Dispose();
            isChildFormVisible = false;
        }

        private void OnDoubleClickNi1(object sender, MouseEventArgs e)
        {
            this.PauseTimer();
        }

        //
        // オーバーライドメソッド
        //
        protected override void Dispose(bool disposing)
        {
            // The polling stops, a running pass finishing first, so that none mutes after the
            // restore; volumes are restored before the components are torn down.
            using (var stopped = new ManualResetEvent(false)) { if (timer.Dispose(stopped)) stopped.WaitOne(); }
            managingVolumne.ReturnVolume();
            // components holds notifyIcon1 and the context menu strip, both created with it as
            // their container.
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        //
        // Windows フォーム デザイナによって生成されたコード
        //
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "あざ～HAみゅ～と";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnDoubleClickNi1);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);
        }

        private NotifyIcon notifyIcon1;
        private IContainer components;
    }
}
