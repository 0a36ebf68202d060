/*
 * Runs a modal dialog that creates or edits a bookmark or a group in the bookmarks tree. Open
 * stores the action and node, fills the group list from the tree and shows the form. The name box
 * may hold a backslash-separated path below the chosen group, and ParseNodeText splits it into
 * that path and a final name. InitPositions walks the path with FindGroup to fill the sibling list
 * and the before/after list, and sets GoodPath, which together with a non-empty name enables OK.
 * On OK the same path is built with MakeGroup, duplicate names are refused, and the node is placed
 * next to the chosen sibling and saved through the bookmarks panel.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows.Forms;

namespace Koran
{
	/// <summary>
	/// Диалоговое окно добавления/редактирования закладки.
	/// </summary>
	public class frmBookmarkDialog: Form
	{
		/// <summary>
		/// Picked by (int)Action in Open, so the array order has to match the numeric values of the
		/// actions.
		/// </summary>
		private static string[] TitleText = new string[]
		{
			"Создать закладку",
			"Создать подгруппу",
			"Свойства закладки",
			"Свойства группы"
		};
		private static string NameText    = "Имя:";
		private static string GroupText   = "Группа:";
		private static string PositionText= "Позиция:";
		private static string OkText      = "OK";
		private static string CancelText  = "Отмена";

		private static string ErrorTitle  = "Ошибка";
		private static string ErrorAlreadyExist = "Подгруппа или закладка с таким именем\n" +
			"уже существует в указанной группе.\n\n" +
			"Введите другое имя или выберите другую группу.";

		/// <summary>
		/// Static, so it outlives a single dialog: AddLink preselects it, and OK on AddLink or
		/// AddGroup updates it.
		/// </summary>
		private static TreeNode LastGroup = null;	// последняя выбранная группа
		private frmBookmarks Bookmarks = null;		// панель закладок
		private BookmarkAction Action;				// вид операции
		/// <summary>
		/// For edits and AddLink this is the node being placed; for AddGroup it is the group that
		/// receives the new subgroup, and OK later replaces it with the new node.
		/// </summary>
		private TreeNode HotNode = null;			// текущий узел

		/// <summary>
		/// Освобождение ресурсов.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
            
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private IContainer components;
		private Label labelName;
		private Label labelGroup;
		private ComboBox comboGroup;
		private TextBox textName;
		private Label labelPosition;
		private ComboBox comboNode;
		private ComboBox comboPosition;
		private Button buttonOK;
		private Button buttonCancel;

		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelName = new System.Windows.Forms.Label();
			this.textName = new System.Windows.Forms.TextBox();
			this.labelGroup = new System.Windows.Forms.Label();
			this.comboGroup = new System.Windows.Forms.ComboBox();
			this.labelPosition = new System.Windows.Forms.Label();
			this.comboPosition = new System.Windows.Forms.ComboBox();
			this.comboNode = new System.Windows.Forms.ComboBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();

			//
			// labelName
			//
			this.labelName.AutoSize = true;
			this.labelName.Location = new System.Drawing.Point(9, 6);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(38, 13);
			this.labelName.TabIndex = 0;
			this.labelName.Text = "Name:";

			//
			// textName
			//
			this.textName.Location = new System.Drawing.Point(12, 23);
			this.textName.Name = "textName";
			this.textName.Size = new System.Drawing.Size(370, 20);
			this.textName.TabIndex = 1;

			//
			// labelGroup
			//
			this.labelGroup.AutoSize = true;
			this.labelGroup.Location = new System.Drawing.Point(9, 50);
			this.labelGroup.Name = "labelGroup";
			this.labelGroup.Size = new System.Drawing.Size(39, 13);
			this.labelGroup.TabIndex = 2;
			this.labelGroup.Text = "Group:";

			//
			// comboGroup
			//
			this.comboGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboGroup.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboGroup.Location = new System.Drawing.Point(12, 67);
			this.comboGroup.Name = "comboGroup";
			this.comboGroup.Size = new System.Drawing.Size(370, 21);
			this.comboGroup.TabIndex = 3;

			//
			// labelPosition
			//
			this.labelPosition.AutoSize = true;
			this.labelPosition.Location = new System.Drawing.Point(9, 95);
			this.labelPosition.Name = "labelPosition";
			this.labelPosition.Size = new System.Drawing.Size(47, 13);
			this.labelPosition.TabIndex = 4;
			this.labelPosition.Text = "Position:";

			//
			// comboPosition
			//
			this.comboPosition.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboPosition.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboPosition.Location = new System.Drawing.Point(12, 112);
			this.comboPosition.Name = "comboPosition";
			this.comboPosition.Size = new System.Drawing.Size(140, 21);
			this.comboPosition.TabIndex = 5;

			//
			// comboNode
			//
			this.comboNode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboNode.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboNode.Location = new System.Drawing.Point(12, 136);
			this.comboNode.Name = "comboNode";
			this.comboNode.Size = new System.Drawing.Size(370, 21);
			this.comboNode.TabIndex = 6;

			//
			// buttonOK
			//
			this.buttonOK.Location = new System.Drawing.Point(91, 181);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(100, 25);
			this.buttonOK.TabIndex = 7;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;

			//
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(204, 181);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(100, 25);
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			
			//
			// frmBookmarkDialog
			//
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6, 13);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(394, 223);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.comboNode);
			this.Controls.Add(this.comboPosition);
			this.Controls.Add(this.labelPosition);
			this.Controls.Add(this.comboGroup);
			this.Controls.Add(this.labelGroup);
			this.Controls.Add(this.textName);
			this.Controls.Add(this.labelName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmBookmarkDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Bookmark";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Методы получения информации из текстового названия узла

		/// <summary>
		/// Разбор отображаемого текста на путь и имя.
		/// </summary>
		/// <param name="text">Отображаемый текст.</param>
		/// <param name="path">Указатель пути.</param>
		/// <param name="name">Указатель имени.</param>
		/// <returns>Возвращает правильно форматированный текст.</returns>
		private string ParseNodeText(string text, out string path, out string name)
		{
			Regex Separator   = new Regex(@"\s*\\+\s*", RegexOptions.Compiled);
			Regex DbSeparator = new Regex(@"\\\\+", RegexOptions.Compiled);
			Regex MultiSpace  = new Regex(@"\s+", RegexOptions.Compiled);

			// Example: " \ x  y \\ z " trims, collapses separators and spaces to "\x y\z", and
			// drops the leading backslash, giving path "x y" and name "z".
			string f = text.Trim();
			f = Separator.Replace(f, @"\");
			f = DbSeparator.Replace(f, @"\");
			f = MultiSpace.Replace(f, @" ");
			// Separators are already collapsed, so at most one leading backslash is left here; a
			// trailing one stays and yields an empty name.
			if (f.StartsWith(@"\")) f = f.Substring(1);

			path = "";
			name = f;
			int i = f.LastIndexOf('\\');
			if (i >= 0)
			{
				path = f.Substring(0, i);
				name = (i + 1 < f.Length ? f.Substring(i + 1) : "");
			}
			return f;
		}
		#endregion

		#region Методы работы с комбинированными списками

		/// <summary>
		/// Set true at the start of each InitPositions and cleared by FindGroup when a path segment
		/// names a node that cannot serve as a group; read to enable OK.
		/// </summary>
		private bool GoodPath;

		/// <summary>
		/// Поиск группы.
		/// </summary>
		/// <param name="root">Корневая группа.</param>
		/// <param name="text">Имя искомой группы.</param>
		/// <returns>Возвращает указатель на найденный узловой объект дерева закладок.</returns>
		private TreeNode FindGroup(TreeNode root, string text)
		{
			if (root != null)
			{
				string name;
				// Filter value: empty for AddGroup, otherwise taken from the edited node; a group
				// qualifies when the filter or its own Name is empty or both are equal.
				if (Action == BookmarkAction.AddGroup) name = "";
				else if (Action == BookmarkAction.EditGroup) name = frmBookmarks.GetInnerType(HotNode);
				else name = HotNode.Name;

				// Only the first child with this text is checked. A missing segment returns null
				// and leaves GoodPath alone, since OK will create it; a segment naming an unusable
				// node returns null and clears GoodPath.
				foreach (TreeNode node in root.Nodes)
					if (node.Text == text)
					{
						if (frmBookmarks.IsGroup(node) && (name == "" || node.Name == "" || node.Name == name) &&
							(Action == BookmarkAction.AddGroup || node != HotNode))
							return node;
						GoodPath = false;
						break;
					}
			}
			return null;
		}

		/// <summary>
		/// Создание группы.
		/// </summary>
		/// <param name="root">Корневая группа.</param>
		/// <param name="text">Имя создаваемой группы.</param>
		/// <returns>Возвращает указатель на созданный узловой объект дерева закладок.</returns>
		private TreeNode MakeGroup(TreeNode root, string text)
		{
			int i = 0;

			// The scan stops at the first link, so an existing child with this text is reused only
			// when it comes before any link; otherwise the new group goes in at that point, before
			// the first link or at the end.
			for (; i < root.Nodes.Count; i++)
			{
				if (frmBookmarks.IsLink(root.Nodes[i])) break;
				if (root.Nodes[i].Text == text) return root.Nodes[i];
			}

			TreeNode node = new TreeNode(text);
			node.ContextMenuStrip = Bookmarks.GetGroupMenu();
			root.Nodes.Insert(i, node);
			return node;
		}

		/// <summary>
		/// Инициализация списка позиций в соответствии с текстовым названием узла.
		/// </summary>
		private void InitPositions()
		{
			string path, name;
			ParseNodeText(textName.Text, out path, out name);

			// Descends one segment per path part; once FindGroup returns null, every later step
			// also returns null.
			TreeNode group = (TreeNode)comboGroup.Items[comboGroup.SelectedIndex];
			GoodPath = true;

			// Поиск указанной группы
			if (path != "")
			{
				string[] s = path.Split('\\');
				foreach (string str in s) group = FindGroup(group, str);
			}

			comboNode.Items.Clear();
			int OldIndex = -1;
			if (group != null)
			{
				// Lists siblings of the same kind (group or link) as HotNode. When editing,
				// HotNode is left out and OldIndex records how many listed items precede it, so
				// its old place can be preselected.
				foreach (TreeNode node in group.Nodes)
					if (node == HotNode && Action != BookmarkAction.AddGroup) OldIndex = comboNode.Items.Count;
					else
						if (frmBookmarks.IsGroup(node) == frmBookmarks.IsGroup(HotNode))
							comboNode.Items.Add(node);
			}

			// Nothing to position against, because the group is empty or does not exist yet: both
			// lists are disabled and OK uses its default index.
			if (comboNode.Items.Count == 0)
			{
				comboPosition.Items.Clear();
				comboNode.Enabled = false;
				comboPosition.Enabled = false;
				return;
			}

			// The before/after entries are added once and kept across refreshes.
			if (comboPosition.Items.Count == 0)
			{
				comboPosition.Items.Add("Перед");
				comboPosition.Items.Add("После");
			}

			// New nodes default to after the last sibling. For an edit, siblings A, Hot, B give
			// OldIndex 1 and select B with before; A, B, Hot give OldIndex 2, past the end of [A,
			// B], so B with after is selected.
			if (OldIndex < 0)
			{
				comboNode.SelectedIndex = comboNode.Items.Count - 1;
				comboPosition.SelectedIndex = 1;
			}
			else
			{
				if (OldIndex < comboNode.Items.Count)
				{
					comboNode.SelectedIndex = OldIndex;
					comboPosition.SelectedIndex = 0;
				}
				else
				{
					comboNode.SelectedIndex = OldIndex - 1;
					comboPosition.SelectedIndex = 1;
				}
			}
			comboNode.Enabled = true;
			comboPosition.Enabled = true;
		}

		/// <summary>
		/// Добавление указанной группы в список, а также ее подгрупп.
		/// </summary>
		/// <param name="combo">Комбинированный список групп.</param>
		/// <param name="root">Группа, добавляемая в список.</param>
		private void AddGroupItem(ComboBox combo, TreeNode root)
		{
			// Groups are added depth first, so the item order follows the tree and combo_DrawItem
			// indents each one by its Level.
			int i = combo.Items.Count;
			combo.Items.Add(root);
			string name;

			if (Action == BookmarkAction.AddGroup) name = "";
			else if (Action == BookmarkAction.EditGroup) name = frmBookmarks.GetInnerType(HotNode);
			else name = HotNode.Name;

			// Initial selection: the current parent for edits, the receiving group for AddGroup,
			// and for AddLink LastGroup, else the first group whose Name equals the filter.
			// Setting SelectedIndex raises comboGroup_SelectedIndexChanged.
			if (Action == BookmarkAction.EditLink || Action == BookmarkAction.EditGroup)
			{
				if (root == HotNode.Parent) combo.SelectedIndex = i;
			}
			else if (Action == BookmarkAction.AddGroup)
			{
				if (root == HotNode) combo.SelectedIndex = i;
			}
			else if (Action == BookmarkAction.AddLink)
			{
				if (root == LastGroup || (combo.SelectedIndex < 0 && root.Name == name))
					combo.SelectedIndex = i;
			}

			// Recursion skips the edited node, so a group cannot be moved into itself or into its
			// own subgroups.
			foreach (TreeNode node in root.Nodes)
				if (frmBookmarks.IsGroup(node) && (name == "" || node.Name == "" || node.Name == name) &&
					(Action == BookmarkAction.AddGroup || node != HotNode))
					AddGroupItem(combo, node);
		}
		#endregion

		/// <summary>
		/// Открытие диалогового окна.
		/// </summary>
		/// <param name="bookmarks">Панель закладок.</param>
		/// <param name="action">Выполняемое действие.</param>
		/// <param name="node">Текущий узел.</param>
		/// <returns>Результат выполнения диалога.</returns>
		public DialogResult Open(frmBookmarks bookmarks, BookmarkAction action, TreeNode node)
		{
			Bookmarks = bookmarks;
			Action = action;
			HotNode = node;
			// Reset so that the first text change compares against an empty path.
			LastPath = "";

			this.Text = TitleText[(int)Action];
			labelName.Text = NameText;
			labelGroup.Text = GroupText;
			labelPosition.Text = PositionText;
			buttonOK.Text = OkText;
			buttonCancel.Text = CancelText;

			// Assigning the text raises textName_TextChanged.
			textName.Text = (Action == BookmarkAction.AddGroup ? "" : HotNode.Text);

			TreeView tree = Bookmarks.GetTree();
            foreach (TreeNode node2 in tree.Nodes) AddGroupItem(comboGroup, node2);

			if (comboGroup.SelectedIndex < 0) comboGroup.SelectedIndex = 0;
			// Refreshes the lists explicitly, because setting SelectedIndex to its current value
			// raises no change event.
			InitPositions();

			frmMain.SetDefaultInputLanguage();
			return ShowDialog();
		}


		/// <summary>
		/// Конструктор формы диалога.
		/// </summary>
		public frmBookmarkDialog()
		{
			InitializeComponent();
			
			this.Icon = new Icon(this.GetType(), "koran.ico");

			textName.TextChanged += new EventHandler(textName_TextChanged);
			comboGroup.SelectedIndexChanged += new EventHandler(comboGroup_SelectedIndexChanged);
			comboGroup.DrawItem += new DrawItemEventHandler(combo_DrawItem);
			comboPosition.DrawItem += new DrawItemEventHandler(combo_DrawItem);
			comboNode.DrawItem += new DrawItemEventHandler(combo_DrawItem);
			buttonOK.Click += new EventHandler(buttonOK_Click);
		}

		/// <summary>
		/// Событие изменения текстового названия узла.
		/// </summary>
		private void textName_TextChanged(object sender, EventArgs e)
		{
			string path, name;
			ParseNodeText(textName.Text, out path, out name);
			// Only a change in the path part rebuilds the lists; typing in the name part just
			// re-evaluates OK.
			if (LastPath != path)
			{
				InitPositions();
				LastPath = path;
			}
			// GoodPath comes from the last InitPositions; text such as "a\" leaves an empty name
			// and disables OK.
			buttonOK.Enabled = (GoodPath && name.Length > 0);
		}

		/// <summary>
		/// Событие перехода в другую групу.
		/// </summary>
		private void comboGroup_SelectedIndexChanged(object sender, EventArgs e)
		{
			string path, name;
			ParseNodeText(textName.Text, out path, out name);
			// The path is relative to the selected group, so a group change always rebuilds the
			// lists.
			InitPositions();
			buttonOK.Enabled = (GoodPath && name.Length > 0);
		}

		private string LastPath;

		/// <summary>
		/// Событие рисования комбинированного списка.
		/// </summary>
		private void combo_DrawItem(object sender, DrawItemEventArgs e)
		{
			ComboBox combo = (ComboBox)sender;
			// Disabled lists draw nothing, so an emptied comboNode or comboPosition shows blank.
			if (!combo.Enabled || e.Index < 0) return;

			// формирование флагов вывода текста
			TextFormatFlags flags = TextFormatFlags.EndEllipsis |
				TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;

			// ComboBoxEdit marks the closed box's display area rather than a dropdown row.
			bool isEdit = ((e.State & DrawItemState.ComboBoxEdit) == DrawItemState.ComboBoxEdit);

			// получение выводимого текста
			System.Drawing.Rectangle Bounds = e.Bounds;
			string text = null;

			e.DrawBackground();

			if (combo == comboGroup)
			{
				TreeNode group = (TreeNode)combo.Items[e.Index];
				text = group.Text;
				if (isEdit)
				{
					// поле редактирования - отображение полного пути к узлу
					text = group.FullPath;
					flags |= TextFormatFlags.PathEllipsis;
				}
				else
				{
					// выпадающий список - учет увеличения отступа каждого уровня иерархии
					int d = group.Level * Bounds.Height;
					Bounds.X += d;
					Bounds.Width -= d;
				}
			}
			else if (combo == comboNode)
			{
				TreeNode node = (TreeNode)combo.Items[e.Index];
				text = node.Text;
			}
			else text = (string)combo.Items[e.Index];

			if (text != null)
			{
				// вывод текста
				if (!isEdit)
				{
					Bounds.X += 2;
					Bounds.Width -= 2;
				}
				// Keeps a 2-pixel right margin, plus 2 pixels on the left in dropdown rows.
				Bounds.Width -= 2;
				TextRenderer.DrawText(e.Graphics, text, e.Font, Bounds, e.ForeColor, flags);
			}
		}

		/// <summary>
		/// Событие нажатия кнопки OK.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			string path, name;
			ParseNodeText(textName.Text, out path, out name);

			TreeNode group = (TreeNode)comboGroup.Items[comboGroup.SelectedIndex];

			// Создание групп по указанному пути
			if (path != "")
			{
				string[] s = path.Split('\\');
				// Walks the path again, this time creating any missing groups under the selected
				// one.
				foreach (string str in s) group = MakeGroup(group, str);
			}

			// A sibling with the same text, other than the edited node, clears group. That
			// triggers the warning and returns before DialogResult is set.
			if (group != null)
				foreach (TreeNode node in group.Nodes)
					if (node.Text == name && (Action == BookmarkAction.AddGroup || node != HotNode))
					{
						group = null;
						break;
					}

			if (group == null)
			{
				MessageBox.Show(ErrorAlreadyExist, ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				textName.Select();
				return;
			}

			int index = 0;
			// Edits detach HotNode first, so the index search below runs over the remaining
			// siblings only.
			if (Action == BookmarkAction.AddLink) LastGroup = group;
			else if (Action == BookmarkAction.EditLink || Action == BookmarkAction.EditGroup)
				HotNode.Remove();

			// Links start after the leading groups and groups start at 0; this default holds when
			// comboNode has no selection.
			if (frmBookmarks.IsLink(HotNode))
				for (; index < group.Nodes.Count && frmBookmarks.IsGroup(group.Nodes[index]); index++) ;

			// Example: children G1, G2, L1, L2 and a link placed after L1. The scan starts at 2
			// and finds L1 there, and "after" moves the index to 3, between L1 and L2.
			if (comboNode.SelectedIndex >= 0)
			{
				TreeNode node = (TreeNode)comboNode.Items[comboNode.SelectedIndex];
				for (; index < group.Nodes.Count && (group.Nodes[index] != node); index++) ;
				if (index == group.Nodes.Count) index = -1;
				else if (comboPosition.SelectedIndex > 0) index++;
			}

			if (index >= 0)
			{
				// The new group gets the group context menu and becomes LastGroup, so the next
				// AddLink preselects it; other actions rename the existing node to the parsed
				// name.
				if (Action == BookmarkAction.AddGroup)
				{
					HotNode = new TreeNode(name);
					HotNode.ContextMenuStrip = Bookmarks.GetGroupMenu();
					LastGroup = HotNode;
				}
				else HotNode.Text = name;

				group.Nodes.Insert(index, HotNode);
				// EnsureVisible expands the parents of the placed node in the tree view before it
				// is passed to SaveBookmarks.
				HotNode.EnsureVisible();

				Bookmarks.SaveBookmarks(HotNode);
			}
			// The form closes only here, so a name that is taken keeps it open.
			DialogResult = DialogResult.OK;
		}
	}
}
