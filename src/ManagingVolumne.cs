/*
 * Makes audio on the default playback device follow the foreground window: sessions owned by the
 * target process stay or become audible and other sessions are muted. EnumerateCtl opens the
 * default render endpoint's session manager and yields each session; every public operation walks
 * that sequence and releases each yielded session, and all but AlignVolume do so under one static
 * lock. sessionInfoList remembers, per session instance identifier, the mute state a session had
 * when first seen, so DoMainTask never unmutes a session that was muted on its own, and
 * ReturnVolume can restore those states. A sorted static list of excluded process IDs lets focus
 * on shell windows or listed processes leave audio with the previous foreground process.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace OtherHaMute
{
    internal class ManagingVolumne
    {
        #region メンバ
        // オーディオセッション情報構造体
        public struct SessionInfo
        {
            /// <summary>
            /// Session instance identifier from IAudioSessionControl2, the key used to match a live
            /// session to its stored entry.
            /// </summary>
            public String id;
            /// <summary>
            /// Mute state to respect or restore for this session, which is not necessarily its
            /// current state.
            /// </summary>
            public bool isMute;

            public SessionInfo(String id, bool isMute)
            {
                this.id = id;
                this.isMute = isMute;
            }
        }// public struct SessionInfo

        /// <summary>
        /// Per-instance baseline of mute states, replaced wholesale by UpdateSessionInfoList and
        /// DoMainTask and rewritten by the mute-all methods; sessions no longer enumerated drop out
        /// on the next DoMainTask.
        /// </summary>
        List<SessionInfo> sessionInfoList;

        /// <summary>
        /// Static and shared by all instances; kept ascending and free of duplicates so DoMainTask
        /// can stop scanning at the first larger ID.
        /// </summary>
        static List<UInt32> notToBeActivePidList;

        /// <summary>
        /// Foreground process that last received audio; 0 means none yet, in which case an excluded
        /// foreground process is used as is.
        /// </summary>
        static UInt32 lastActiveProcessId;
        #endregion メンバ

        #region APIの宣言
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern Int32 GetWindowThreadProcessId(IntPtr hWnd, out UInt32 lpdwProcessId);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(
            String lpClassName,
            String lpWindowName);

        [DllImport("user32.dll")]
        static extern IntPtr GetDesktopWindow();
        #endregion APIの宣言

        //--------------------------------------------------

        public ManagingVolumne()
        {
            /*
             * コンストラクタ
             */

            // 現在のセッション情報を取得
            UpdateSessionInfoList();
            // The snapshot above is taken before any DoMainTask, so each session's baseline is its
            // state at construction; this static reset also affects any other instance.
            lastActiveProcessId = 0;

            // 非アクティブ対象プロセスID（notToBeActivePidList）を更新（除外リストファイルを読む）
            UpdateNtbaPidList();
            
        }// public ManagingVolumne()

        //--------------------------------------------------

        static void AddToNtbaPidListByProcessName(String processName)
        {
            /*
             * 特定のプロセス名を、非アクティブ対象プロセスIDリスト（notToBeActivePidList）に追加する
             */

            Process[] ar_proc = Process.GetProcessesByName(processName);

            // Names are matched without the .exe extension; no running match adds nothing and
            // several matches add every ID. IDs are captured now, so a process started later is
            // excluded only after the next UpdateNtbaPidList call.
            foreach (Process proc in ar_proc)
            {
                notToBeActivePidList.Add((UInt32)proc.Id);
            }

        }// static void AddToNtbaPidListByProcessName(String processName)

        //--------------------------------------------------

        static object syncObject = new object();

        /// <summary>
        /// Rebuilds the exclusion list from scratch under syncObject, the static lock the instance
        /// methods also take, so DoMainTask never scans a half-built list.
        /// </summary>
        public static void UpdateNtbaPidList()
        {
            /*
             * 非アクティブ対象プロセスIDリスト（notToBeActivePidList）の更新
             */

            lock (syncObject)   // 「排他制御」
            {

                notToBeActivePidList = new List<UInt32>();

                //
                // 非アクティブ対象プロセス名テキストファイル（TXT）から、プロセス名リストを取得
                //

                List<String> ntbaProcNameList = NtbaProcessListFile.Read();

                foreach (String procName in ntbaProcNameList)
                {
                    AddToNtbaPidListByProcessName(procName);
                }

                // Always present, so a process ID of 0 is treated as excluded.
                notToBeActivePidList.Add(0);    // 「0: システムサウンド」対応

                UInt32 processId;   // プロセスIDが入る場所

                // Adds the process that owns the taskbar window, class Shell_TrayWnd.
                GetWindowThreadProcessId(
                    FindWindow("Shell_TrayWnd", null), 
                    out processId);
                notToBeActivePidList.Add(processId);  // 通知領域のプロセスID

                // Looked up by window class Button together with the caption shown.
                IntPtr hStart = FindWindow("Button", "スタート");   // 「スタートボタン」
                GetWindowThreadProcessId(hStart, out processId);
                notToBeActivePidList.Add(processId);  // スタートボタンのプロセスID

                GetWindowThreadProcessId(
                    GetDesktopWindow(), 
                    out processId);
                notToBeActivePidList.Add(processId);  // デスクトップのプロセスID


                // These shell processes are excluded by name in addition to the names from the
                // exclusion file.
                AddToNtbaPidListByProcessName("SearchApp");     // 「SearchApp」

                AddToNtbaPidListByProcessName("ShellExperienceHost");   // 「ShellExperienceHost」


                //
                // 重複したプロセスIDを削除して、ソートする
                //
                notToBeActivePidList = notToBeActivePidList.Distinct().ToList();
                // Distinct then Sort gives the order DoMainTask depends on: with [0, 1200, 4800]
                // and a foreground ID of 3000, its scan stops at 4800 without a hit.
                notToBeActivePidList.Sort();
                
            }

        }// public static void UpdateNtbaPidList()

        //--------------------------------------------------

        static IEnumerable<IAudioSessionControl> EnumerateCtl()
        {
            /*
             * IAudioSessionControlの列挙
             */

            //
            // IAudioSessionContolの列挙
            //
            var deviceEnumerator = (IMMDeviceEnumerator)new MMDeviceEnumerator();
            // Iterator: nothing here runs until the caller starts looping, and the default device
            // is resolved afresh on each enumeration, so a change of default device is picked up
            // on the next call.
            IMMDevice defaultDevice;
            /*
			  EDataFlow.eRender: ユーザーがコンピューター内の1つまたは複数のファイルを最終ユーザー聴取用のオーディオストリーム（音楽など）にレンダリング（再生）したり、サーバーベースのストリーミングオーディオソース（プロバイダー定義のチャネルなど）からレンダリングしたりすることができます。

              ERole.eMultimedia: 音楽やレジャー関連のサウンドUIストリームのデフォルトデバイスロールとして使用されます。クライアントアプリケーションが特定のデバイスのコールで使用されるサポートオーディオ拡張(SFX)デフォルトデバイスを検出する場合は、IMMDeviceEnumerator. GetDefaultAudioEndpointメソッドのroleパラメーター値を eMultimediaに設定します。
             */
            // 規定値オーディオエンドポイントデバイスを取得する
            deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia, out defaultDevice);

            //
            // 列挙できるオーディオセッションを集計し、以下、それを利用されるようにしておく
            //
            var iid = typeof(IAudioSessionManager2).GUID;
            Object o;
            // Activates IAudioSessionManager2 on the default multimedia render endpoint, so
            // sessions on other devices are never seen.
            defaultDevice.Activate(ref iid, 0, IntPtr.Zero, out o);
            var mgr = (IAudioSessionManager2)o;
            IAudioSessionEnumerator sessionEnumerator;
            mgr.GetSessionEnumerator(out sessionEnumerator);
            int count;
            sessionEnumerator.GetCount(out count);

            for (int i = 0; i < count; i++)
            {
                // セッション列挙子から値を取得する
                IAudioSessionControl _sessionControl;
                sessionEnumerator.GetSession(i, out _sessionControl);

                // The caller owns each yielded control and must release it; every caller here does
                // so inside its loop.
                yield return _sessionControl;
            }

            // GetSessionEnumeratorで取得したCOMの破棄
            Marshal.ReleaseComObject(sessionEnumerator);
            // Activateで取得したCOMの破棄
            Marshal.ReleaseComObject(mgr);
            // These releases run once the caller has consumed every session, which each caller
            // here does by looping to the end.
            Marshal.ReleaseComObject(defaultDevice);
            Marshal.ReleaseComObject(deviceEnumerator);

        }// static IEnumerable<IAudioSessionControl> EnumerateCtl()

        //--------------------------------------------------

        public void UpdateSessionInfoList()
        {
            // Replaces the baseline with every session's current mute state, discarding what
            // DoMainTask had carried forward.
            lock (syncObject)   // 「排他制御」
            {

                //
                // セッション情報を取得して、保全
                //

                sessionInfoList = new List<SessionInfo>();

                foreach (var _sessionControl in EnumerateCtl())
                {
                    // Both casts are views of the same COM object, which is released once below.
                    var sc2 = (IAudioSessionControl2)_sessionControl;
                    var vol = (ISimpleAudioVolume)_sessionControl;

                    String sessionId;
                    sc2.GetSessionInstanceIdentifier(out sessionId);

                    bool isMute;
                    vol.GetMute(out isMute);
                    sessionInfoList.Add(new SessionInfo(sessionId, isMute));

                    // GetSessionEnumerator、GetSessionで取得したCOMの破棄
                    Marshal.ReleaseComObject(_sessionControl);
                }

            }

        }// public void UpdateSessionInfoList()

        //--------------------------------------------------

        public void ReturnVolume()
        {
            // Unmutes every session, then re-mutes those whose stored state is muted; a session
            // absent from sessionInfoList ends up unmuted. With stored {A: muted, B: unmuted} and
            // a new session C, A ends muted while B and C are audible.
            lock (syncObject)   // 「排他制御」
            {

                //
                // ミュートを解除して、さらに、保全したミュート状態を復元
                //

                foreach (var _cliantSession in EnumerateCtl())
                {
                    var sc2 = (IAudioSessionControl2)_cliantSession;
                    var vol = (ISimpleAudioVolume)_cliantSession;

                    String sessionId;
                    sc2.GetSessionInstanceIdentifier(out sessionId);

                    Guid dummy = Guid.Empty;
                    vol.SetMute(false, ref dummy);

                    foreach (SessionInfo sfi in sessionInfoList)
                    {
                        if (sfi.id == sessionId && sfi.isMute == true)
                        {
                            vol.SetMute(true, ref dummy);
                            break;
                        }
                    }
                    
                    // GetSessionEnumerator、GetSessionで取得したCOMの破棄
                    Marshal.ReleaseComObject(_cliantSession);
                }

            }

        }// public void ReturnVolume()
        
        //--------------------------------------------------

        public void DoMainTask()
        {
            // One tick of the focus logic: choose the target process, set each session's mute to
            // match it, and carry the baseline forward into a fresh list.
            lock (syncObject)   // 「排他制御」
            {

                //
                // 主となる処理
                //
                // 1. セッションを1つ1つ判定し、追従/非追従を決め、ミュートを処理していく
                // 2. 後で使うかもしれない、「ミュート状態」と「セッションID」を、テンポラリ群の「sessionInfoList」に保全しておく
                //

                List<SessionInfo> tempSInfo = new List<SessionInfo>();  // 一時的保全の<SessionInfo>インスタンスを作成

                //
                // 主になるプロセスIDを取得
                //
                IntPtr hWnd;
                hWnd = GetForegroundWindow();   // 現在アクティブなウィンドウの「ハンドル」を取得
                UInt32 processId;   // プロセスIDが入る場所
                GetWindowThreadProcessId(hWnd, out processId);

                // フォーム入力欄にプロセスIDを入れる
                FormPidOutput.UpdatePidText(processId);

                // Skipped when the setting is off or the foreground process equals
                // lastActiveProcessId, leaving processId as is; an excluded process that stays in
                // front still differs from lastActiveProcessId, so the substitution repeats every
                // tick.
                if (ManagingIni.IsOmitLastActive && processId != lastActiveProcessId)
                {   // 「最終アクティブプロセスを対象外にする」が 及び 「アクティブプロセスIDに変化あり」

                    Boolean isHit = false;  // 「プロセスIDがヒットしたか」初期化

                    foreach (UInt32 ntbaProcId in notToBeActivePidList)
                    {   // すべての非アクティブ対象プロセスIDについて

                        // The list is ascending, so once an ID exceeds the foreground ID no later
                        // one can match.
                        if (ntbaProcId > processId)
                        {   // 「非アクティブ対象プロセスID」が「アクティブプロセスID」を置いていった

                            break;
                        }
                        else if (ntbaProcId == processId)
                        {   // プロセスIDが同じだった

                            isHit = true;   // 「プロセスIDがヒットしたか」に「true」を代入
                            break;
                        }

                    }// foreach (UInt32 ntbaProcId in notToBeActivePidList)

                    if (isHit)
                    {   // 「非アクティブ対象プロセス」だった

                        if (lastActiveProcessId != 0)
                        {
                            // Audio stays with the previous process: with lastActiveProcessId 4000
                            // and the taskbar owner in front, sessions of process 4000 remain
                            // audible.
                            processId = lastActiveProcessId;
                        }

                    }
                    else
                    {   // ヒットしなかった

                        // 最終アクティブプロセスIDを保存
                        lastActiveProcessId = processId;
                    }

                }// if (ManagingIni.IsOmitLastActive && processId != lastActiveProcessId)

                foreach (var _cliantSession in EnumerateCtl())
                {
                    var sc2 = (IAudioSessionControl2)_cliantSession;

                    var vol = (ISimpleAudioVolume)_cliantSession;
                    /*
                     * シンプルなオーディオ セッション用のサウンド ボリュームを制御します。
                     */

                    //
                    // セッションIDから、以前の対応を探し、「ミュート状態」を取得する
                    //

                    String sessionId;
                    sc2.GetSessionInstanceIdentifier(out sessionId);    // セッションインスタンスIDを取得

                    bool isMute;
                    vol.GetMute(out isMute);    // サウンド ボリュームのMuteプロパティの現在の値を取得

                    // Defaults to the live state, so a session first seen now takes its current
                    // mute state as its baseline.
                    SessionInfo sfiStored = new SessionInfo(sessionId, isMute); // ミュート情報を格納用に初期化

                    foreach (SessionInfo sfiRead in sessionInfoList)
                    {
                        if (sfiRead.id == sessionId)
                        {
                            // A stored entry wins over the live state, so mutes applied by this
                            // method are never mistaken for the session's own choice.
                            sfiStored = sfiRead;
                            break;
                        }
                    }

                    //
                    // 追従/非追従を判定して、ミュート状態を処理
                    //

                    UInt32 pid;
                    sc2.GetProcessId(out pid);  // 関連付けられているオーディオ プロセスのプロセス ID を取得

                    Guid dummy = Guid.Empty;

                    // The code treats a return of 0 as the system-sounds session; it is tested
                    // before the process ID, so focus never affects it.
                    if (sc2.IsSystemSoundsSession() == 0)
                    {   // システムサウンドだったら

                        // Audible only when system sounds are not to be muted and its baseline was
                        // unmuted; otherwise it is muted.
                        if (!ManagingIni.IsMuteSystemSound && !sfiStored.isMute)
                        {   // 「システムの通知音をミュートにしない」及び「非ミュート状態を保全していた」なら

                            if (isMute)
                            {   // ミュートになっていたら
                                // ミュートを解除
                                vol.SetMute(false, ref dummy);
                            }
                        }
                        else
                        {
                            if (!isMute)
                            {   // ミュートじゃなかったら
                                // ミュート
                                vol.SetMute(true, ref dummy);
                            }
                        }
                    }
                    else if (pid == processId && !sfiStored.isMute)
                    {   // PIDマッチング ＆ 保全する前は非ミュートだった

                        // A session of the target process whose baseline was muted does not reach
                        // this branch and is kept muted by the branch below.
                        if (isMute)
                        {   // ミュートになっていたら
                            // ミュートを解除
                            vol.SetMute(false, ref dummy);
                        }
                    }
                    else
                    {   // PIDマッチングできなかった

                        // Every other session is muted; as in the branches above, SetMute is
                        // called only when the state actually changes.
                        if (!isMute)
                        {   // ミュートじゃなかったら
                            // ミュート
                            vol.SetMute(true, ref dummy);
                        }
                    }

                    //
                    // テンポラリ群に格納
                    //
                    tempSInfo.Add(sfiStored);

                    // GetSessionEnumerator、GetSessionで取得したCOMの破棄
                    Marshal.ReleaseComObject(_cliantSession);

                }// foreach (var _cliantSession in EnumerateCtl())

                //
                // セッション情報を格納
                //
                sessionInfoList = tempSInfo;

            }

        }// public void DoMainTask()

        //--------------------------------------------------
        
        public void MuteAllSession()
        {
            /*
             * 全アプリをミュートにする
             */

            lock (syncObject)   // 「排他制御」
            {

                // Mutes every session and marks each stored entry muted, so later DoMainTask calls
                // keep them all muted; a session not yet stored is muted now and recorded as muted
                // when DoMainTask first sees it.
                foreach (var _cliantSession in EnumerateCtl())
                {
                    var vol = (ISimpleAudioVolume)_cliantSession;

                    Guid dummy = Guid.Empty;
                    vol.SetMute(true, ref dummy);   // ミュート

                    // GetSessionEnumerator、GetSessionで取得したCOMの破棄
                    Marshal.ReleaseComObject(_cliantSession);
                }

                //
                // セッション情報を格納（保全情報を全ミュートに）
                //

                List<SessionInfo> tempSInfo = new List<SessionInfo>();  // 一時的保全の<SessionInfo>インスタンスを作成

                // Only entries already in sessionInfoList are rewritten; the list is not rebuilt
                // from the sessions just muted.
                foreach (SessionInfo sInfo in sessionInfoList)
                {
                    tempSInfo.Add(new SessionInfo(sInfo.id, true));
                }

                sessionInfoList = tempSInfo;

            }

        }// public void MuteAllSession()
        
        //--------------------------------------------------
        
        public void UnmuteAllSession()
        {
            /*
             * 全アプリのミュートを解除する
             */

            lock (syncObject)   // 「排他制御」
            {

                // Counterpart of MuteAllSession: with every stored entry unmuted, DoMainTask again
                // unmutes whichever sessions belong to the target process.
                foreach (var _cliantSession in EnumerateCtl())
                {
                    var vol = (ISimpleAudioVolume)_cliantSession;

                    Guid dummy = Guid.Empty;
                    vol.SetMute(false, ref dummy);

                    // GetSessionEnumerator、GetSessionで取得したCOMの破棄
                    Marshal.ReleaseComObject(_cliantSession);
                }

                //
                // セッション情報を格納（保全情報を全アンミュートに）
                //

                List<SessionInfo> tempSInfo = new List<SessionInfo>();  // 一時的保全の<SessionInfo>インスタンスを作成

                foreach (SessionInfo sInfo in sessionInfoList)
                {
                    tempSInfo.Add(new SessionInfo(sInfo.id, false));
                }

                sessionInfoList = tempSInfo;
                
            }

        }// public void UnmuteAllSession()
        
        //--------------------------------------------------

        public static void AlignVolume()
        {
            /*
             * 全セッションの音量をデバイスの音量に揃える
             */

            //
            // 列挙できるオーディオセッションを集計し、以下、それを利用されるようにしておく
            //
            foreach (var _cliantSession in EnumerateCtl())
            {
                // Static and run without syncObject, so it works from the command line with no
                // instance and no DoMainTask loop.
                var vol = (ISimpleAudioVolume)_cliantSession;

               Guid dummy = Guid.Empty;
                // 1.0 is the top of the session volume range, so each session plays at the
                // endpoint's own level; mute states are left untouched.
                vol.SetMasterVolume(1f, ref dummy);
                // GetSessionで取得したCOMの破棄
                Marshal.ReleaseComObject(_cliantSession);
            }
        }

        //--------------------------------------------------

    }// class ManagingVolumne

}// namespace OtherHaMute
