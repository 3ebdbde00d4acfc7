/*
 * Locates, creates, opens and reads a per-user text file beside the executable that lists process
 * names to exclude, one per line. The static constructor fixes the path; Read returns the lines
 * for UpdateNtbaPidList and creates an empty file when it cannot open one, and Edit creates the
 * file if needed before starting it by path.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;

namespace OtherHaMute
{
    internal static class NtbaProcessListFile
    {
        #region 非アクティブ対象除外リストテキストファイル名
        static readonly String pathNtbaProcessListFile;
        #endregion 非アクティブ対象除外リストテキストファイル名
        
        static NtbaProcessListFile()
        {
            /*
             * コンストラクタ ～メインフォーム生成前に一運動～
             */

            //
            // ファイル名を定数にしておく
            //
            pathNtbaProcessListFile = Application.StartupPath + "\\" + Environment.UserName + "_OtherHaMute_exclusion_list.txt";

        }// static NtbaProcessListFile()

        //--------------------------------------------------

        static void Create()
        {
            /*
             * ファイルを生成する
             */
            
            try
            {
                //テキストファイルを作成
                StreamWriter writer = new StreamWriter(
                    pathNtbaProcessListFile,    // 「アクティブプロセス対象除外リストファイル」
                    false,          // 上書き
                    Encoding.UTF8); // UTF-8

                // Overwrite mode would empty an existing file; both callers use Create only when
                // the file is missing or could not be opened.
                writer.Close();
            }
            catch
            {   // 例外が起きたら

                // Windowsの通知機能に表示
                DisplayMessage.Show(
                    "「アクティブプロセス対象除外リストファイル」の作成に失敗しました。",
                    "エラー - あざ～HAみゅ～と",
                    MessageBoxIcon.Error);
            }

        }// private static void Create()

        //--------------------------------------------------

        public static void Edit()
        {
            /*
             * ファイルを拡張子に関連付けられたエディタで開く
             */

            if (File.Exists(pathNtbaProcessListFile) == false)
            {   // ファイルが存在しなかったら

                Create();   // 生成する
            }

            // テキストエディタで開く
            try
            {
                // Starting a file path opens it in the program associated with its extension; any
                // exception is discarded.
                Process.Start(pathNtbaProcessListFile);
            }
            catch
            {
            }
        }

        //--------------------------------------------------

        public static List<String> Read()
        {
            /*
             * 「アクティブプロセス対象除外リストファイル」を読み込む
             */

            List<String> ntbaProcNameList = new List<String>();

            StreamReader reader;    // {ストリーム ～「ファイルの流れ」のようなもの～} として

            try
            {
                // true enables encoding detection from a byte-order mark; if opening fails, the
                // file is created and an empty list returned.
                reader = new StreamReader(
                    pathNtbaProcessListFile,    // 「アクティブプロセス対象除外リストファイル」
                    true);  // エンコード種類を自動判別モード
            }
            catch
            {   // 例外が起きたら

                Create();   // ファイルを生成する

                return ntbaProcNameList;    // 空のリストを返す
            }


            // Every line, blank ones included, becomes a name later passed to
            // Process.GetProcessesByName.
            while (reader.Peek() > -1)
            {
                //  ストリーム（データの「流れ」のようなもの）から、1行ずつ読み込む
                ntbaProcNameList.Add(reader.ReadLine());
            }

            reader.Close();

            return ntbaProcNameList;

        }// public static List<String> Read()

    }// internal static class NtbaProcessListFile

}// namespace OtherHaMute
