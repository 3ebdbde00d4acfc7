using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;

namespace OtherHaMute.Tests
{
    /// <summary>
    /// Program.Main as a person starts it: bin/OtherHaMute (the Mono runtime under the program's
    /// name) runs a copy of the exe in a new folder, with its own sessions file. Windows are found
    /// and clicked with xdotool on the test display, where trayer is the notification area.
    /// </summary>
    [TestFixture]
    public class ProgramStartTests
    {
        String folder, sessions;

        [SetUp]
        public void NewFolder()
        {
            folder = Path.Combine(Path.GetTempPath(), "OtherHaMute-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (String file in new[] { "OtherHaMute.exe", "OtherHaMute.exe.config" })
                File.Copy(Path.Combine(TestHost.Folder, file), Path.Combine(folder, file));
            sessions = Path.Combine(folder, "sessions.txt");
            TestHost.LaySessions(sessions, 500, "0 system 0 1.00", "500 front 0 0.50", "600 back 0 0.70", "700 muted 1 0.30");
        }

        [TearDown]
        public void RemoveFolder()
        {
            Directory.Delete(folder, true);
        }

        Process Start(String arguments = "")
        {
            var info = new ProcessStartInfo(Path.Combine(TestHost.Folder, "..", "OtherHaMute"),
                Path.Combine(folder, "OtherHaMute.exe") + " " + arguments) { UseShellExecute = false };
            info.EnvironmentVariables["OTHERHAMUTE_SESSIONS"] = sessions;
            return Process.Start(info);
        }

        static String Xdotool(String arguments)
        {
            var info = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process xdotool = Process.Start(info))
            {
                String output = xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return output.Trim();
            }
        }

        /// <summary>Waits for the message box ("確認 - あざ～HAみゅ～と"), then presses its OK.</summary>
        static void ConfirmMessageBox()
        {
            String window = "";
            TestHost.WaitFor(() => (window = Xdotool("search --name \" - .*HA\"")) != "", "the message box");
            Xdotool("key --window " + window + " Return");
        }

        bool Muted(String id) { return TestHost.IsMuted(sessions, id); }

        String Settings()
        {
            String ini = Path.Combine(folder, Environment.UserName + "_OtherHaMute.ini");
            return File.Exists(ini) ? File.ReadAllText(ini).Replace("\r", "") : "";
        }

        [Test]
        public void FirstStartWritesTheSettingsAndMutesAllButTheForeground()
        {
            using (Process program = Start())
            {
                TestHost.WaitFor(() => Muted("back"), "the first timer pass");
                Assert.IsFalse(Muted("front"));
                Assert.IsFalse(Muted("system"));
                Assert.IsTrue(Muted("muted"));
                Assert.AreEqual("[TIMER]\nINTERVAL=1000\n[VOLUME]\nMUTE_SYSTEM_SOUND=0\nOMIT_LAST_ACTIVE=0\n[OPTION]\nMSG_DISPLAY_STYLE=2\n", Settings());
                program.Kill();
            }
        }

        [Test]
        public void SecondStartIsRefused()
        {
            using (Process first = Start())
            {
                TestHost.WaitFor(() => Muted("back"), "the first copy to run");
                using (Process second = Start())
                {
                    ConfirmMessageBox();
                    Assert.IsTrue(second.WaitForExit(5000), "the second copy ends");
                }
                Assert.IsFalse(first.HasExited);
                first.Kill();
            }
        }

        [Test]
        public void ExitFromTheTrayMenuRestoresTheSessions()
        {
            using (Process program = Start())
            {
                TestHost.WaitFor(() => Muted("back"), "the first timer pass");
                Thread.Sleep(500);
                Xdotool("mousemove 13 13 click 3");   // the icon, first in trayer at the top left
                Thread.Sleep(1000);
                Xdotool("mousemove 80 180 click 1");  // 終了, the menu's last item
                Assert.IsTrue(program.WaitForExit(5000), "the program ends");
                Assert.IsFalse(Muted("back"));
                Assert.IsTrue(Muted("muted"));
            }
        }

        [Test]
        public void SwitchA2AlignsVolumesSilently()
        {
            using (Process program = Start("/a2"))
                Assert.IsTrue(program.WaitForExit(10000), "ends without a dialog");
            Assert.IsTrue(new[] { "system", "front", "back", "muted" }.All(id => TestHost.Session(sessions, id)[3] == "1.00"));
            Assert.IsTrue(Muted("muted"));
            Assert.IsFalse(Muted("back"), "mute states are left alone");
            Assert.AreEqual("", Settings(), "no tray start");
        }

        [Test]
        public void SwitchAAlignsVolumesAndConfirms()
        {
            using (Process program = Start("/a"))
            {
                ConfirmMessageBox();
                Assert.IsTrue(program.WaitForExit(5000));
            }
            Assert.AreEqual("1.00", TestHost.Session(sessions, "muted")[3]);
        }
    }
}
