/*
 * Shows the bookmarks window: a tree loaded from an XML file whose single top node stands for that
 * file, with nested groups and links that open pages in the main window. LoadBookmarks and
 * LoadNodes turn group and link elements into tree nodes and store each link's page URL in its
 * Tag. SaveBookmarks and SaveNodes rebuild the XML from those URLs, and drops, menu deletions and
 * imports each end with a save to the path held in the top node's tooltip. Tree.Tag carries the
 * node being dragged or acted on from a context menu, and nodeOver holds the current drop target;
 * both decide how nodes are drawn. Group and link types, read through GetInnerType and
 * GetOuterType, limit where a dragged node may land.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Microsoft.VisualBasic.Devices;

namespace Koran
{
    /// <summary>
    /// One instance is kept alive: a close by the user only hides it, and Open shows it again.
    /// </summary>
    public class frmBookmarks : Form
    {
        // Registry keys
        public static string RegBookmarksX = "BookmarksX";
        public static string RegBookmarksY = "BookmarksY";
        public static string RegBookmarksWidth = "BookmarksWidth";
        public static string RegBookmarksHeight = "BookmarksHeight";


        // Menu labels
        public static string MenuCreateSubgroupText = "Создать подгруппу";
        public static string MenuEditText = "Свойства";
        public static string MenuDeleteText = "Удалить";
        public static string MenuExportText = "Экспорт";
        public static string MenuImportText = "Импорт";

        public static string MenuConfirmText = "Подтверждение";
        /// <summary>
        /// Asked before a link is removed; the No button is the default.
        /// </summary>
        public static string MenuDeleteLinkText =
            "Вы действительно хотите удалить эту закладку?";
        public static string MenuDeleteGroupText =
            "Вы действительно хотите удалить эту группу\n" +
            "вместе со всеми её подгруппами и закладками?";
        static string ErrorTitle = "Ошибка";
        /// <summary>
        /// Shown by Tree_DragDrop when the target group already holds a different node with the
        /// dragged node's text.
        /// </summary>
        static string ErrorDragAlreadyExist =
            "Подгруппа или закладка с таким именем\n" +
            "уже существует в указанной группе.";


        // Popup colors
        public static Color TreeBackColor = Color.White;
        /// <summary>
        /// Groups and tree lines use this colour; links use LinkTextColor, and a hot link is drawn
        /// with HotTextColor on HotBackColor.
        /// </summary>
        public static Color GroupTextColor = Color.FromArgb(101, 80, 15);
        public static Color LinkTextColor = Color.FromArgb(0, 74, 128);
        public static Color HotTextColor = Color.White;
        public static Color HotBackColor = Color.FromArgb(100, 156, 63);


        // Text size
        public static int FontSize
        {
            // Pixel heights, since UpdateTreeFont builds the font with GraphicsUnit.Pixel: 11 for
            // small, 19 for large, 15 otherwise.
            get
            {
                if (frmMain.FontSize == FontSizeID.Small)
                    return 11;
                if (frmMain.FontSize == FontSizeID.Large)
                    return 19;
                return 15;
            }
        }


        // True if initialized
        bool Init;

        // True if form is opened
        bool Opened;


        // Main window
        IWin32Window OwnerWindow;
        
        // Drag and drop control
        bool altGroupDrag;
        /// <summary>
        /// Node under the pointer that a drop would land on, or null when the drop is refused; set
        /// by Tree_ItemDrag and Tree_DragOver, cleared after the drag, and drawn underlined by
        /// Tree_DrawNode.
        /// </summary>
        TreeNode nodeOver;


        // Update tree font
        public void UpdateTreeFont()
        {
            // Bold Tahoma sized in pixels rather than points, so the heights from FontSize are
            // used exactly.
            Tree.Font = new Font(
                "Tahoma", FontSize,
                FontStyle.Bold, GraphicsUnit.Pixel);
        }


        // True if form is opened
        public bool IsOpened()
        {
            return Opened;
        }


        // Accessors
        public TreeView GetTree()
        {
            return Tree;
        }

        public ContextMenuStrip GetGroupMenu()
        {
            return GroupMenu;
        }

        public ContextMenuStrip GetLinkMenu()
        {
            return LinkMenu;
        }


        // Tree logics
        public static bool IsRoot(TreeNode node)
        {
            // Node kinds are encoded in TreeNode fields: the file's top node has Name "root",
            // groups have a null Tag, and links carry their page URL in Tag.
            return node.Name == "root";
        }

        public static bool IsGroup(TreeNode node)
        {
            // The top node also has a null Tag, so it counts as a group too.
            return node.Tag == null;
        }

        public static bool IsLink(TreeNode node)
        {
            return node.Tag != null;
        }


        // Check if child is child of parent
        public static bool IsChild(TreeNode child, TreeNode parent)
        {
            // Walks upward from child, so a node is not its own child; returns true for any
            // ancestor, not just the direct parent.
            TreeNode currnode = child;

            while (currnode.Parent != null)
            {
                if (currnode.Parent == parent)
                    return true;

                currnode = currnode.Parent;
            }

            return false;
        }


        // Check if node is drawn in hot color
        bool IsHot(DrawTreeNodeEventArgs e)
        {
            // Hot state comes from HotTracking while the mouse hovers; a node stored in
            // TreeView.Tag, the menu target or the node being dragged, is drawn hot as well.
            if ((e.State & TreeNodeStates.Hot) == TreeNodeStates.Hot)
                return true;
            if (e.Node == e.Node.TreeView.Tag)
                return true;
            return false;
        }


        // Check if node is drawn in underlined color
        bool IsOver(TreeNode node)
        {
            // Only the current drop target is underlined, and never the node being dragged, which
            // Tree_ItemDrag sets as nodeOver at the start.
            if (node != nodeOver)
                return false;
            if (node == node.TreeView.Tag)
                return false;
            return true;
        }


        // Determine root of child
        public static TreeNode GetRoot(TreeNode node)
        {
            // Returns the node itself when it has no parent, as after a node has been removed from
            // the tree.
            TreeNode result = node;
            while (result.Parent != null)
                result = result.Parent;
            return result;
        }


        // Determine inner type
        static string GetInnerType(TreeNode root, string type)
        {
            // Folds the Name of every node in the subtree into type: "" means no typed node seen
            // yet, a name sets it, a different name turns it into null, and null stops the walk.
            // Example: an untyped group holding two "quran" links yields "quran"; adding a
            // "hadiths" link yields null.
            if (root.Name != "")
            {
                if (type == "")
                    type = root.Name;
                else
                if (type != root.Name)
                    type = null;
            }

            if (type != null)
            {
                foreach (TreeNode node in root.Nodes)
                {
                    type = GetInnerType(node, type);
                    if (type == null)
                        break;
                }
            }

            return type;
        }

        public static string GetInnerType(TreeNode root)
        {
            // Starts from "", so an untyped subtree returns "", a uniformly typed one returns that
            // type, and a mixed one returns null.
            return GetInnerType(root, "");
        }


        // Determine outer type
        public static string GetOuterType(TreeNode node)
        {
            // Takes the nearest non-empty Name on the path from node up to the top, ignoring the
            // "root" name; "" means no enclosing group fixes a type. Example: an untyped group
            // inside a "hadiths" group reports "hadiths".
            string type = (node.Name == "root") ? "" : node.Name;
            if (type == "" && (node.Parent != null))
                type = GetOuterType(node.Parent);
            return type;
        }


        // Search target representation
        static string TargetValue(string name)
        {
            // Maps a target name from the XML file to the numeric SearchTarget value used in
            // search page URLs; an unknown name throws, which the load's catch turns into a
            // warning.
            SearchTarget target;
            switch (name)
            {
                case "quran":
                    target = SearchTarget.Quran;
                    break;
                case "quran_comments":
                    target = SearchTarget.QuranComments;
                    break;
                case "hadiths":
                    target = SearchTarget.Hadiths;
                    break;
                case "hadiths_comments":
                    target = SearchTarget.HadithsComments;
                    break;
                case "all":
                    target = SearchTarget.All;
                    break;
                default:
                    throw new Exception();
            }
            return ((int)target).ToString();
        }


        /// <summary>
        /// Parses the URL's numeric target back to its XML name; a non-number or unlisted value
        /// throws, and the save is reported as failed.
        /// </summary>
        static string TargetName(string value)
        {
            switch ((SearchTarget)int.Parse(value))
            {
                case SearchTarget.Quran:
                    return "quran";
                case SearchTarget.QuranComments:
                    return "quran_comments";
                case SearchTarget.Hadiths:
                    return "hadiths";
                case SearchTarget.HadithsComments:
                    return "hadiths_comments";
                case SearchTarget.All:
                    return "all";
                default:
                    throw new Exception();
            }
        }


        // Loader
        TreeNode[] LoadNodes(XmlNode x_root)
        {
            // Builds one TreeNode per child element; returns null for an element with no children,
            // which is why callers check ChildNodes.Count before AddRange.
            int count = x_root.ChildNodes.Count;
            if (count == 0)
                return null;

            TreeNode[] t_nodes = new TreeNode[count];
            for (int i = 0; i < count; i++)
            {
                XmlNode x_node = x_root.ChildNodes[i];
                XmlAttribute attr_type = x_node.Attributes["type"];
                // A missing name attribute throws here and aborts the whole load.
                string name = x_node.Attributes["name"].Value;
                string type = attr_type != null
                    ? attr_type.Value
                    : null;

                t_nodes[i] = new TreeNode(name);

                // Groups keep an optional type in Name; links must have a type and get a URL built
                // from their type-specific attributes. Any other element, or a link without a
                // type, throws.
                if (x_node.Name == "group")
                {
                    if (type != null)
                        t_nodes[i].Name = type;

                    t_nodes[i].ContextMenuStrip = this.GroupMenu;
                }
                else
                if (x_node.Name == "link" && type != null)
                {
                    string link;
                    switch (type)
                    {
                        case "quran":
                            // Example: sura 2 with ayat 255 becomes
                            // "sura.html?sid=2&scrollto=255"; without ayat the scrollto part is
                            // left out.
                            link = "sura.html?sid=" +
                                x_node.Attributes["sura"].Value;
                            XmlAttribute attr_scrollto = x_node.Attributes["ayat"];
                            if (attr_scrollto != null)
                                link += "&scrollto=" + attr_scrollto.Value;
                            break;
                        case "quran_comments":
                            // The stored comment number goes through Comments.FormatDBCid;
                            // SaveNodes applies Comments.FormatUICid when writing it back.
                            link = "popup.html?cid=" +
                                Comments.FormatDBCid(x_node.Attributes["number"].Value);
                            break;
                        case "hadiths":
                            link = "hadith.html?hid=" +
                                x_node.Attributes["number"].Value;
                            break;
                        case "hadiths_comments":
                            link = "popup.html?hid=" +
                                x_node.Attributes["hadith"].Value +
                                "&cid=" + x_node.Attributes["number"].Value;
                            break;
                        case "search":
                            // Spaces in the text become '+', the target is stored as its numeric
                            // value and forms as 1 or 0; example: text "a b" with forms true gives
                            // "search.html?term=a+b&target=" plus that number and "&forms=1".
                            link = "search.html?term=" +
                                x_node.Attributes["text"].Value.Replace(' ', '+') + "&target=" +
                                TargetValue(x_node.Attributes["target"].Value) + "&forms=" +
                                (x_node.Attributes["forms"].Value == "true" ? "1" : "0");
                            break;
                        default:
                            throw new Exception();
                    }

                    // Name holds the link type and Tag the URL relative to the html folder;
                    // SaveNodes parses this URL to rebuild the attributes.
                    t_nodes[i].Name = type;
                    t_nodes[i].Tag = link;
                    t_nodes[i].ContextMenuStrip = this.LinkMenu;
                }
                else
                {
                    throw new Exception();
                }

                // Nested elements are loaded recursively.
                if (x_node.ChildNodes.Count > 0)
                    t_nodes[i].Nodes.AddRange(LoadNodes(x_node));
            }

            return t_nodes;
        }


        /// <summary>
        /// Returns the file's top node, or null after warning the user when the file can't be read
        /// or doesn't follow the expected layout; every exception inside, including the explicit
        /// throws in LoadNodes, ends up in this catch.
        /// </summary>
        TreeNode LoadBookmarks(string file)
        {
            TreeNode result = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, references in the file to external DTDs or entities are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(file);

                XmlNode x_root = doc.DocumentElement;
                if (x_root.Name != "root")
                    throw new Exception();

                // The top node shows the file name without extension, is named "root" so IsRoot
                // recognises it, uses RootMenu, and keeps the full path as its tooltip, which
                // SaveBookmarks later reads as the save target.
                string name = System.IO.Path.GetFileNameWithoutExtension(file);

                result = new TreeNode(name);
                result.Name = "root";
                result.ContextMenuStrip = this.RootMenu;
                result.ToolTipText = file;

                if (x_root.ChildNodes.Count > 0)
                    result.Nodes.AddRange(LoadNodes(x_root));
            }
            catch
            {
                MessageBox.Show(
                    frmMain.BookmarksLoadError + ":\n\n" + file,
                    frmMain.FileSysError,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);

                result = null;
            }

            return result;
        }


        // Saver
        void SaveNodes(TreeNode t_root, XmlElement x_root, int level)
        {
            // Writes each child of t_root as a group or link element under x_root, indenting with
            // two spaces per level; level is the depth of the children being written.
            XmlDocument doc = x_root.OwnerDocument;
            if (doc == null)
                return;

            for (int i = 0; i < t_root.Nodes.Count; i++)
            {
                TreeNode t_node = t_root.Nodes[i];

                XmlElement x_node;
                if (IsGroup(t_node))
                {
                    x_node = doc.CreateElement("group");
                    x_node.SetAttribute("name", t_node.Text);
                    if (t_node.Name.Length > 0)
                        x_node.SetAttribute("type", t_node.Name);
                }
                else
                if (IsLink(t_node))
                {
                    string h_name = t_node.Name;
                    // The URL is split at '?', and its query part is read by key; a URL without
                    // '?' makes index 1 throw and fails the save.
                    string[] h_query_parts = ((string)t_node.Tag).Split('?');
                    QueryHelper h_query = new QueryHelper(h_query_parts[1]);

                    x_node = doc.CreateElement("link");
                    x_node.SetAttribute("name", t_node.Text);
                    x_node.SetAttribute("type", h_name);

                    switch (h_name)
                    {
                        case "quran":
                            x_node.SetAttribute("sura", h_query["sid"]);
                            // ayat is written only when the URL had a scrollto value, matching how
                            // LoadNodes adds it.
                            string scrollto = h_query["scrollto"];
                            if (scrollto != null)
                                x_node.SetAttribute("ayat", scrollto);
                            break;
                        case "quran_comments":
                            x_node.SetAttribute("number", Comments.FormatUICid(h_query["cid"]));
                            break;
                        case "hadiths":
                            x_node.SetAttribute("number", h_query["hid"]);
                            break;
                        case "hadiths_comments":
                            x_node.SetAttribute("hadith", h_query["hid"]);
                            x_node.SetAttribute("number", h_query["cid"]);
                            break;
                        case "search":
                            x_node.SetAttribute("text", h_query["term"].Replace('+', ' '));
                            x_node.SetAttribute("target", TargetName(h_query["target"]));
                            x_node.SetAttribute("forms", (h_query["forms"] == "1") ? "true" : "false");
                            break;
                        default:
                            throw new Exception();
                    }
                }
                else
                {
                    throw new Exception();
                }


                // Each child is preceded by a line break and level indents; example at level 2:
                // "\r\n    <link .../>".
                x_root.AppendChild(doc.CreateWhitespace("\r\n"));
                for (int j = 0; j < level; j++)
                    x_root.AppendChild(doc.CreateWhitespace("  "));

                x_root.AppendChild(x_node);

                // After the last child, a line break and one indent fewer place the parent's
                // closing tag under its opening tag; at level 1 this puts "</root>" at the start
                // of a line.
                if (i + 1 == t_root.Nodes.Count)
                {
                    x_root.AppendChild(doc.CreateWhitespace("\r\n"));
                    for (int j = 1; j < level; j++)
                        x_root.AppendChild(doc.CreateWhitespace("  "));
                }

                // Children go into x_node one level deeper; a node without children leaves an
                // empty element.
                SaveNodes(t_node, x_node, level + 1);
            }
        }


        /// <summary>
        /// Saves to the file the tree was loaded from.
        /// </summary>
        public void SaveBookmarks(TreeNode t_node)
        {
            SaveBookmarks(t_node, null);
        }


        public void SaveBookmarks(TreeNode t_node, string file)
        {
            // Any node in the tree may be passed; its top node is what gets written.
            TreeNode t_root = GetRoot(t_node);

            if (file == null)
                file = t_root.ToolTipText;

            try
            {
                // A detached node, such as one already removed, has no "root" top node; the
                // warning then shows its text in place of a path.
                if (!IsRoot(t_root))
                {
                    file = t_root.Text;
                    throw new Exception();
                }

                XmlDocument doc = new XmlDocument();

                XmlDeclaration xmldecl;
                xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                doc.AppendChild(xmldecl);
                doc.AppendChild(doc.CreateWhitespace("\r\n"));

                XmlElement x_root = doc.CreateElement("root");
                doc.AppendChild(x_root);

                SaveNodes(t_root, x_root, 1);
                doc.AppendChild(doc.CreateWhitespace("\r\n"));

                // Overwrites the file; any failure while building or writing is shown in a warning
                // and the tree is left as it is.
                doc.Save(file);
            }
            catch
            {
                MessageBox.Show(
                    frmMain.BookmarksSaveError + ":\n\n" + file,
                    frmMain.FileSysError,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }


        // Export bookmarks
        public void ExportBookmarks()
        {
            // Writes the whole current tree to a file the user picks; later saves still go to the
            // tree's own file, because the top node's tooltip is not changed.
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Экспорт закладок";
            dlg.FileName = "KoranBookmarks.xml";
            dlg.Filter = "XML|*.xml";

            DialogResult result = dlg.ShowDialog();

            if (result == DialogResult.OK && dlg.FileName.Length > 0)
                SaveBookmarks(Tree.Nodes[0], dlg.FileName);
        }


        // Import bookmarks
        public void ImportBookmarks()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Импорт закладок";
            dlg.Filter = "XML|*.xml";

            DialogResult result = dlg.ShowDialog();

            if (result == DialogResult.OK && dlg.FileName.Length > 0)
            {
                // The chosen file is loaded as a separate tree; a load failure has already warned
                // the user, so nothing more happens.
                TreeNode node = LoadBookmarks(dlg.FileName);
                if (node == null)
                    return;

                // Merged into the current top node, then saved to the current file, not the
                // imported one.
                MergeNodes(Tree.Nodes[0], node);
                SaveBookmarks(Tree.Nodes[0]);
            }
        }


        void MergeNodes(TreeNode target, TreeNode source)
        {
            int s_count = source.Nodes.Count;
            for (int i = 0; i < s_count; i++)
            {
                TreeNode s_node = source.Nodes[i];
                // Groups with equal names merge
                // recursively, compared exactly and case-sensitively. A link, or a group whose
                // name clashes with a node of the other kind, is dropped. New groups go after the
                // target's last group; new links go at the end.
                bool s_group = IsGroup(s_node);

                int t_count = target.Nodes.Count;
                int insertPos = 0;
                int t_index = 0;

                for (; t_index < t_count; t_index++)
                {
                    TreeNode t_node = target.Nodes[t_index];
                    bool group = IsGroup(t_node);

                    // When no name matches, insertPos ends just after the target's last group;
                    // example: target [G1, L1, G2, L2] with a new group gives 3, inserting it
                    // after G2.
                    if (group)
                        insertPos = t_index + 1;

                    if (t_node.Text == s_node.Text)
                    {
                        if (group && s_group)
                             MergeNodes(t_node, s_node);
                        break;
                    }
                }

                // Reaching the end means no name matched; a match always stops the loop, whether
                // or not the kinds agree.
                if (t_index == t_count)
                    target.Nodes.Insert(s_group ? insertPos : t_count, s_node);
            }
        }


        // Open form
        public void Open(bool active)
        {
            // Shows the hidden form on first use or after the user closed it; if already shown,
            // active brings it to the front. Without bounds restored from the registry, the first
            // show takes its size from frmMain.PopupSize().
            if (!Opened)
            {
                if (!Init)
                {
                    Size = frmMain.PopupSize();
                    Init = true;
                }

                Show(OwnerWindow);

                Opened = true;
            }
            else
            if (active)
            {
                Activate();
            }

            // A minimized window is restored in both cases.
            if (this.WindowState == FormWindowState.Minimized)
                this.WindowState = FormWindowState.Normal;
        }


        // Constructor
        public frmBookmarks(IWin32Window owner, string file)
        {
            // file is the bookmarks XML to show; it is loaded near the end, after the tree's
            // handlers are attached.
            InitializeComponent();


            // Window parameters
            OwnerWindow = owner;


            // Load old location
            RegistryKey key;
            try
            {
                // Bounds are restored only if all four values exist and parse; any failure,
                // including a missing key, leaves the designer's centred start position and Init
                // false, so Open applies the default size.
                key = Registry.CurrentUser.OpenSubKey(frmMain.RegProgramKey);
                try
                {
                    int x = int.Parse(key.GetValue(RegBookmarksX).ToString());
                    int y = int.Parse(key.GetValue(RegBookmarksY).ToString());
                    int width = int.Parse(key.GetValue(RegBookmarksWidth).ToString());
                    int height = int.Parse(key.GetValue(RegBookmarksHeight).ToString());

                    StartPosition = FormStartPosition.Manual;
                    Bounds = new Rectangle(x, y, width, height);

                    Init = true;
                }
                catch { }
                key.Close();
            }
            catch { }


            this.Text = "Закладки";
            // The icon is read from an embedded resource scoped by this type.
            this.Icon = new Icon(this.GetType(), "koran.ico");
            // KeyPreview lets the form see Escape and F1 before the tree handles them.
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(frmBookmarks_KeyDown);
            this.FormClosing += new FormClosingEventHandler(frmBookmarks_FormClosing);


            // Initial setting
            UpdateTreeFont();
            Tree.BackColor = TreeBackColor;
            Tree.ForeColor = GroupTextColor;
            Tree.LineColor = GroupTextColor;
            Tree.DrawNode += new DrawTreeNodeEventHandler(Tree_DrawNode);
            Tree.NodeMouseClick += new TreeNodeMouseClickEventHandler(Tree_NodeMouseClick);
            Tree.ItemDrag += new ItemDragEventHandler(Tree_ItemDrag);
            Tree.DragEnter += new DragEventHandler(Tree_DragEnter);
            Tree.DragOver += new DragEventHandler(Tree_DragOver);
            Tree.DragLeave += new EventHandler(Tree_DragLeave);
            Tree.DragDrop += new DragEventHandler(Tree_DragDrop);


            // Load bookmarks and menus
            TreeNode tn = LoadBookmarks(file);
            if (tn != null)
            {
                Tree.Nodes.Add(tn);
                // Only the top level is expanded; the groups below start collapsed.
                Tree.Nodes[0].Expand();
            }

            createRootItem.Text = MenuCreateSubgroupText;
            exportRootItem.Text = MenuExportText;
            importRootItem.Text = MenuImportText;
            // All three menus share the same handlers, which read the target node from Tree.Tag
            // rather than from the menu.
            RootMenu.Opening += new CancelEventHandler(Menu_Opening);
            RootMenu.MouseClick += new MouseEventHandler(Menu_MouseClick);
            RootMenu.Closing += new ToolStripDropDownClosingEventHandler(Menu_Closing);

            createGroupItem.Text = MenuCreateSubgroupText;
            editGroupItem.Text = MenuEditText;
            deleteGroupItem.Text = MenuDeleteText;
            GroupMenu.Opening += new CancelEventHandler(Menu_Opening);
            GroupMenu.MouseClick += new MouseEventHandler(Menu_MouseClick);
            GroupMenu.Closing += new ToolStripDropDownClosingEventHandler(Menu_Closing);

            editLinkItem.Text = MenuEditText;
            deleteLinkItem.Text = MenuDeleteText;
            LinkMenu.Opening += new CancelEventHandler(Menu_Opening);
            LinkMenu.MouseClick += new MouseEventHandler(Menu_MouseClick);
            LinkMenu.Closing += new ToolStripDropDownClosingEventHandler(Menu_Closing);
        }


        void frmBookmarks_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape only raises the shared frmMain.closeAllPopup flag; the form does not close
            // itself here.
            if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;

                frmMain.closeAllPopup = true;
                return;
            }
            // F1 opens the bookmarks help topic in the main window; OwnerWindow must be a frmMain
            // for this cast.
            if (e.KeyCode == Keys.F1)
            {
                e.SuppressKeyPress = true;

                ((frmMain)OwnerWindow).Redirect(PathHelper.MapPath(
                    @"html\popup.html?tid=helpTopicBookmarks"));
            }
        }


        // Form closing
        void frmBookmarks_FormClosing(object sender, FormClosingEventArgs e)
        {
            // On an Application.Exit call nothing is saved and the close goes ahead.
            if (e.CloseReason == CloseReason.ApplicationExitCall)
                return;

            // Save new location
            if (this.Visible)
            {
                Rectangle bnd;
                // When maximized or minimized, RestoreBounds gives the normal-state rectangle that
                // is worth restoring later.
                if (WindowState == FormWindowState.Normal)
                    bnd = this.Bounds;
                else
                    bnd = this.RestoreBounds;

                // Negative coordinates are clamped to 0; example: a window at X = -40 is saved at
                // X = 0.
                if (bnd.X < 0) bnd.X = 0;
                if (bnd.Y < 0) bnd.Y = 0;
                try
                {
                    // CreateSubKey opens the key or creates it; registry errors are ignored and
                    // only cost the saved position.
                    RegistryKey key = Registry.CurrentUser.CreateSubKey(frmMain.RegProgramKey);
                    key.SetValue(RegBookmarksX, bnd.X.ToString());
                    key.SetValue(RegBookmarksY, bnd.Y.ToString());
                    key.SetValue(RegBookmarksWidth, bnd.Width.ToString());
                    key.SetValue(RegBookmarksHeight, bnd.Height.ToString());
                    key.Close();
                }
                catch { }
            }


            // A user close becomes a hide, keeping the tree and its state for the next Open; other
            // close reasons let the form close.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
                Opened = false;
            }
        }


        // Tree event handlers
        void Tree_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // With OwnerDrawText, only the text area is drawn here; lines, buttons and indentation
            // come from the control.
            TreeNode node = e.Node;
            TreeView tree = node.TreeView;

            // Nodes that are not visible, such as those inside collapsed groups, are skipped.
            if (!node.IsVisible)
                return;


            bool hot = false;
            bool over = false;

            Color text = tree.ForeColor;
            Color back = tree.BackColor;

            // Links switch to the link colour and, when hot, to an inverted fill; hot groups keep
            // their colours but get an outline; an underline marks the drop target for both kinds.
            if (IsLink(node))
            {
                text = LinkTextColor;
                if (IsHot(e))
                {
                    text = HotTextColor;
                    back = HotBackColor;
                }
                else
                if (IsOver(node))
                {
                    over = true;
                }
            }
            else
            if (IsHot(e))
            {
                hot = true;
            }
            else
            if (IsOver(node))
            {
                over = true;
            }


            // The font variant is created per draw and disposed by the using block.
            using (Font f = new Font(
                tree.Font,
                tree.Font.Style |
                (over ? FontStyle.Underline : FontStyle.Regular)))
            {
                Rectangle bnd = node.Bounds;
                TextFormatFlags fmt = TextFormatFlags.NoPrefix;
                Size size = new Size(int.MaxValue, int.MaxValue);
                // The fill is widened to the measured text plus one pixel whenever node.Bounds is
                // narrower, so background and outline cover the whole text.
                size = TextRenderer.MeasureText(e.Graphics, node.Text, f, size, fmt);
                size.Width += 1;

                if (bnd.Width < size.Width)
                    bnd.Width = size.Width;

                using (SolidBrush sb_back = new SolidBrush(back))
                {
                    e.Graphics.FillRectangle(sb_back, bnd);
                }

                if (hot)
                {
                    using (Pen pn_text = new Pen(text))
                    {
                        // Width and height minus one keep the outline's right and bottom edges
                        // inside the filled area.
                        e.Graphics.DrawRectangle(pn_text,
                            bnd.X,
                            bnd.Y,
                            bnd.Width - 1,
                            bnd.Height - 1);
                    }
                }

                // Text starts one pixel in, matching the extra pixel added to the width.
                Point point = new Point(bnd.X + 1, bnd.Y);
                TextRenderer.DrawText(
                    e.Graphics,
                    node.Text,
                    f,
                    point,
                    text,
                    fmt);
            }
        }


        void Tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeNode node = e.Node;
            TreeView tree = e.Node.TreeView;

            // Each click first clears the selection and the menu target, so a click beside a
            // node's text leaves nothing selected.
            tree.SelectedNode = null;
            tree.Tag = null;

            if (node != null)
            {
                // Only clicks on the text area count; clicks on the expander or indentation fall
                // through.
                if (node.Bounds.Contains(e.X, e.Y))
                {
                    tree.SelectedNode = node;

                    if (e.Button == MouseButtons.Left)
                    {
                        // A left click on a link opens its URL, relative to the html folder, in
                        // the main window.
                        if (IsLink(node))
                        {
                            ((frmMain)OwnerWindow).Redirect(
                                PathHelper.MapPath(@"html\" + (string)node.Tag));
                            return;
                        }

                        // Collapse(true) also collapses every group below, so reopening shows only
                        // the first level.
                        if (node.IsExpanded)
                            node.Collapse(true);
                        else
                            node.Expand();
                    }
                    else
                    if (e.Button == MouseButtons.Right && node.ContextMenuStrip != null)
                    {
                        // Marks the node as the target for its context menu; Menu_Opening needs
                        // it, and IsHot draws it highlighted while the menu is up.
                        tree.Tag = node;
                    }
                }
            }
        }


        void Tree_ItemDrag(object sender, ItemDragEventArgs e)
        {
            DragDropEffects accept;
            TreeNode node = (TreeNode)e.Item;

            // The top node can't be dragged, and only the left button starts a move.
            if (IsRoot(node))
                return;

            if (e.Button == MouseButtons.Left)
                accept = DragDropEffects.Move;
            else
                return;

            // The Visual Basic Keyboard class reads the current Alt state; Alt on a group means
            // dropping beside the hovered node instead of into it.
            Keyboard kb = new Keyboard();

            altGroupDrag = (kb.AltKeyDown && IsGroup(node));

            TreeView tree = node.TreeView;

            // Tree.Tag marks the dragged node for DragOver and DragDrop and draws it hot; nodeOver
            // starts at the node itself, which IsOver never underlines.
            tree.Tag = node;
            nodeOver = node;

            // DoDragDrop blocks until the drop or cancel, after which the drag state is cleared
            // and the whole tree repainted.
            DoDragDrop(e.Item, accept);

            nodeOver = null;

            tree.Tag = null;
            tree.Invalidate();
            tree.Update();
        }


        void Tree_DragEnter(object sender, DragEventArgs e)
        {
            // Only a TreeNode from this same tree, other than its top node, is accepted.
            e.Effect = DragDropEffects.None;

            if (e.Data.GetDataPresent(typeof(TreeNode)))
            {
                TreeNode node = (TreeNode)e.Data.GetData(typeof(TreeNode));

                if (node.TreeView == this.Tree && !IsRoot(node))
                    e.Effect = e.AllowedEffect;
            }
        }


        void Tree_DragOver(object sender, DragEventArgs e)
        {
            TreeView tree = (TreeView)sender;
            TreeNode tag = (TreeNode)tree.Tag;
            Point point = tree.PointToClient(new Point(e.X, e.Y));
            // Data dragged in from another program leaves tree.Tag null and finds no target.
            TreeNode node = tag != null ? tree.GetNodeAt(point) : null;

            if (node != null)
            {
                TreeNode topNode = tree.TopNode;
                TreeNode prevNode = node.PrevVisibleNode;
                TreeNode nextNode = node.NextVisibleNode;

                // EnsureVisible scrolls when the hovered node is partly hidden; if that did not
                // scroll, a pointer within half a row of the top or bottom edge reveals the
                // previous or next node, giving one row of auto-scroll per event.
                node.EnsureVisible();

                if (tree.TopNode == topNode)
                {
                    if (point.Y < tree.ItemHeight / 2)
                    {
                        if (prevNode != null)
                            prevNode.EnsureVisible();
                    }
                    else
                    if (point.Y > tree.Height - tree.ItemHeight / 2)
                    {
                        if (nextNode != null)
                            nextNode.EnsureVisible();
                    }
                }

                // Scrolling may have moved another node under the pointer, so it is looked up
                // again.
                node = tree.GetNodeAt(point);
            }

            if (node != null)
            {
                // The dragged subtree's type must agree with the type fixed where it would land:
                // the hovered node, or its parent when hovering a link or alt-dragging a group
                // onto anything but the top node.
                string tagType = GetInnerType(tag);
                string nodeType = GetOuterType(
                    (IsLink(node) ||
                    (altGroupDrag && !IsRoot(node)))
                    ? node.Parent : node);

                // A drop is refused when the pointer is beside the text, when a group hovers over
                // a link or over its own descendant, or when both types are set and differ. A
                // mixed subtree gives null, which passes only where the landing place has no type.
                if (!node.Bounds.Contains(point) ||
                    (IsGroup(tag) && (IsLink(node) || IsChild(node, tag))) ||
                    (tagType != "" && nodeType != "" && tagType != nodeType))
                {
                    node = null;
                }
            }

            // Only the old and new target rows are repainted when the target changes.
            if (nodeOver != node)
            {
                if (nodeOver != null)
                    tree.Invalidate(nodeOver.Bounds);
                if (node != null)
                    tree.Invalidate(node.Bounds);
                nodeOver = node;
                tree.Update();
            }

            if (nodeOver != null)
                e.Effect = e.AllowedEffect;
            else
                e.Effect = DragDropEffects.None;
        }


        void Tree_DragLeave(object sender, EventArgs e)
        {
            // Leaving the tree drops the target so no underline remains.
            nodeOver = null;
            Tree.Invalidate();
            Tree.Update();
        }


        void Tree_DragDrop(object sender, DragEventArgs e)
        {
            TreeView tree = (TreeView)sender;
            // The dragged node comes from Tree.Tag, not from e.Data.
            TreeNode node = (TreeNode)tree.Tag;

            // Nothing happens without a valid target or when a node is dropped onto itself.
            if (nodeOver == null || nodeOver == node)
                return;

            // Alt over the top node falls back to moving into it, since it has no parent to insert
            // beside.
            if (altGroupDrag && IsRoot(nodeOver))
                altGroupDrag = false;

            // Hovering a link or alt-dragging a group puts the node among the hovered node's
            // siblings; otherwise it goes into the hovered group.
            TreeNode target = (IsLink(nodeOver) || altGroupDrag)
                ? nodeOver.Parent : nodeOver;

            foreach (TreeNode t_node in target.Nodes)
            {
                // Only another node with the same text blocks the drop, so reordering inside the
                // same group is allowed.
                if (t_node != node && t_node.Text == node.Text)
                {
                    MessageBox.Show(
                        ErrorDragAlreadyExist,
                        ErrorTitle,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }
            }

            // TreeNode.Remove detaches the node from whichever parent holds it (Mono's
            // TreeNodeCollection.Remove only finds its own children).
            node.Remove();

            // Positions are computed after removal. Beside nodeOver the node lands right after it:
            // siblings [A, B, C] with A dropped on C become [B, C], the loop stops with pos 2,
            // giving [B, C, A]. Into a group, a link goes after the leading groups and a group
            // goes first.
            int pos = 0;
            if (target == nodeOver.Parent)
            {
                while (target.Nodes[pos++] != nodeOver)
                    ;
            }
            else
            if (IsLink(node))
            {
                while (pos < target.Nodes.Count && IsGroup(target.Nodes[pos]))
                    pos++;
            }

            target.Nodes.Insert(pos, node);

            // The moved node is scrolled into view and the whole tree is saved.
            node.EnsureVisible();
            SaveBookmarks(node);
        }


        // Menu event handlers
        void Menu_Opening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip menu = (ContextMenuStrip)sender;
            TreeView tree = Tree;

            // Mono leaves SourceControl unset for a node's menu and shows it before
            // NodeMouseClick, so the node under the mouse is taken here.
            Point point = tree.PointToClient(Cursor.Position);
            TreeNode node = tree.GetNodeAt(point);
            if (tree.Tag == null && node != null && node.Bounds.Contains(point))
                tree.Tag = node;

            // Without a target node the menu is cancelled, as every menu action needs one.
            if (tree.Tag == null)
                e.Cancel = true;
        }


        void Menu_MouseClick(object sender, MouseEventArgs e)
        {
            // Items are handled on a left click inside the menu.
            if (e.Button == MouseButtons.Left)
            {
                ContextMenuStrip menu = (ContextMenuStrip)sender;
                ToolStripItem item = menu.GetItemAt(e.X, e.Y);

                TreeView tree = Tree;
                TreeNode node = (TreeNode)tree.Tag;

                // Setting menu.Tag before Close tells Menu_Closing that an item was chosen, so it
                // leaves Tree.Tag and the node's highlight in place until the action below
                // finishes.
                menu.Tag = node;
                menu.Close();

                if (node != null)
                {
                    if (item != null)
                    {
                        // Items are told apart by their designer names; export and import work on
                        // the whole tree whatever node was clicked.
                        switch (item.Name)
                        {
                            case "exportRootItem":
                                ExportBookmarks();
                                break;
                            case "importRootItem":
                                ImportBookmarks();
                                break;

                            case "createRootItem":
                            case "createGroupItem":
                                {
                                    // New groups and property edits go through frmBookmarkDialog,
                                    // which receives the target node.
                                    frmBookmarkDialog dlg = new frmBookmarkDialog();
                                    dlg.Open(this, BookmarkAction.AddGroup, node);
                                }
                                break;

                            case "editGroupItem":
                                {
                                    frmBookmarkDialog dlg = new frmBookmarkDialog();
                                    dlg.Open(this, BookmarkAction.EditGroup, node);
                                }
                                break;

                            case "deleteGroupItem":
                                {
                                    DialogResult result = MessageBox.Show(
                                        MenuDeleteGroupText,
                                        MenuConfirmText,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question,
                                        MessageBoxDefaultButton.Button2);

                                    if (result == DialogResult.Yes)
                                    {
                                        // The top node is found before Remove, since afterwards
                                        // GetRoot would return the detached node and the save
                                        // would fail.
                                        TreeNode root = GetRoot(node);
                                        node.Remove();
                                        SaveBookmarks(root);
                                    }
                                }
                                break;

                            case "editLinkItem":
                                {
                                    frmBookmarkDialog dlg = new frmBookmarkDialog();
                                    dlg.Open(this, BookmarkAction.EditLink, node);
                                }
                                break;

                            case "deleteLinkItem":
                                {
                                    DialogResult result = MessageBox.Show(
                                        MenuDeleteLinkText,
                                        MenuConfirmText,
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question,
                                        MessageBoxDefaultButton.Button2);

                                    if (result == DialogResult.Yes)
                                    {
                                        TreeNode root = GetRoot(node);
                                        node.Remove();
                                        SaveBookmarks(root);
                                    }
                                }
                                break;

                            default:
                                // Any other item just shows the node's path with the item name.
                                MessageBox.Show(node.FullPath, item.Name);
                                break;
                        }
                    }

                    // The target is cleared after the action so the node loses its highlight.
                    tree.Tag = null;
                }
            }
        }


        void Menu_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            ContextMenuStrip menu = (ContextMenuStrip)sender;
            TreeView tree = Tree;

            // A close without a chosen item, such as Escape or a click elsewhere, clears the
            // target; after an item click menu.Tag is reset instead and Menu_MouseClick clears the
            // target itself.
            if (menu.Tag != null)
            {
                menu.Tag = null;
                return;
            }

            tree.Tag = null;
        }


        #region Windows Form Designer generated code


        protected override void Dispose(bool disposing)
        {
            // The components container holds the three context menus created in
            // InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView Tree;
        private System.Windows.Forms.ContextMenuStrip LinkMenu;
        private System.Windows.Forms.ToolStripMenuItem editLinkItem;
        private System.Windows.Forms.ToolStripMenuItem deleteLinkItem;
        private System.Windows.Forms.ContextMenuStrip GroupMenu;
        private System.Windows.Forms.ToolStripMenuItem createGroupItem;
        private System.Windows.Forms.ToolStripMenuItem editGroupItem;
        private System.Windows.Forms.ToolStripMenuItem deleteGroupItem;
        private System.Windows.Forms.ContextMenuStrip RootMenu;
        private System.Windows.Forms.ToolStripMenuItem createRootItem;
        private System.Windows.Forms.ToolStripMenuItem exportRootItem;
        private System.Windows.Forms.ToolStripMenuItem importRootItem;


        /// <summary>
        /// Designer item texts are replaced with the label fields in the constructor. OwnerDrawText
        /// routes text drawing to Tree_DrawNode, HotTracking supplies the hot state, AllowDrop
        /// enables the drag handlers, and ShowNodeToolTips shows the file path stored in the top
        /// node's tooltip.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.LinkMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.editLinkItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteLinkItem = new System.Windows.Forms.ToolStripMenuItem();
            this.GroupMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.createGroupItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editGroupItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteGroupItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RootMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.createRootItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportRootItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importRootItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Tree = new System.Windows.Forms.TreeView();
            this.LinkMenu.SuspendLayout();
            this.GroupMenu.SuspendLayout();
            this.RootMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // LinkMenu
            // 
            this.LinkMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editLinkItem,
            this.deleteLinkItem});
            this.LinkMenu.Name = "LinkMenu";
            this.LinkMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.LinkMenu.ShowImageMargin = false;
            this.LinkMenu.Size = new System.Drawing.Size(83, 48);
            // 
            // editLinkItem
            // 
            this.editLinkItem.Name = "editLinkItem";
            this.editLinkItem.Size = new System.Drawing.Size(82, 22);
            this.editLinkItem.Text = "Edit";
            // 
            // deleteLinkItem
            // 
            this.deleteLinkItem.Name = "deleteLinkItem";
            this.deleteLinkItem.Size = new System.Drawing.Size(82, 22);
            this.deleteLinkItem.Text = "Delete";
            // 
            // GroupMenu
            // 
            this.GroupMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.createGroupItem,
            this.editGroupItem,
            this.deleteGroupItem});
            this.GroupMenu.Name = "GroupMenu";
            this.GroupMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.GroupMenu.ShowImageMargin = false;
            this.GroupMenu.Size = new System.Drawing.Size(138, 70);
            // 
            // createGroupItem
            // 
            this.createGroupItem.Name = "createGroupItem";
            this.createGroupItem.Size = new System.Drawing.Size(137, 22);
            this.createGroupItem.Text = "Create subgroup";
            // 
            // editGroupItem
            // 
            this.editGroupItem.Name = "editGroupItem";
            this.editGroupItem.Size = new System.Drawing.Size(137, 22);
            this.editGroupItem.Text = "Edit";
            // 
            // deleteGroupItem
            // 
            this.deleteGroupItem.Name = "deleteGroupItem";
            this.deleteGroupItem.Size = new System.Drawing.Size(137, 22);
            this.deleteGroupItem.Text = "Delete";
            // 
            // RootMenu
            // 
            this.RootMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.createRootItem,
            this.exportRootItem,
            this.importRootItem});
            this.RootMenu.Name = "RootMenu";
            this.RootMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.RootMenu.ShowImageMargin = false;
            this.RootMenu.Size = new System.Drawing.Size(138, 92);
            // 
            // createRootItem
            // 
            this.createRootItem.Name = "createRootItem";
            this.createRootItem.Size = new System.Drawing.Size(137, 22);
            this.createRootItem.Text = "Create subgroup";
            // 
            // exportRootItem
            // 
            this.exportRootItem.Name = "exportRootItem";
            this.exportRootItem.Size = new System.Drawing.Size(137, 22);
            this.exportRootItem.Text = "Export";
            // 
            // importRootItem
            // 
            this.importRootItem.Name = "importRootItem";
            this.importRootItem.Size = new System.Drawing.Size(137, 22);
            this.importRootItem.Text = "Import";
            // 
            // Tree
            // 
            this.Tree.AllowDrop = true;
            this.Tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Tree.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.Tree.HotTracking = true;
            this.Tree.Location = new System.Drawing.Point(0, 0);
            this.Tree.Name = "Tree";
            this.Tree.ShowNodeToolTips = true;
            this.Tree.Size = new System.Drawing.Size(392, 373);
            this.Tree.TabIndex = 0;
            // 
            // frmBookmarks
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(392, 373);
            this.Controls.Add(this.Tree);
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 300);
            this.Name = "frmBookmarks";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Bookmarks";
            this.LinkMenu.ResumeLayout(false);
            this.GroupMenu.ResumeLayout(false);
            this.RootMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }


        #endregion
    }
}
