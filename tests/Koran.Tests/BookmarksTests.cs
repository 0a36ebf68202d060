/*
 * Drives the bookmarks window and its dialogs through the real main window, and checks loading,
 * saving, merging and name parsing of bookmark files directly. Private members are reached by
 * reflection: Call invokes a private instance method, Mouse feeds raw button messages to the
 * tree's WndProc, and File fills the file dialog's own fields. Each dialog a click opens is
 * answered by Program.Answer, queued before the click so its timer is already running when the
 * modal dialog appears. BookmarksJob builds on its own earlier steps, so every node index it uses
 * depends on the order of the steps above it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Koran.Tests
{
	public class BookmarksTests
	{
		static object Call(object target, string method, params object[] args)
		{
			// Only non-public instance methods are found; for any other name GetMethod gives null
			// and the Invoke throws.
			return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
		}

		/// <summary>A file in the run's HOME, which each run starts empty.</summary>
		static string Home(string name)
		{
			// Tests of one run share this folder, so each test writes under its own file name
			// (in.xml, out.xml, bad.xml, export.xml).
			return Path.Combine(Environment.GetEnvironmentVariable("HOME"), name);
		}

		/// <summary>Clicks the page's bookmark anchor with this href; the dialog that opens gets these answers.</summary>
		static void Mark(Form form, string href, params Action<Form>[] answers)
		{
			// With no answers given, the dialog is confirmed with OK.
			Program.Answer(answers.Length > 0 ? answers : new[] { Program.Press("OK") });
			// The href is matched exactly, with the "?" written as %3F: Mark(main, "sid=2") clicks
			// the anchor whose href is "bookmarks.xml%3Fsid=2", and First throws if there is none.
			Program.ClickLink(Program.Browser(form).Document, "bookmarks.xml%3F" + href);
		}

		/// <summary>Clicks the node's text with the mouse button whose messages (Win32 WM_*BUTTONDOWN, UP) are given.</summary>
		static void Mouse(TreeView tree, TreeNode node, int down, int button)
		{
			// Scrolling the node into view first keeps its Bounds on screen, so a point 2 pixels
			// inside its top-left corner lands on its text.
			node.EnsureVisible();
			var point = new System.Drawing.Point(node.Bounds.X + 2, node.Bounds.Y + 2);
			// The cursor is put on the same point, in screen coordinates, that the messages carry
			// in client coordinates.
			Cursor.Position = tree.PointToScreen(point);
			// In Win32 each button-up message is its down message plus one (0x201/0x202 left,
			// 0x204/0x205 right), so the loop sends the press, then the release.
			foreach (int msg in new[] { down, down + 1 })
				typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree,
					new object[] { Message.Create(tree.Handle, msg, (IntPtr)(msg == down ? button : 0), (IntPtr)(point.Y << 16 | point.X)) });
			Program.Pump();
		}

		/// <summary>Right-clicks the node and clicks its menu's item.</summary>
		static void Menu(frmBookmarks bm, TreeNode node, string item, params Action<Form>[] answers)
		{
			// 0x204 with flag 2 is a right-button press, which shows the node's context menu
			// checked on the next line.
			Mouse(bm.GetTree(), node, 0x204, 2);
			Assert.True(node.ContextMenuStrip.Visible);
			// The item is looked up by its Name, and the click point lies one pixel inside its
			// bounds.
			var bounds = node.ContextMenuStrip.Items[item].Bounds;
			Program.Answer(answers);
			// The form's private click handler is called with a left-button event at that point in
			// place of a real click on the menu.
			Call(bm, "Menu_MouseClick", node.ContextMenuStrip, new MouseEventArgs(MouseButtons.Left, 1, bounds.X + 1, bounds.Y + 1, 0));
			Program.Pump();
		}

		/// <summary>An answer that types the name into the bookmark dialog and presses OK.</summary>
		static Action<Form> Name(string text)
		{
			// Single throws unless the dialog has exactly one TextBox among its direct controls.
			return dialog => { dialog.Controls.OfType<TextBox>().Single().Text = text; Program.Press("OK")(dialog); };
		}

		/// <summary>An answer given from the message loop, so that the timer answers the dialogs it opens.</summary>
		static Action<Form> Later(Action<Form> answer)
		{
			// BeginInvoke queues the answer on the message loop, so the timer's tick returns at
			// once and a later tick can answer the message box this answer opens.
			return dialog => dialog.BeginInvoke(new Action(() => answer(dialog)));
		}

		/// <summary>An answer that chooses the file in Mono's file dialog.</summary>
		static Action<Form> File(string path)
		{
			return dialog =>
			{
				// The form shown is Mono's file dialog window; its owner field holds the
				// FileDialog, whose private name box takes the path and whose Open/Save button is
				// clicked.
				object fd = dialog.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
				((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fd)).Text = path;
				((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fd)).PerformClick();
			};
		}

		static Form Popup(frmMain main, string query)
		{
			// The frmPopup constructor shows its form itself; the instance is not kept, and the
			// newest open frmPopup is returned instead.
			new frmPopup(main, PathHelper.MapPath(@"html\popup.html?" + query));
			Program.Pump();
			return Application.OpenForms.OfType<frmPopup>().Last();
		}

		static string Names(TreeNode group)
		{
			// A comma inside a node's text is not escaped, so "Сура 2,Сура 2, стих 3" lists two
			// nodes.
			return string.Join(",", group.Nodes.Cast<TreeNode>().Select(n => n.Text));
		}

		[Fact]
		public void BookmarksJob()
		{
			frmMain main = Program.FirstStart();
			string file = Home(@"Коран и Хадисы/Мои закладки.xml");
			Program.Click(main, "mainButtonBookmarks");
			frmBookmarks bm = Application.OpenForms.OfType<frmBookmarks>().Single();
			Assert.True(bm.Visible);
			// The root holds one group per link type, in the order asserted next; root.Nodes[0] to
			// [4] below refer to these groups.
			TreeNode root = bm.GetTree().Nodes[0];
			Assert.Equal("Коран,Комментарии к Корану,Хадисы,Комментарии к хадисам,Поиск", Names(root));

			// Every anchor adds its link to the group of its type.
			main.Go("sura.html?sid=2");
			Mark(main, "sid=2");
			Mark(main, "sid=2&scrollto=3");
			var messages = new List<string>();
			// A second bookmark for sid=2 clashes with the first: OK is pressed later so the timer
			// can answer the message box that follows, its text is noted, and Отмена then cancels
			// the bookmark dialog, leaving two links in the group.
			Mark(main, "sid=2", Later(Program.Press("OK")), Program.Press("OK", messages), Program.Press("Отмена"));
			Assert.StartsWith("Подгруппа или закладка с таким именем", messages.Single());
			main.Go("hadith.html?hid=1");
			Mark(main, "hid=1");
			// Popups are forms of their own, so the anchor is clicked in the popup's browser.
			Mark(Popup(main, "hid=1&cid=1"), "hid=1&cid=1");
			Mark(Popup(main, "cid=0002"), "cid=0002");
			main.Go("search.html?term=вода&target=0&forms=1");
			Mark(main, "term=вода&target=0&forms=1");
			Assert.Equal("Сура 2,Сура 2, стих 3", Names(root.Nodes[0]));
			Assert.Equal("Комментарий 2", Names(root.Nodes[1]));
			Assert.Equal("Хадис 1", Names(root.Nodes[2]));
			Assert.Equal("Хадис 1, комментарий 1", Names(root.Nodes[3]));
			Assert.Equal("Искать \"вода\" в Коране включая словоформы", Names(root.Nodes[4]));
			// The file on disk already holds the new link, with sura and ayat written as separate
			// attributes.
			Assert.Contains("<link name=\"Сура 2, стих 3\" type=\"quran\" sura=\"2\" ayat=\"3\" />", System.IO.File.ReadAllText(file));

			// A subgroup, then the link moved into it by its path, and the group renamed.
			TreeNode quran = root.Nodes[0];
			Menu(bm, quran, "createGroupItem", Name("Любимые"));
			// The new group is at index 0, so Nodes[1] is now the link "Сура 2"; a name with a
			// backslash path moves it into Любимые under the name "Вторая".
			Menu(bm, quran.Nodes[1], "editLinkItem", Name(@"Любимые\Вторая"));
			Assert.Equal("Любимые,Сура 2, стих 3", Names(quran));
			Assert.Equal("Вторая", Names(quran.Nodes[0]));
			Menu(bm, quran.Nodes[0], "editGroupItem", Name("Избранное"));
			Assert.Contains("<group name=\"Избранное\">", System.IO.File.ReadAllText(file));

			// A link dragged onto the group.
			TreeNode ayat = quran.Nodes[1];
			// The tree's Tag and the private nodeOver field are set to the dragged node and the
			// group under the pointer, in place of a real drag; the Tag is cleared afterwards so
			// no drag state is left for the steps below.
			bm.GetTree().Tag = ayat;
			typeof(frmBookmarks).GetField("nodeOver", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(bm, quran.Nodes[0]);
			Call(bm, "Tree_DragDrop", bm.GetTree(), new DragEventArgs(new DataObject(ayat), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move));
			Assert.Equal("Сура 2, стих 3,Вторая", Names(quran.Nodes[0]));
			bm.GetTree().Tag = null;

			// Text dragged in from another program is refused over a node.
			var point = bm.GetTree().PointToScreen(new System.Drawing.Point(quran.Bounds.X + 2, quran.Bounds.Y + 2));
			// The data holds only text, not a tree node, and the point lies over the first group
			// in screen coordinates.
			var text = new DragEventArgs(new DataObject(DataFormats.Text, "вода"), 0, point.X, point.Y, DragDropEffects.Copy, DragDropEffects.Copy);
			Call(bm, "Tree_DragOver", bm.GetTree(), text);
			Assert.Equal(DragDropEffects.None, text.Effect);

			// Export, delete after the question, import the export back.
			string export = Home("export.xml");
			Menu(bm, root, "exportRootItem", File(export));
			// Each delete asks first; Yes removes the group Избранное and the link Хадис 1.
			Menu(bm, quran.Nodes[0], "deleteGroupItem", Program.Press("Yes"));
			Menu(bm, root.Nodes[2].Nodes[0], "deleteLinkItem", Program.Press("Yes"));
			// A sum of zero means both groups are empty.
			Assert.Equal(0, quran.Nodes.Count + root.Nodes[2].Nodes.Count);
			Menu(bm, root, "importRootItem", File(export));
			Assert.Equal("Избранное", Names(quran));
			Assert.Equal("Хадис 1", Names(root.Nodes[2]));
			// After the import the bookmarks file equals the export, so the import neither lost
			// nor doubled anything.
			Assert.Equal(System.IO.File.ReadAllText(export), System.IO.File.ReadAllText(file));

			// A click on a link opens it in the main window.
			TreeNode link = quran.Nodes[0].Nodes[0];
			// 0x201 with flag 1 is a left-button press on the link "Сура 2, стих 3" inside
			// Избранное.
			Mouse(bm.GetTree(), link, 0x201, 1);
			Assert.Equal("listActiveItem", main.Element("suraMenuElem2").GetAttribute("className"));
			Assert.NotNull(main.Element("tdAyat3"));
		}

		[Fact]
		public void LoadAndSaveRoundTripEveryLinkType()
		{
			string source = Home("in.xml"), saved = Home("out.xml");
			// The file holds every link type: a nested group, a sura link with and without an
			// ayat, a comment, a hadith, a hadith comment and two searches.
			System.IO.File.WriteAllText(source, "<root><group name='G' type='quran'><group name='Sub'><link name='a' type='quran' sura='2' ayat='3' /></group>" +
				"<link name='b' type='quran' sura='1' /></group><link name='c' type='quran_comments' number='2a' /><link name='d' type='hadiths' number='3' />" +
				"<link name='e' type='hadiths_comments' hadith='1' number='2' /><link name='f' type='search' text='вода свет' target='all' forms='true' />" +
				"<link name='g' type='search' text='путь' target='hadiths_comments' forms='false' /></root>");
			using (frmBookmarks bm = new frmBookmarks(null, source))
			{
				TreeNode root = bm.GetTree().Nodes[0];
				// Tags are page URLs built from the attributes: number "2a" becomes cid=0002a,
				// target all becomes 4 and hadiths_comments 3, forms true/false become 1/0, and
				// the space in "вода свет" becomes "+"; Skip(1) leaves out the subgroup Sub and
				// the group G.
				Assert.Equal(new[] { "sura.html?sid=1", "popup.html?cid=0002a", "hadith.html?hid=3", "popup.html?hid=1&cid=2",
					"search.html?term=вода+свет&target=4&forms=1", "search.html?term=путь&target=3&forms=0" },
					root.Nodes[0].Nodes.Cast<TreeNode>().Skip(1).Concat(root.Nodes.Cast<TreeNode>().Skip(1)).Select(n => (string)n.Tag));
				// A sura link with an ayat opens the sura scrolled to that ayat.
				Assert.Equal("sura.html?sid=2&scrollto=3", root.Nodes[0].Nodes[0].Nodes[0].Tag);
				// Saving from the subgroup Sub still writes the whole tree, as the comparison with
				// the whole source file below shows.
				bm.SaveBookmarks(root.Nodes[0].Nodes[0], saved);
			}
			var expected = new System.Xml.XmlDocument();
			expected.Load(source);
			var actual = new System.Xml.XmlDocument();
			actual.Load(saved);
			// Both files are parsed and written again by XmlDocument, so the quote style of the
			// source does not affect the comparison.
			Assert.Equal(expected.DocumentElement.OuterXml, actual.DocumentElement.OuterXml);
		}

		[Fact]
		public void LoadWarnsOfUnknownLinkTypeAndKeepsTreeEmpty()
		{
			string source = Home("bad.xml");
			System.IO.File.WriteAllText(source, "<root><link name='a' type='video' /></root>");
			var messages = new List<string>();
			Program.Answer(Program.Press("OK", messages));
			using (frmBookmarks bm = new frmBookmarks(null, source))
				Assert.Equal(0, bm.GetTree().Nodes.Count);
			Assert.StartsWith("Невозможно загрузить файл закладок", messages.Single());
		}

		[Theory]
		[InlineData("  Name   two ", "Name two", "", "Name two")]
		[InlineData(@"\ Group \\ Sub\ \Name", @"Group\Sub\Name", @"Group\Sub", "Name")]
		[InlineData(@"Group\", @"Group\", "Group", "")]
		public void ParseNodeTextSplitsPathAndName(string text, string result, string path, string name)
		{
			using (frmBookmarkDialog dialog = new frmBookmarkDialog())
			{
				// The last two entries stand for out parameters; Invoke writes their values back
				// into this array.
				object[] args = { text, null, null };
				Assert.Equal(result, Call(dialog, "ParseNodeText", args));
				Assert.Equal(path, args[1]);
				Assert.Equal(name, args[2]);
			}
		}

		[Fact]
		public void MergeNodesJoinsGroupsAndDropsClashes()
		{
			// A node with a Tag is a link and one without is a group, as the bookmarks tree stores
			// them.
			Func<string, bool, TreeNode[], TreeNode> node = (text, link, nodes) =>
			{
				TreeNode n = new TreeNode(text, nodes ?? new TreeNode[0]);
				n.Tag = link ? "sura.html?sid=1" : null;
				return n;
			};
			// Target A{x}, B group, L link; source A{x,y}, C group, M link, L group, B link.
			TreeNode target = node("root", false, new[] { node("A", false, new[] { node("x", true, null) }), node("B", false, null), node("L", true, null) });
			TreeNode source = node("root", false, new[] { node("A", false, new[] { node("x", true, null), node("y", true, null) }),
				node("C", false, null), node("M", true, null), node("L", false, null), node("B", true, null) });
			// The form is only built to have an instance to call MergeNodes on; the result stays
			// in target after the form is disposed.
			using (frmBookmarks bm = new frmBookmarks(null, @"html\bookmarks.xml"))
				Call(bm, "MergeNodes", target, source);
			// Same-named groups are joined, new names are added, and a name already in target
			// keeps target's node whatever its kind, so the source's group L and link B are
			// dropped.
			Assert.Equal("A,B,C,L,M", Names(target));
			// Inside A, the link x is not doubled and y is added.
			Assert.Equal("x,y", Names(target.Nodes[0]));
		}
	}
}
