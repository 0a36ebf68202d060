// Stand-in for the browser engine: an element of the headless DOM for Mono's WebBrowser, with IE's property semantics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HtmlAgilityPack;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
	/// <summary>An element. Attributes read and write as IE's properties do where the program relies on them.</summary>
	class Element : Node, IElement
	{
		/// <summary>The window an iframe holds.</summary>
		internal Window Frame;

		internal Element(Document doc, HtmlNode html) : base(doc, html) { }

		bool Is(string tag, string type = null)
		{
			return Html.Name == tag && (type == null || Html.GetAttributeValue("type", "").ToLowerInvariant() == type);
		}

		List<HtmlNode> Options { get { return Html.Descendants("option").ToList(); } }

		HtmlNode Selected
		{
			get { return Options.FirstOrDefault(o => o.Attributes["selected"] != null) ?? Options.FirstOrDefault(); }
		}

		static string ValueOf(HtmlNode option)
		{
			return HtmlEntity.DeEntitize(option.GetAttributeValue("value", null) ?? option.InnerText);
		}

		public string GetAttribute(string name)
		{
			name = name.ToLowerInvariant();
			if (name == "classname") name = "class";
			if (name == "checked") return (Html.Attributes["checked"] != null).ToString();
			if (Is("select") && name == "value") return Selected == null ? "" : ValueOf(Selected);
			if (Is("select") && name == "selectedindex") return Options.IndexOf(Selected).ToString();
			return HtmlEntity.DeEntitize(Html.GetAttributeValue(name, ""));
		}

		public void SetAttribute(string name, string value)
		{
			name = name.ToLowerInvariant();
			if (name == "classname") name = "class";
			if (name == "checked")
			{
				if (string.IsNullOrEmpty(value)) Html.Attributes.Remove("checked");
				else Check();
			}
			else if (Is("select") && (name == "value" || name == "selectedindex"))
			{
				List<HtmlNode> options = Options;
				for (int i = 0; i < options.Count; i++)
				{
					options[i].Attributes.Remove("selected");
					if (name == "value" ? ValueOf(options[i]) == value : i.ToString() == value)
						options[i].SetAttributeValue("selected", "selected");
				}
			}
			else if (value == null) Html.Attributes.Remove(name);
			else Html.SetAttributeValue(name, value);
		}

		// A radio that gets checked clears the others of its name.
		void Check()
		{
			if (Is("input", "radio"))
				foreach (HtmlNode radio in Doc.Html.Descendants("input"))
					if (radio.GetAttributeValue("name", null) == Html.GetAttributeValue("name", ""))
						radio.Attributes.Remove("checked");
			Html.SetAttributeValue("checked", "checked");
		}

		protected override void Clicking()
		{
			if (Is("input", "checkbox")) SetAttribute("checked", Html.Attributes["checked"] == null ? "checked" : "");
			else if (Is("input", "radio")) Check();
		}

		protected override void Clicked()
		{
			string href = HtmlEntity.DeEntitize(Html.GetAttributeValue("href", ""));
			if (Is("a") && href != "" && !href.StartsWith("#") && !href.StartsWith("javascript:"))
				Doc.Window.Go(Doc.Resolve(href));
		}

		public string InnerHTML
		{
			get { return Html.InnerHtml; }
			set { Html.InnerHtml = value ?? ""; Doc.LoadFrames(Html); }
		}

		public string InnerText
		{
			get { return HtmlEntity.DeEntitize(Html.InnerText); }
			set { Html.InnerHtml = HtmlDocument.HtmlEncode(value ?? ""); }
		}

		public string Style { get { return GetAttribute("style"); } set { SetAttribute("style", value); } }
		public string TagName { get { return Html.Name.ToUpperInvariant(); } }
		public bool HasAttribute(string name) { return Html.Attributes[name.ToLowerInvariant()] != null; }
		public IElementCollection GetElementsByTagName(string name) { return Doc.Elements(Html.Descendants(name.ToLowerInvariant())); }
		public IElementCollection Children { get { return Doc.Elements(Html.ChildNodes); } }
		public IElementCollection All { get { return Doc.Elements(Html.Descendants()); } }
		/// <summary>
		/// Setting OuterHTML is ignored here and the element keeps its markup; in a browser it
		/// replaces the element.
		/// </summary>
		public string OuterHTML { get { return Html.OuterHtml; } set { } }
		/// <summary>
		/// Setting OuterText is ignored here, unlike IE, where it replaces the whole element with
		/// the text.
		/// </summary>
		public string OuterText { get { return InnerText; } set { } }

		// No layout: every figure is 0, and focus and scrolling show nothing.
		public IElement AppendChild(IElement child) { return null; }
		public void Blur() { }
		public void Focus() { }
		public void ScrollIntoView(bool alignWithTop) { }
		public int ClientWidth { get { return 0; } }
		public int ClientHeight { get { return 0; } }
		public int ScrollHeight { get { return 0; } }
		public int ScrollWidth { get { return 0; } }
		public int ScrollLeft { get { return 0; } set { } }
		public int ScrollTop { get { return 0; } set { } }
		public int OffsetHeight { get { return 0; } }
		public int OffsetWidth { get { return 0; } }
		public int OffsetLeft { get { return 0; } }
		public int OffsetTop { get { return 0; } }
		public IElement OffsetParent { get { return null; } }
		public int TabIndex { get { return 0; } set { } }
		/// <summary>
		/// Disabled always reads false here, even for an element with a disabled attribute, and
		/// setting it does nothing.
		/// </summary>
		public bool Disabled { get { return false; } set { } }
		public Stream ContentStream { get { return null; } }
	}
}
