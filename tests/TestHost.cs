using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace OtherHaMute.Tests
{
    /// <summary>
    /// Runs the tests from their own folder, so that Application.StartupPath (and with it the
    /// settings file and the exclusion list) is this folder, and holds what the tests share: the
    /// stand-in sessions file, the tray menu and waiting for the timer.
    /// </summary>
    static class TestHost
    {
        static int Main(String[] args)
        {
            return NUnit.ConsoleRunner.Runner.Main(new[] { typeof(TestHost).Assembly.Location, "-domain:None", "-nologo" }.Concat(args).ToArray());
        }

        public static readonly String Folder = Path.GetDirectoryName(typeof(TestHost).Assembly.Location);

        // --- the stand-in sessions file ("foreground <pid>", then "<pid> <id> <mute> <volume>") ---

        public static void LaySessions(String path, uint foreground, params String[] sessions)
        {
            File.WriteAllLines(path + ".new", new[] { "foreground " + foreground }.Concat(sessions).ToArray());
            // A rename, so that a running program never reads the file half written.
            if (File.Exists(path)) File.Replace(path + ".new", path, null);
            else File.Move(path + ".new", path);
        }

        public static String[] Session(String path, String id)
        {
            return File.ReadAllLines(path).Select(l => l.Split(' ')).First(f => f.Length == 4 && f[1] == id);
        }

        public static bool IsMuted(String path, String id) { return Session(path, id)[2] == "1"; }

        // --- waiting ---

        public static void WaitFor(Func<bool> condition, String what, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds) Assert.Fail("timed out waiting for " + what);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>Runs act on the first open form that matches, once it shows (a modal dialog).</summary>
        public static void WhenShown(Func<Form, bool> match, Action<Form> act)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form == null) return;
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        public static T Field<T>(object owner, String name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        // --- the tray menu, opened as a right click opens it ---

        /// <summary>Opens the tray menu and finds an item by the Names (or Texts) along its path.</summary>
        public static ToolStripMenuItem MenuItem(params String[] path)
        {
            ContextMenuStrip menu = DisplayMessage.notifyIcon1.ContextMenuStrip;
            menu.Show(new System.Drawing.Point(0, 0));
            ToolStripItemCollection items = menu.Items;
            ToolStripMenuItem item = null;
            foreach (String step in path)
            {
                item = items.OfType<ToolStripMenuItem>().First(i => i.Name == step || i.Text == step);
                items = item.DropDownItems;
            }
            return item;
        }

        /// <summary>
        /// Clicks an item as the mouse does. Mono's PerformClick raises the submenu's
        /// DropDownItemClicked but not the menu's own ItemClicked, so a top item raises that itself.
        /// </summary>
        public static void ClickMenu(params String[] path)
        {
            ToolStripMenuItem item = MenuItem(path);
            if (item.OwnerItem != null) item.PerformClick();
            else typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(item.Owner, new object[] { new ToolStripItemClickedEventArgs(item) });
            DisplayMessage.notifyIcon1.ContextMenuStrip.Close();
        }
    }
}
