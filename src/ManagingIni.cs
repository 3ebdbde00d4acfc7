/*
 * Holds the program's four settings in static fields and mirrors them in a per-user INI file
 * beside the executable, named from the user name. Each property setter clamps its value, stores
 * it and writes it straight back through WritePrivateProfileString, so every assignment persists.
 * The static constructor builds the path first, then loads each key with GetPrivateProfileInt
 * through the same setters, so loading also rewrites the file with normalised values. It ends with
 * one more write of the interval and shows an error with the path if that write reports failure.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace OtherHaMute
{
    internal static class ManagingIni
    {
        //--------------------------------------------------
        #region APIの宣言
        [DllImport("Kernel32.dll")]
        private static extern UInt32 GetPrivateProfileInt(String lpAppName, String lpKeyName, Int32 nDefault, String lpFileName);

        /// <summary>
        /// Returns false when the write fails; the property setters ignore that result, and only
        /// the constructor's final write checks it.
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern bool WritePrivateProfileString(String lpAppName, String lpKeyName, String lpString, String lpFileName);

        #endregion APIの宣言
        //--------------------------------------------------
        #region コンパイル後の設定ファイル名
        static readonly String pathIni;
        #endregion コンパイル後の設定ファイル名
        //--------------------------------------------------
        #region タイマー割り込みの設定

        // TimerIntervalプロパティ用
        private static UInt32 timerInterval;
        public static UInt32 TimerInterval
        {
            get
            {
                return timerInterval;
            }

            set
            {
                // Zero is raised to 1, so the stored interval is never 0; for example an INI value
                // of 0 loads as 1 and is saved back as 1.
                if (value == 0)
                {   // 引数が0msだったら

                    value = 1;  // 1msにキマッちゃえ☆
                }

                timerInterval = value;
                
                // 設定ファイル書き込み
                WritePrivateProfileString("TIMER", "INTERVAL", timerInterval.ToString(), pathIni);
                
            }
        }
        #endregion タイマー割り込みの設定
        //--------------------------------------------------
        #region ミュート設定

        // IsMuteSystemSoundプロパティ用
        private static Boolean isMuteSystemSound;
        /// <summary>
        /// Saved as "1" or "0" under VOLUME/MUTE_SYSTEM_SOUND; when true, DoMainTask keeps the
        /// system-sounds session muted whatever window has focus.
        /// </summary>
        public static Boolean IsMuteSystemSound
        {
            get
            {
                return isMuteSystemSound;
            }

            set
            {
                isMuteSystemSound = value;
                
                // 設定ファイル書き込み
                if (value)
                {
                    WritePrivateProfileString("VOLUME", "MUTE_SYSTEM_SOUND", "1", pathIni);
                }
                else
                {
                    WritePrivateProfileString("VOLUME", "MUTE_SYSTEM_SOUND", "0", pathIni);
                }
                
            }
        }

        // IsOmitLastActiveプロパティ用
        private static Boolean isOmitLastActive;
        /// <summary>
        /// Saved as "1" or "0"; when true, DoMainTask keeps audio with the last non-excluded
        /// foreground process while an excluded one, such as the taskbar or a listed process, is in
        /// front.
        /// </summary>
        public static Boolean IsOmitLastActive
        {
            get
            {
                return isOmitLastActive;
            }

            set
            {
                isOmitLastActive = value;
                
                // 設定ファイル書き込み
                if (value)
                {
                    WritePrivateProfileString("VOLUME", "OMIT_LAST_ACTIVE", "1", pathIni);
                }
                else
                {
                    WritePrivateProfileString("VOLUME", "OMIT_LAST_ACTIVE", "0", pathIni);
                }
                
            }
        }
        #endregion ミュート設定
        //--------------------------------------------------
        #region 通知メッセージの表示スタイル

        // MsgDisplayStyleプロパティ用
        private static UInt32 msgDisplayStyle;
        public static UInt32 MsgDisplayStyle
        {
            get
            {
                return msgDisplayStyle;
            }

            set
            {
                // Values above 2 are replaced by 2, so the field holds 0, 1 or 2; for example 7
                // read from the file is stored and rewritten as 2.
                if (value < 0 || value > 2)
                {   // 引数が0～2の範囲外だったら

                    value = 2;  // 常に表示にキマッちゃえ☆
                }

                msgDisplayStyle = value;
                
                // 設定ファイル書き込み
                WritePrivateProfileString("OPTION", "MSG_DISPLAY_STYLE", msgDisplayStyle.ToString(), pathIni);
                
            }
        }
        #endregion 通知メッセージの表示スタイル
        //--------------------------------------------------

        static ManagingIni()
        {
            /*
             * コンストラクタ ～メインフォーム生成前に一運動～
             */

            //
            // 設定ファイル名を定数にしておく
            //
            pathIni = Application.StartupPath + "\\" + Environment.UserName + "_OtherHaMute.ini";


            // 設定ファイル読み込み
            try
            {
                // pathIni must already be assigned here, because the setter writes to it; a
                // missing file or key gives the default 1000.
                TimerInterval = GetPrivateProfileInt("TIMER", "INTERVAL", 1000, pathIni);
            }
            catch
            {
                TimerInterval = 1000;
            }

            // 設定ファイル読み込み
            try
            {
                // Any nonzero number counts as enabled, and the setter rewrites it as "1"; a
                // stored 5, for example, becomes 1.
                if (GetPrivateProfileInt("VOLUME", "MUTE_SYSTEM_SOUND", 0, pathIni) == 0)
                {
                    IsMuteSystemSound = false;
                }
                else
                {
                    IsMuteSystemSound = true;
                }
            }
            catch
            {
                IsMuteSystemSound = false;
            }

            // 設定ファイル読み込み
            try
            {
                if (GetPrivateProfileInt("VOLUME", "OMIT_LAST_ACTIVE", 0, pathIni) == 0)
                {
                    IsOmitLastActive = false;
                }
                else
                {
                    IsOmitLastActive = true;
                }
            }
            catch
            {
                IsOmitLastActive = false;
            }

            // 設定ファイル読み込み
            try
            {
                // A missing key gives 2, and the setter clamps larger numbers to 2.
                MsgDisplayStyle = GetPrivateProfileInt("OPTION", "MSG_DISPLAY_STYLE", 2, pathIni);
            }
            catch
            {
                MsgDisplayStyle = 2;
            }
            
            // 設定ファイル書き込み
            if (WritePrivateProfileString("TIMER", "INTERVAL", timerInterval.ToString(), pathIni) == false)
            {   // 設定ファイルの書き込みに失敗した時

                // Windowsの通知機能に表示
                DisplayMessage.Show(
                    "設定ファイルの書き込みに失敗しました。" + "\n\n" + pathIni,
                    "エラー - あざ～HAみゅ～と",
                    MessageBoxIcon.Error);
            }
        
        }// static ManagingIni()

    }// internal static class ManagingIni

}// namespace OtherHaMute
