// Stand-in for the browser engine: a window (the page or an iframe) of the headless DOM for Mono's WebBrowser.
using System;
using System.IO;
using System.Linq;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
	/// <summary>A window: the browser's page or an iframe; loads local files synchronously.</summary>
	class Window : IWindow
	{
		const string Empty = "<html><head></head><body></body></html>";
		readonly WebBrowser host;
		readonly Window parent;
		string name;
		internal Document Doc;

		internal Window(WebBrowser host, Window parent, string name)
		{
			this.host = host;
			this.parent = parent;
			this.name = name;
			Doc = new Document(this, "about:blank", Empty);
		}

		// Navigating first (the program may cancel), then the file is loaded with its frames and
		// LoadFinished becomes DocumentCompleted. A location is a plain path with its "?query", or another URL.
		internal void Go(string url)
		{
			string location = url.StartsWith("file://") ? url.Substring(7)
				: url.Contains(":") ? url : url.Replace('\\', '/');
			if (!host.Navigating(new Uri(UriOf(location)), name))
				return;
			string file = location.Split('?')[0];
			Document doc = new Document(this, location, file.StartsWith("/") && File.Exists(file) ? File.ReadAllText(file) : Empty);
			Doc = doc;
			if (parent == null) host.TopChanged();
			doc.LoadFrames(doc.Html);
			if (Doc == doc) host.Finished(UriOf(location));
		}

		internal Window NewFrame(string frameName)
		{
			return new Window(host, this, frameName);
		}

		// As IE gave it: the query stays in the last path segment ("sura.html%3Fsid=2").
		internal static string UriOf(string location)
		{
			return location.StartsWith("/") ? "file://" + location.Replace("?", "%3F") : location;
		}

		public IDocument Document { get { return Doc; } }
		public IWindowCollection Frames
		{
			get { return new Nodes(Doc.Html.Descendants("iframe").Select(n => Doc.Wrap(n).Frame).Where(f => f != null)); }
		}
		public IWindow Parent { get { return parent; } }
		public IWindow Top { get { return parent == null ? this : parent.Top; } }
		public string Name { get { return name; } set { name = value; } }

		public void AttachEventHandler(string eventName, EventHandler handler) { }
		public void DetachEventHandler(string eventName, EventHandler handler) { }
		public void Focus() { }
		public void Open(string url) { }
		public void ScrollTo(int x, int y) { }
		public string StatusText { get { return ""; } }
		public IHistory History { get { return null; } }
		public event EventHandler Load { add { } remove { } }
		public event EventHandler Unload { add { } remove { } }
		public event EventHandler OnFocus { add { } remove { } }
		public event EventHandler OnBlur { add { } remove { } }
		public event EventHandler Error { add { } remove { } }
		public event EventHandler Scroll { add { } remove { } }
	}
}
