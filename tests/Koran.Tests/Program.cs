using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Koran;

namespace Koran.Tests
{
	/// <summary>
	/// Starts the real main window as the program does, in a fresh HOME, and drives it.
	/// </summary>
	static class Program
	{
		static Program()
		{
			// HOME is the run's own folder (test.runsettings): every run starts as the first one.
			string home = Environment.GetEnvironmentVariable("HOME");
			if (Directory.Exists(home))
				Directory.Delete(home, true);
			Directory.CreateDirectory(home);
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
		}

		/// <summary>A start with no settings stored, as the first one.</summary>
		public static frmMain FirstStart()
		{
			Registry.CurrentUser.DeleteSubKeyTree(frmMain.RegProgramKey, false);
			return Start();
		}

		static List<System.Windows.Forms.Timer> timers = new List<System.Windows.Forms.Timer>();

		public static frmMain Start()
		{
			// answers that a failed test left unused don't reach the next one
			foreach (System.Windows.Forms.Timer timer in timers)
				timer.Dispose();
			timers.Clear();
			// Popups are closed, so that they leave the list of open popups; the main window is
			// only disposed, since closing it ends the program.
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
			{
				if (form is frmPopup)
					form.Close();
				form.Dispose();
			}
			frmMain main = new frmMain();
			main.Show();
			Pump();
			return main;
		}

		public static void Pump()
		{
			for (int i = 0; i < 5; i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		public static WebBrowser Browser(Form form)
		{
			return (WebBrowser)form.GetType().GetField("browser", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		public static HtmlElement Element(this Form form, string id)
		{
			return Browser(form).Document.GetElementById(id);
		}

		/// <summary>Navigates the main window to a page of html\, as a link does.</summary>
		public static void Go(this frmMain main, string page)
		{
			main.Redirect(PathHelper.MapPath(@"html\" + page));
			Pump();
		}

		/// <summary>Clicks the document's anchor with this href.</summary>
		public static void ClickLink(HtmlDocument document, string href)
		{
			document.GetElementsByTagName("a").Cast<HtmlElement>().First(a => a.GetAttribute("href") == href).RaiseEvent("onclick");
			Pump();
		}

		public static void Click(this Form form, string id)
		{
			form.Element(id).RaiseEvent("onclick");
			Pump();
		}

		/// <summary>
		/// Answers the next modal dialogs in turn from a WinForms timer, as a user would: each answer gets
		/// the dialog's form once it is shown.
		/// </summary>
		public static void Answer(params Action<Form>[] answers)
		{
			Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
			Form last = null;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timers.Add(timer);
			timer.Interval = 50;
			timer.Tick += delegate
			{
				Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
				if (dialog == null || dialog == last)
					return;
				last = dialog;
				queue.Dequeue()(dialog);
				if (queue.Count == 0)
					timer.Dispose();
			};
			timer.Start();
		}

		/// <summary>An answer that presses the dialog's button with this text.</summary>
		public static Action<Form> Press(string text)
		{
			return delegate(Form dialog) { Buttons(dialog).First(b => b.Text == text).PerformClick(); };
		}

		/// <summary>An answer that notes a message box's text, then presses its button.</summary>
		public static Action<Form> Press(string text, List<string> messages)
		{
			return delegate(Form dialog)
			{
				messages.Add((string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog));
				Press(text)(dialog);
			};
		}

		static IEnumerable<Button> Buttons(Control control)
		{
			foreach (Control child in control.Controls)
			{
				if (child is Button)
					yield return (Button)child;
				foreach (Button button in Buttons(child))
					yield return button;
			}
		}

		public static void MenuItem(this frmMain main, string id)
		{
			main.Element(id).RaiseEvent("onmousedown");
			main.Element(id).RaiseEvent("onmouseup");
			Pump();
		}
	}
}
