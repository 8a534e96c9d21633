// Stand-in for CefSharp / CefSharp.Wpf (the Chromium browser control), which no registry here serves.
// No browser is rebuilt: the control keeps the address it is asked to load and raises the frame events
// for it, so the code that hosts it runs. Only the members PdfDriver calls are here.
using System;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp
{
    public interface IBrowserProcessHandler { }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
        void Reload();
    }

    public interface IFrame
    {
        string Url { get; }
        bool IsMain { get; }
        IBrowser Browser { get; }
        void ExecuteJavaScriptAsync(string code, string scriptUrl);
    }

    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(Wpf.CefSettings settings, bool performDependencyCheck, IBrowserProcessHandler browserProcessHandler)
        {
            IsInitialized = true;
            return true;
        }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public FrameLoadStartEventArgs(IBrowser browser, IFrame frame) { Browser = browser; Frame = frame; }
        public IBrowser Browser { get; }
        public IFrame Frame { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IBrowser browser, IFrame frame) { Browser = browser; Frame = frame; }
        public IBrowser Browser { get; }
        public IFrame Frame { get; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public ConsoleMessageEventArgs(string message) { Message = message; }
        public string Message { get; }
    }
}

namespace CefSharp.Wpf
{
    public class CefSettings { }

    public class ChromiumWebBrowser : Control, IBrowser, IFrame
    {
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        /// <summary>Setting the address (or binding it) loads it, as in CefSharp.Wpf.</summary>
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register(nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
            new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).RaiseFrameEvents()));

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        public IFrame GetMainFrame() => this;

        public void Load(string url)
        {
            if (Address == url) RaiseFrameEvents();
            else SetCurrentValue(AddressProperty, url);
        }

        private void RaiseFrameEvents()
        {
            FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs(this, this));
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(this, this));
        }

        public void Reload() => Load(Address);

        IFrame IBrowser.MainFrame => this;
        string IFrame.Url => Address;
        bool IFrame.IsMain => true;
        IBrowser IFrame.Browser => this;

        // No script engine: the script is not run.
        void IFrame.ExecuteJavaScriptAsync(string code, string scriptUrl) { }
    }
}
