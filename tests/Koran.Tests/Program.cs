using System;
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

		public static frmMain Start()
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				form.Dispose();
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

		public static void Click(this Form form, string id)
		{
			form.Element(id).RaiseEvent("onclick");
			Pump();
		}

		public static void MenuItem(this frmMain main, string id)
		{
			main.Element(id).RaiseEvent("onmousedown");
			main.Element(id).RaiseEvent("onmouseup");
			Pump();
		}
	}
}
