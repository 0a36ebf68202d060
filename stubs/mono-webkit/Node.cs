// Stand-in for the browser engine: the node base and lists of the headless DOM for Mono's WebBrowser.
using System;
using System.Collections;
using System.Linq;
using HtmlAgilityPack;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
	/// <summary>A node of the parsed page. Mono's wrappers attach their handlers here, one object per node.</summary>
	abstract class Node : INode
	{
		internal readonly HtmlNode Html;
		internal readonly Document Doc;

		protected Node(Document doc, HtmlNode html)
		{
			Doc = doc ?? (Document)this;
			Html = html;
		}

		public event NodeEventHandler Click;
		public event NodeEventHandler MouseDown;
		public event NodeEventHandler MouseUp;
		public event NodeEventHandler OnFocus;

		/// <summary>HtmlElement.RaiseEvent: a click checks a box before its handlers and follows a link after them.</summary>
		public void FireEvent(string eventName)
		{
			NodeEventArgs e = new NodeEventArgs(this);
			switch (eventName.ToLowerInvariant())
			{
			case "onclick":
				Clicking();
				if (Click != null) Click(this, e);
				Clicked();
				break;
			case "onmousedown": if (MouseDown != null) MouseDown(this, e); break;
			case "onmouseup": if (MouseUp != null) MouseUp(this, e); break;
			case "onfocus": if (OnFocus != null) OnFocus(this, e); break;
			}
		}

		protected virtual void Clicking() { }
		protected virtual void Clicked() { }

		public INode Parent
		{
			get { return Html.ParentNode == null || Html.ParentNode.NodeType != HtmlNodeType.Element ? null : Doc.Wrap(Html.ParentNode); }
		}
		public IDocument Owner { get { return Doc; } }

		/// <summary>
		/// These return null and leave the parsed tree unchanged, unlike a DOM, which moves the
		/// nodes and returns them.
		/// </summary>
		public INode InsertBefore(INode child, INode refChild) { return null; }
		public INode ReplaceChild(INode child, INode oldChild) { return null; }
		public INode RemoveChild(INode child) { return null; }
		public INode AppendChild(INode child) { return null; }
		/// <summary>
		/// Handlers passed here are dropped and never called, unlike a DOM, which attaches them.
		/// </summary>
		public void AttachEventHandler(string eventName, EventHandler handler) { }
		public void DetachEventHandler(string eventName, EventHandler handler) { }
		public void AttachEventHandler(string eventName, Delegate handler) { }
		public void DetachEventHandler(string eventName, Delegate handler) { }
		public IAttributeCollection Attributes { get { return null; } }
		/// <summary>
		/// ChildNodes is always empty here, and FirstChild, LastChild, Next and Previous are null
		/// even where the page has such nodes, unlike a DOM.
		/// </summary>
		public INodeList ChildNodes { get { return new Nodes(new object[0]); } }
		public INode FirstChild { get { return null; } }
		public INode LastChild { get { return null; } }
		public string LocalName { get { return Html.Name; } }
		public INode Next { get { return null; } }
		public INode Previous { get { return null; } }
		public NodeType Type { get { return Html.NodeType == HtmlNodeType.Document ? NodeType.Document : NodeType.Element; } }
		public string Value { get { return null; } set { } }
		public IntPtr AccessibleObject { get { return IntPtr.Zero; } }
		public event NodeEventHandler DoubleClick { add { } remove { } }
		public event NodeEventHandler KeyDown { add { } remove { } }
		public event NodeEventHandler KeyPress { add { } remove { } }
		public event NodeEventHandler KeyUp { add { } remove { } }
		public event NodeEventHandler MouseEnter { add { } remove { } }
		public event NodeEventHandler MouseLeave { add { } remove { } }
		public event NodeEventHandler MouseMove { add { } remove { } }
		public event NodeEventHandler MouseOver { add { } remove { } }
		public event NodeEventHandler OnBlur { add { } remove { } }
	}

	/// <summary>A list of elements or of frames, in document order.</summary>
	class Nodes : ArrayList, IElementCollection, IWindowCollection
	{
		internal Nodes(IEnumerable items) : base(items.Cast<object>().ToList()) { }

		IElement IElementCollection.this[int index] { get { return (IElement)this[index]; } set { } }
		INode INodeList.this[int index] { get { return (INode)this[index]; } set { } }
		IWindow IWindowCollection.this[int index] { get { return (IWindow)this[index]; } set { } }
	}
}
