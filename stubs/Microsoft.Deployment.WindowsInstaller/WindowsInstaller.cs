// Stand-in for the WiX DTF library Microsoft.Deployment.WindowsInstaller, which no registry here serves.
// Windows Installer hosts the custom actions; this holds only the members CustomActions.cs calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum ActionResult
    {
        Success,
        Failure
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public class CustomActionData : Dictionary<string, string>
    {
    }

    public class Session
    {
        public CustomActionData CustomActionData { get; } = new CustomActionData();
    }
}
