/*
 * Opens the go-to dialogs with keys in the main window and checks where they land, then builds the
 * dialogs directly to check that numbers out of range, or not numbers, keep them open. Answer
 * notes each dialog's prefilled texts and its focused field before filling it, so the test also
 * checks what each dialog was opened with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Koran.Tests
{
	public class GotoTests
	{
		/// <summary>Fills the dialog's fields in tab order and presses OK.</summary>
		static void Fill(Form dialog, params string[] texts)
		{
			// Texts fill the fields in tab order; fewer texts than fields leave the later fields
			// as they were.
			TextBox[] fields = dialog.Controls.OfType<TextBox>().OrderBy(t => t.TabIndex).ToArray();
			for (int i = 0; i < texts.Length; i++)
				fields[i].Text = texts[i];
			dialog.AcceptButton.PerformClick();
		}

		/// <summary>An answer that notes the dialog's fields and the focused one, then fills them.</summary>
		static Action<Form> Answer(List<string> seen, params string[] texts)
		{
			return delegate(Form dialog)
			{
				// A note looks like "2| textSura": the sura field holds 2, the ayat field is
				// empty, and the sura field has the focus.
				seen.Add(string.Join("|", dialog.Controls.OfType<TextBox>().OrderBy(t => t.TabIndex).Select(t => t.Text)) + " " + dialog.ActiveControl.Name);
				Fill(dialog, texts);
			};
		}

		[Fact]
		public void GotoDialogsFromKeys()
		{
			frmMain main = Program.FirstStart();
			List<string> seen = new List<string>();
			string last = Suras.Ayats(2).ToString();
			main.MenuItem("mainItemQuran");
			Program.Answer(Answer(seen, "2", last));
			QuranTests.Key(main, Keys.D2);
			Assert.Equal("listActiveItem", main.Element("suraMenuElem2").GetAttribute("className"));
			Assert.Equal(last, main.Element("cmbAyat").GetAttribute("value"));

			Program.Answer(Answer(seen, "2", "3"));
			// Space opens the same dialog with the focus in the ayat field, as the second note
			// shows.
			QuranTests.Key(main, Keys.Space);
			Assert.Equal("3", main.Element("cmbAyat").GetAttribute("value"));

			main.MenuItem("mainItemHadiths");
			Program.Answer(Answer(seen, Hadiths.Count.ToString()));
			QuranTests.Key(main, Keys.NumPad1);
			Assert.Equal("listActiveItem", main.Element("hadithMenuElem" + Hadiths.Count).GetAttribute("className"));
			Assert.Equal(new[] { "2| textSura", "2| textAyat", "1 textHadith" }, seen);
		}

		[Fact]
		public void OutOfRangeNumbersAreRefused()
		{
			frmMain main = Program.FirstStart();
			string sura = (Suras.Count + 1).ToString(), ayat = (Suras.Ayats(2) + 1).ToString();
			foreach (string[] texts in new[] { new[] { "0", "" }, new[] { sura, "" }, new[] { "x", "" }, new[] { "2", ayat }, new[] { "2", "-1" }, new[] { "2", "y" } })
			{
				frmGotoKoran dialog = new frmGotoKoran(main, 2, 0);
				Fill(dialog, texts);
				// DialogResult stays None when the dialog refuses its input and is not closed.
				Assert.Equal(DialogResult.None, dialog.DialogResult);
			}
			foreach (string hadith in new[] { "0", (Hadiths.Count + 1).ToString(), "" })
			{
				frmGotoHadith dialog = new frmGotoHadith(main, 1);
				Fill(dialog, hadith);
				Assert.Equal(DialogResult.None, dialog.DialogResult);
			}
		}
	}
}
