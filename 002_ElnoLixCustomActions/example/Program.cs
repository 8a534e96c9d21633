// Does Windows Installer's part for the custom actions here: fills the session's CustomActionData
// and calls each action, as the uninstall sequence would.
// Usage: InstallerExample.exe TARGETDIR USERS_DIR_PATH [process name ...]
using System;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;

namespace ElnoLix.CustomActions.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: InstallerExample.exe TARGETDIR USERS_DIR_PATH [process name ...]");
                return 2;
            }

            var closeSession = new Session();
            foreach (var name in args.Skip(2))
            {
                closeSession.CustomActionData[name] = string.Empty;
            }

            var clearSession = new Session();
            clearSession.CustomActionData["TARGETDIR"] = args[0];
            clearSession.CustomActionData["USERS_DIR_PATH"] = args[1];

            var closed = CustomActions.CloseWpfApp(closeSession);
            var cleared = CustomActions.ClearPostboxData(clearSession);
            Console.WriteLine($"CloseWpfApp: {closed}, ClearPostboxData: {cleared}");
            return closed == ActionResult.Success && cleared == ActionResult.Success ? 0 : 1;
        }
    }
}
