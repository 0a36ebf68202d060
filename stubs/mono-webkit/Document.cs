// Stand-in for the browser engine: a page of the headless DOM for Mono's WebBrowser, parsed with HtmlAgilityPack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using HtmlAgilityPack;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
	/// <summary>A loaded page.</summary>
	class Document : Node, IDocument
	{
		static readonly ConditionalWeakTable<HtmlNode, Element> elements = new ConditionalWeakTable<HtmlNode, Element>();
		readonly Window window;
		readonly string location;

		internal Document(Window window, string location, string html) : base(null, Parse(html))
		{
			this.window = window;
			this.location = location;
		}

		static HtmlNode Parse(string html)
		{
			HtmlDocument doc = new HtmlDocument();
			doc.LoadHtml(html);
			return doc.DocumentNode;
		}

		internal Window Window { get { return window; } }

		internal Element Wrap(HtmlNode node)
		{
			return elements.GetValue(node, n => new Element(this, n));
		}

		internal Nodes Elements(IEnumerable<HtmlNode> nodes)
		{
			return new Nodes(nodes.Where(n => n.NodeType == HtmlNodeType.Element).Select(Wrap));
		}

		// A relative href is taken from the folder of this page; "%3F" in it stays as it is.
		internal string Resolve(string href)
		{
			if (href.Contains(":") || href.StartsWith("/")) return href;
			string path = location.Split('?')[0];
			return path.Substring(0, path.LastIndexOf('/') + 1) + href;
		}

		// Every iframe under the node becomes a child window, first empty, then loaded from its src.
		internal void LoadFrames(HtmlNode node)
		{
			foreach (HtmlNode iframe in node.DescendantsAndSelf("iframe").ToList())
			{
				Element element = Wrap(iframe);
				element.Frame = window.NewFrame(iframe.GetAttributeValue("name", ""));
				string src = iframe.GetAttributeValue("src", "");
				if (src != "") element.Frame.Go(Resolve(HtmlEntity.DeEntitize(src)));
			}
		}

		public IElement GetElementById(string id)
		{
			HtmlNode node = Html.Descendants().FirstOrDefault(n => n.NodeType == HtmlNodeType.Element && n.GetAttributeValue("id", null) == id);
			return node == null ? null : Wrap(node);
		}

		public IElementCollection GetElementsByTagName(string name)
		{
			return Elements(Html.Descendants(name.ToLowerInvariant()));
		}

		IElement First(string name)
		{
			HtmlNode node = Html.Descendants(name).FirstOrDefault();
			return node == null ? null : Wrap(node);
		}

		public IElement Body { get { return First("body"); } }
		public IElement DocumentElement { get { return First("html"); } }
		public string Url { get { return Window.UriOf(location); } }
		IWindow IDocument.Window { get { return window; } }
		public string Title
		{
			get { HtmlNode t = Html.Descendants("title").FirstOrDefault(); return t == null ? "" : HtmlEntity.DeEntitize(t.InnerText); }
			// Setting the title is ignored here; in a browser DOM it changes the page title.
			set { }
		}

		// Everything below is empty: no scripts, no styles, no layout.
		public IAttribute CreateAttribute(string name) { return null; }
		public IElement CreateElement(string tagName) { return null; }
		public IElement GetElement(int x, int y) { return null; }
		public void Write(string text) { }
		public string InvokeScript(string script) { return ""; }
		public IElement Active { get { return null; } }
		public string ActiveLinkColor { get { return ""; } set { } }
		public IElementCollection Anchors { get { return Elements(new HtmlNode[0]); } }
		public IElementCollection Applets { get { return Elements(new HtmlNode[0]); } }
		public string Background { get { return ""; } set { } }
		public string BackColor { get { return ""; } set { } }
		/// <summary>
		/// Charset always reads utf-8 here, whatever the page declares, and setting it is ignored,
		/// unlike a browser document.
		/// </summary>
		public string Charset { get { return "utf-8"; } set { } }
		public string Cookie { get { return ""; } set { } }
		public IDocumentType DocType { get { return null; } }
		public string Domain { get { return ""; } }
		public string ForeColor { get { return ""; } set { } }
		public IElementCollection Forms { get { return Elements(new HtmlNode[0]); } }
		public IElementCollection Images { get { return Elements(new HtmlNode[0]); } }
		public IDOMImplementation Implementation { get { return null; } }
		public string LinkColor { get { return ""; } set { } }
		public IElementCollection Links { get { return Elements(new HtmlNode[0]); } }
		public IStylesheetList Stylesheets { get { return null; } }
		public string VisitedLinkColor { get { return ""; } set { } }
		public event EventHandler LoadStopped { add { } remove { } }
	}
}
