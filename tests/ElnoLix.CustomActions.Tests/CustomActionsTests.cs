/*
 * Runs the installer custom actions CloseWpfApp and ClearPostboxData against a Session whose
 * CustomActionData the test fills. Each test checks both the ActionResult returned and the effect
 * on a real process or on a temporary folder tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace ElnoLix.CustomActions.Tests
{
    public class CustomActionsTests
    {
        [Fact]
        public void CloseWpfAppEndsTheNamedProgram()
        {
            var name = "elx" + new Random().Next(10000000, 99999999);
            var program = Path.Combine(Path.GetTempPath(), name);
            // Copying sleep under a random eight-digit name gives a process that only this test
            // started, because the process name follows the executable's file name.
            File.Copy("/bin/sleep", program, true);
            var process = Process.Start(program, "60");
            var session = new Session();
            // The program name is the key and its value is left empty.
            session.CustomActionData[name] = string.Empty;

            Assert.Equal(ActionResult.Success, CustomActions.CloseWpfApp(session));
            Assert.True(process.WaitForExit(5000));

            session.CustomActionData.Clear();
            session.CustomActionData[name] = string.Empty;
            // A second call, made after the process has ended, must still succeed.
            Assert.Equal(ActionResult.Success, CustomActions.CloseWpfApp(session));
        }

        [Fact]
        public void ClearPostboxDataKeepsLogsAndRootFiles()
        {
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "user1", "_Failed"));
            Directory.CreateDirectory(Path.Combine(root, "logs"));
            File.WriteAllText(Path.Combine(root, "keep.txt"), "x");
            var session = new Session();
            session.CustomActionData["TARGETDIR"] = root;
            // Strips the drive root, so /tmp/x becomes tmp/x, a path relative to that root.
            session.CustomActionData["USERS_DIR_PATH"] = root.Substring(new DirectoryInfo(root).Root.FullName.Length);

            Assert.Equal(ActionResult.Success, CustomActions.ClearPostboxData(session));

            Assert.False(Directory.Exists(Path.Combine(root, "user1")));
            Assert.True(Directory.Exists(Path.Combine(root, "logs")));
            Assert.True(File.Exists(Path.Combine(root, "keep.txt")));
            session.CustomActionData.Remove("USERS_DIR_PATH");
            // Without USERS_DIR_PATH the action reports Failure.
            Assert.Equal(ActionResult.Failure, CustomActions.ClearPostboxData(session));
        }
    }
}
