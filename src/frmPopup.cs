/*
 * Hosts a WebBrowser in a small popup window that builds its title and content from the query
 * string of the URL it is given, and keeps at most one registered window per title. The
 * constructor parses the query, or marks the form as the registration form when the URL has no
 * '?', and then starts navigation. The first DocumentCompleted fills and sizes the page, then
 * either shows this form or activates an existing popup with the same title. Later link clicks are
 * intercepted in Navigating and sent to a new popup, the main form or the shell. Key presses set
 * flags that a 100 ms timer polls to close windows.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Web;
using System.Windows.Forms;

namespace Koran {
  public class frmPopup : Form {
    /// <summary>
    /// Open popups keyed by window title and shared by every instance; entries are added on first
    /// show and removed in FormClosing.
    /// </summary>
    private static OrderedDictionary listPopups = new OrderedDictionary();
    private bool RegForm = false;
    private IWin32Window OwnerWindow;
    private QueryHelper helper;
    /// <summary>
    /// True until the first DocumentCompleted is handled, so Navigating treats that navigation as
    /// the popup's own load rather than a clicked link.
    /// </summary>
    private bool self = false;
    private WebBrowser browser;
    private System.ComponentModel.IContainer components = null;
    public static bool RegFormActive = false;
    private bool formClose = false;
    private Timer tmrFormClose;

    public frmPopup(IWin32Window owner, string url) {
      OwnerWindow = owner;
      self = true;

      // Example: "...popup.html?sid=2&aid=5" yields a QueryHelper over "sid=2&aid=5".
      if(url.Contains("?")) {
        Uri uri = new Uri(url);
        // The query is the text after the first '?' in the decoded last path segment, or the URI's
        // own query where it is kept apart from the path.
        string strQuery = HttpUtility.UrlDecode(uri.Segments[uri.Segments.Length - 1] + uri.Query).Split('?')[1];
        helper = new QueryHelper(strQuery);
      } else {
        RegFormActive = RegForm = true;
      }

      InitializeComponent();
      // Navigation is asynchronous, so the form is shown later from DocumentCompleted rather than
      // here.
      browser.Navigate(url);
    }

    private void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
      if(self) {
        self = false;

        HtmlElement body = browser.Document.GetElementsByTagName("body")[0];
        if(helper != null) {
          string sid = helper["sid"];
          string aid = helper["aid"];
          string hid = helper["hid"];
          string cid = helper["cid"];
          if(cid != null) {
            // cid takes precedence over sid, and sid over hid; an aid of null or "0" means the
            // whole sura, while sid=2 with aid=5 gives "Сура 2, стих 5".
            this.Text = (hid != null) ? "Хадис " + hid + ", комментарий " + cid : "Комментарий " + Comments.FormatUICid(cid);
          } else if(sid != null) {
            this.Text = (aid == null || aid == "0") ? string.Format("Сура {0}", sid) : string.Format("Сура {0}, стих {1}", sid, aid);
          } else if(hid != null) {
            this.Text = "Хадис " + hid;
          }

          browser.Document.GetElementById("linkCSS").SetAttribute("href", frmMain.CSSFile);
          HtmlElement divPopup = browser.Document.GetElementById("divPopup");
          if(divPopup != null) {
            if(cid != null) {
              divPopup.SetAttribute("className", "comment");
            } else if(sid != null) {
              divPopup.SetAttribute("className", "suraPopup");
            } else if(hid != null) {
              divPopup.SetAttribute("className", "hadithPopup");
            }
            // The width is measured before the content is filled so the form grows by exactly the
            // increase: an offset width of 400 that becomes 460 adds 60 to Width. The height
            // shrinks when the client area is taller than the scrolled content.
            int preWidth = divPopup.OffsetRectangle.Width;
            if(cid != null) {
              divPopup.InnerHtml = (hid != null) ? Comments.GetCommentHtml(hid, cid, true) : Comments.GetCommentHtml(cid, true);
            } else if(sid != null) {
              divPopup.InnerHtml = Suras.GetSuraContentHtml(sid, aid, null, true).Html;
            } else if(hid != null) {
              divPopup.InnerHtml = Hadiths.GetHadithDataHtml(hid, true, true);
            }
            int currWidth = divPopup.OffsetRectangle.Width;
            int cliHeight = divPopup.ClientRectangle.Height;
            int scrHeight = divPopup.ScrollRectangle.Height;
            if(currWidth > preWidth) {
              Width += currWidth - preWidth;
            }
            if(cliHeight > scrHeight) {
              Height -= cliHeight - scrHeight;
            }
          } else if(helper["tid"] != null) {
            // Help

            Text = "Помощь";
            body.SetAttribute("className", "popup");
            browser.Document.GetElementById("tdHelpText").SetAttribute("className", "popup");
            if(frmMain.ShowList) {
              Width += browser.Document.GetElementById("tdHelpList").ClientRectangle.Width;
            } else {
              browser.Document.GetElementById("tdHelpList").Style = "display:none;";
            }
            browser.Document.GetElementById(helper["tid"]).ScrollIntoView(true);
          }
        } else if(RegForm) {
          Text = "Регистрация";

          // Browser scrollbars are disabled, so the form grows by the gap between the body's
          // scroll size and its offset size until the whole page fits.
          int preWidth = body.OffsetRectangle.Width;
          int preHeight = body.OffsetRectangle.Height;
          int currWidth = body.ScrollRectangle.Width;
          int currHeight = body.ScrollRectangle.Height;
          this.Width += currWidth - preWidth;
          this.Height += currHeight - preHeight;
          StartPosition = FormStartPosition.CenterScreen;
        }

        // avoid repeat

        if(listPopups.Contains(this.Text)) {
          // The existing popup is restored, activated and, for help, scrolled to the topic. When
          // it is another form, this one clears its Text before closing, so FormClosing does not
          // remove the other form's entry; it is never shown.
          frmPopup popup = (frmPopup)listPopups[this.Text];
          if(popup.WindowState == FormWindowState.Minimized) {
            popup.WindowState = FormWindowState.Normal;
          }
          popup.Activate();

          if(helper != null && helper["tid"] != null) {
            popup.browser.Document.GetElementById(helper["tid"]).ScrollIntoView(true);
          }

          if(popup == this) {
            return;
          } else {
            this.Text = "";
            Close();
            return;
          }
        } else {
          listPopups.Add(this.Text, this);
        }

        Show(OwnerWindow);
      }
    }

    private void browser_Navigating(object sender, WebBrowserNavigatingEventArgs e) {
      string uriName = HttpUtility.UrlDecode(e.Url.Segments[e.Url.Segments.Length - 1]).Split('?')[0];
      if(self) {
        // During the first load, a help request naming any page other than help.html is redirected
        // to the local help page.
        if(helper != null && helper["tid"] != null && uriName != "help.html") {
          e.Cancel = true;
          browser.Navigate(PathHelper.MapPath(@"html\help.html"));
        }
      } else if(uriName == "popup.html") {
        e.Cancel = true;
        new frmPopup(OwnerWindow, HttpUtility.UrlDecode(e.Url.AbsoluteUri));
      } else if(uriName == "sura.html") {
        e.Cancel = true;
        (OwnerWindow as frmMain).Redirect(HttpUtility.UrlDecode(e.Url.AbsoluteUri));
      } else if(uriName == "bookmarks.xml") {
        e.Cancel = true;
        (OwnerWindow as frmMain).Redirect(e.Url.AbsoluteUri);
      } else if(uriName == "/") {
        e.Cancel = true;
        try {
          WinApi.ShellExecute(new System.Diagnostics.ProcessStartInfo(e.Url.ToString()));
        } catch {
        }
      }
    }

    private void browser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e) {
      // The result of KeysHelper.FilterKeys is stored in IsInputKey, and handling stops when it is
      // true. Escape sets the shared flag that closes every popup with a query, while Backspace
      // closes only this one; the registration form ignores both.
      if(e.IsInputKey = KeysHelper.FilterKeys(e)) return;
      if(helper != null) {
        if(e.KeyCode == Keys.Escape) {
          frmMain.closeAllPopup = true;
          e.IsInputKey = true;
        } else if(e.KeyCode == Keys.Back) {
          formClose = true;
          e.IsInputKey = true;
        }
      }
    }

    protected override void Dispose(bool disposing) {
      if(disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.SuspendLayout();
      this.components = new System.ComponentModel.Container();
      this.Name = "frmPopup";
      this.Icon = new Icon(this.GetType(), "koran.ico");
      this.FormBorderStyle = FormBorderStyle.FixedSingle;
      this.MaximizeBox = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.WindowsDefaultLocation;
      this.Size = frmMain.PopupSize();
      this.browser = new WebBrowser();
      this.browser.IsWebBrowserContextMenuEnabled = false;
      this.browser.Dock = DockStyle.Fill;
      this.browser.AllowWebBrowserDrop = false;
      this.browser.Name = "browser";
      this.browser.ScrollBarsEnabled = false;
      this.browser.Size = this.ClientSize;
      this.browser.TabIndex = 0;
      this.browser.Navigating += new WebBrowserNavigatingEventHandler(this.browser_Navigating);
      this.browser.PreviewKeyDown += new PreviewKeyDownEventHandler(this.browser_PreviewKeyDown);
      this.browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.browser_DocumentCompleted);
      this.Controls.Add(this.browser);
      this.FormClosing += new FormClosingEventHandler(this.frmPopup_FormClosing);
      frmMain.closeAllPopup = false;
      this.formClose = false;
      this.tmrFormClose = new Timer(this.components);
      this.tmrFormClose.Enabled = true;
      this.tmrFormClose.Interval = 100;
      this.tmrFormClose.Tick += new System.EventHandler(this.tmrFormClose_Tick);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Closing happens on this 100 ms poll rather than inside the key handler. The shared
    /// closeAllPopup flag is cleared each time a new popup is initialized.
    /// </summary>
    private void tmrFormClose_Tick(object sender, System.EventArgs e) {
      if(helper != null) {
        if(frmMain.closeAllPopup || formClose) {
          formClose = false;
          Close();
        }
      }
    }

    private void frmPopup_FormClosing(object sender, FormClosingEventArgs e) {
      if(RegForm) RegFormActive = false;
      // An empty Text marks a duplicate that was never added to listPopups.
      if(this.Text != "") listPopups.Remove(this.Text);
    }
  }
}
