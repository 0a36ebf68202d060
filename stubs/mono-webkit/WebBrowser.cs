// Stand-in for the browser engine: a headless DOM for Mono's WebBrowser (no drawing, no scripts).
using System;
using System.Reflection;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;
using SWF = System.Windows.Forms;

namespace Mono.WebKit
{
	/// <summary>The engine that Mono.WebBrowser.Manager creates for MONO_BROWSER_ENGINE=webkit.</summary>
	public class WebBrowser : IWebBrowser, INavigation
	{
		const BindingFlags Inner = BindingFlags.NonPublic | BindingFlags.Instance;
		static readonly FieldInfo documentReady = typeof(SWF.WebBrowserBase).GetField("documentReady", Inner);
		static readonly FieldInfo documentCache = typeof(SWF.WebBrowser).GetField("document", Inner);

		SWF.WebBrowser control;
		Action<SWF.WebBrowserNavigatingEventArgs> onNavigating;
		Window top;

		public bool Load(IntPtr handle, int width, int height)
		{
			control = (SWF.WebBrowser)SWF.Control.FromHandle(handle);
			onNavigating = (Action<SWF.WebBrowserNavigatingEventArgs>)Delegate.CreateDelegate(
				typeof(Action<SWF.WebBrowserNavigatingEventArgs>), control, typeof(SWF.WebBrowser).GetMethod("OnNavigating", Inner));
			top = new Window(this, null, null);
			return true;
		}

		// Mono's Navigate clears documentReady before Go: the document stays readable while Navigating runs.
		internal bool Navigating(Uri url, string frame)
		{
			documentReady.SetValue(control, true);
			SWF.WebBrowserNavigatingEventArgs e = new SWF.WebBrowserNavigatingEventArgs(url, frame);
			onNavigating(e);
			return !e.Cancel;
		}

		// Mono keeps the HtmlDocument it made for the old page; a new top page needs a new one.
		internal void TopChanged()
		{
			documentCache.SetValue(control, null);
		}

		internal void Finished(string url)
		{
			if (LoadFinished != null) LoadFinished(this, new LoadFinishedEventArgs(url));
		}

		public event LoadFinishedEventHandler LoadFinished;

		public IWindow Window { get { return top; } }
		public IDocument Document { get { return top.Doc; } }
		public INavigation Navigation { get { return this; } }
		public void Go(string url) { top.Go(url); }
		/// <summary>
		/// The load flags are ignored here; the page loads just as with Go(url).
		/// </summary>
		public void Go(string url, LoadFlags flags) { top.Go(url); }
		/// <summary>
		/// Initialized is true here even before Load has created the top window.
		/// </summary>
		public bool Initialized { get { return true; } }

		// Everything below does nothing: no drawing, no scripts, no history.
		public void Shutdown() { }
		public void FocusIn(FocusOption focus) { }
		public void FocusOut() { }
		public void Activate() { }
		public void Deactivate() { }
		public void Resize(int width, int height) { }
		public void Render(byte[] data) { }
		public void Render(string html) { }
		public void Render(string html, string uri, string contentType) { }
		public void ExecuteScript(string script) { }
		public bool Offline { get { return false; } set { } }
		public bool Back() { return false; }
		public bool Forward() { return false; }
		public void Home() { }
		// Mono runs Refresh while a modal dialog is up (it clears documentReady, then reloads): the page stays.
		public void Reload() { documentReady.SetValue(control, true); }
		public void Reload(ReloadOption option) { Reload(); }
		public void Stop() { }
		public void Go(int offset) { }
		public void Go(int offset, bool relative) { }
		public bool CanGoBack { get { return false; } }
		public bool CanGoForward { get { return false; } }
		public int HistoryCount { get { return 0; } }
		public event NodeEventHandler KeyDown { add { } remove { } }
		public event NodeEventHandler KeyPress { add { } remove { } }
		public event NodeEventHandler KeyUp { add { } remove { } }
		public event NodeEventHandler MouseClick { add { } remove { } }
		public event NodeEventHandler MouseDoubleClick { add { } remove { } }
		public event NodeEventHandler MouseDown { add { } remove { } }
		public event NodeEventHandler MouseEnter { add { } remove { } }
		public event NodeEventHandler MouseLeave { add { } remove { } }
		public event NodeEventHandler MouseMove { add { } remove { } }
		public event NodeEventHandler MouseUp { add { } remove { } }
		public event EventHandler Focus { add { } remove { } }
		public event CreateNewWindowEventHandler CreateNewWindow { add { } remove { } }
		public event AlertEventHandler Alert { add { } remove { } }
		public event LoadStartedEventHandler LoadStarted { add { } remove { } }
		public event LoadCommitedEventHandler LoadCommited { add { } remove { } }
		public event ProgressChangedEventHandler ProgressChanged { add { } remove { } }
		public event StatusChangedEventHandler StatusChanged { add { } remove { } }
		public event SecurityChangedEventHandler SecurityChanged { add { } remove { } }
		public event ContextMenuEventHandler ContextMenuShown { add { } remove { } }
		public event NavigationRequestedEventHandler NavigationRequested { add { } remove { } }
	}
}
