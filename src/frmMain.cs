/*
 * Runs the main window as a WinForms form filled with one WebBrowser that shows local HTML pages.
 * Most screens are built by writing HTML into elements of the loaded main.html rather than by
 * letting the browser load new pages. browser_Navigating intercepts links such as sura.html,
 * hadith.html, search.html, bookmarks.xml, popup.html and mp3 names, cancels the navigation and
 * fills the page itself. browser_DocumentCompleted wires the handlers and sets Ready once
 * main.html has loaded. Settings are read from the current user's registry key when the form is
 * built and written back when it closes. The service screen copies, moves and removes three sound
 * folders under SoundPath, and the static ApplySoundOptionsActive flag refuses clicks and
 * navigations while that work runs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.Media;
using System.ComponentModel;
using Microsoft.DirectX.AudioVideoPlayback;
using Microsoft.VisualBasic.FileIO;

namespace Koran
{
	/// <summary>
	/// Static members hold the settings and texts and can be reached without a form instance;
	/// instance fields hold the state of what the browser currently shows.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
		// global window title and printable dialogs title
		public static string WindowTitle = "Священный Коран и Хадисы Пророка";
		public static string MessageTitle = "Коран и Хадисы";
		
		// file system
		public static string BookmarksPath = "Коран и Хадисы";
		/// <summary>
		/// InitBookmarks combines the user's Personal folder, BookmarksPath and BookmarksName plus
		/// ".xml" to get the bookmark file.
		/// </summary>
		public static string BookmarksName = "Мои закладки";

		// dialogs titles
		public static string FileSysError = "Ошибка файловой системы";
		/// <summary>
		/// The error texts become the body of a MessageBox, followed by two line breaks and the
		/// failing path, with FileSysError as the caption.
		/// </summary>
		public static string DirCreateError = "Невозможно создать папку";
		public static string DirDeleteError = "Невозможно удалить папку";
		public static string IndexLoadError = "Невозможно загрузить индексный файл";
		public static string IndexSaveError = "Невозможно сохранить индексный файл";
		public static string BookmarksCreateError = "Невозможно создать файл закладок";
		public static string BookmarksLoadError = "Невозможно загрузить файл закладок";
		public static string BookmarksSaveError = "Невозможно сохранить файл закладок";
		public static string SoundFilesNotFound = "Звуковые файлы не найдены";
		public static string InsertProgramDisk = "Вставьте диск программы в дисковод и повторите попытку";
		public static string ProgramSetupNeeded = "Необходимо произвести установку программы";
		public static string ProgramFolderMissing = "Папка программы не найдена";
		public static string ProgramRemoveQuestion = "Вы действительно хотите удалить эту программу?";
		public static string SoundRemoveQuestion = "Удалить все скопированные на жесткий диск звуковые файлы?";
		public static string SoundFolderChange = "Изменение папки для хранения звуковых файлов";
		public static string SoundCopyPrevious = "Скопировать все звуковые файлы из предыдущей папки?";
		public static string SoundDeletePrevious = "Удалить предыдущую папку?";
		public static string SoundCopyError = "Невозможно скопировать звуковые файлы";
        public static string SoundFreeSpaceError = "На устройстве с указанной папкой недостаточно свободного места";

        // registry pathes
        public static string RegProgramKey = @"SOFTWARE\Holy Books\Koran and Hadiths (Russian)";
        /// <summary>
        /// Window geometry and state are stored as strings and parsed with int.Parse at start-up.
        /// If any of the five is missing or unparsable, the start counts as a first run: the demo
        /// and the service screen are shown and the window is maximized.
        /// </summary>
        public static string RegWindowX = "WindowX";
        public static string RegWindowY = "WindowY";
        public static string RegWindowWidth = "WindowWidth";
        public static string RegWindowHeight = "WindowHeight";
        public static string RegWindowState = "WindowState";
        /// <summary>
        /// The font size is stored as the integer value of FontSizeID. The flags below are stored
        /// as "1" or "0", and any stored value other than "0" reads as true.
        /// </summary>
        public static string RegFontSize = "FontSize";
        public static string RegShowHead = "ShowHead";
        public static string RegShowList = "ShowList";
        public static string RegUseWMP = "UseWMP";
        public static string RegShowBookmarks = "ShowBookmarks";
        /// <summary>
        /// Holds the sound folder under the user key; the SoundPath property keeps it in step with
        /// the directory on disk.
        /// </summary>
        public static string RegSoundPath = "SoundPath";
        /// <summary>
        /// ApplySoundState and PlaySound read this from the machine key to find sound files at the
        /// install source, falling back to the current directory when it cannot be read.
        /// </summary>
        public static string RegSetupPath = "Source";
        
        // sound dirs
        public static SoundDir SoundArabAyatsDir = new SoundDir("Arabic ayats", "114_006.mp3", 6236, 1200, "serviceSoundArabAyats");
        public static SoundDir SoundArabSurasDir = new SoundDir("Arabic suras", "Quran.m3u", 115, 1200, "serviceSoundArabSuras");
        public static SoundDir SoundSurasDir = new SoundDir("Russian suras", "Koran.m3u", 115, 650, "serviceSoundSuras");

        /// <summary>
        /// SetInputLanguage compares this with the lowercased English name of each language's
        /// parent culture, so it must be written in lowercase.
        /// </summary>
        public static string DefaultInputLanguage = "russian";

        /// <summary>
        /// Set to true when Escape is pressed in the browser; this class only ever sets it to true.
        /// </summary>
        public static bool closeAllPopup = false;

        /// <summary>
        /// Starts as Medium and is replaced from the registry in InitializeComponent. It selects
        /// the stylesheet through CSSFile and the popup size through PopupSize.
        /// </summary>
        public static FontSizeID FontSize = FontSizeID.Medium;
        public static bool ShowService = false; // show service option at start - used at first run
        public static bool ShowDemo = false; // show quran demo dialog
        public static bool ShowList = true; // show parallel list
        /// <summary>
        /// These options are backed by the registry. ShowHead chooses the picture or the plain
        /// border in the top cell. UseWMP skips the shell's default player for sura sounds.
        /// ShowBookmarks reopens the bookmarks window once after start-up.
        /// </summary>
        private static bool ShowHead = true;
        private static bool UseWMP = false;
        private static bool ShowBookmarks = false;

        /// <summary>
        /// Any FontSize other than Small or Large maps to medium.css, including an unexpected
        /// number read from the registry.
        /// </summary>
        public static string CSSFile
        {
            get { return FontSize == FontSizeID.Small ? "small.css" : (FontSize == FontSizeID.Large ? "large.css" : "medium.css"); }
        }

        /// <summary>
        /// Sets the three font radio buttons to match FontSize. It runs when a click arrives during
        /// a sound copy, so the browser's own toggle of the radio is undone and the selection still
        /// shows the active size.
        /// </summary>
        private void FixupFontOptions()
        {
            browser.Document.GetElementById("serviceSmallFont").SetAttribute("checked", FontSize == FontSizeID.Small ? "checked" : "");
            browser.Document.GetElementById("serviceMediumFont").SetAttribute("checked", FontSize == FontSizeID.Medium ? "checked" : "");
            browser.Document.GetElementById("serviceLargeFont").SetAttribute("checked", FontSize == FontSizeID.Large ? "checked" : "");
        }

        /// <summary>
        /// The getter reads the folder from the user key. If the key or the value is missing,
        /// OpenSubKey or GetValue returns null and the next call throws. The catch then falls back
        /// to a Koran folder under the common application data folder and stores it through the
        /// setter.
        /// </summary>
        public static string SoundPath
        {
            get
            {
                string sndPath;
                try
                {
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(RegProgramKey);
                    sndPath = key.GetValue(RegSoundPath).ToString();
                    key.Close();
                }
                catch
                {
                    sndPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Koran");
                    SoundPath = sndPath; // write default registry path
                }
                return sndPath;
            }
            // The setter creates the directory before touching the registry, so a path that cannot
            // be created is never stored. All errors are swallowed, and ChangeSoundPath reads the
            // property back to detect that case.
            set
            {
                // create physical directory
                try
                {
                    Directory.CreateDirectory(value);

                    RegistryKey key = Registry.CurrentUser.CreateSubKey(RegProgramKey);
                    key.SetValue(RegSoundPath, value);
                    key.Close();
                }
                catch
                {
                }
            }
        }
        
        /// <summary>
        /// Returns the third value reported by GetDiskFreeSpaceEx as a long. An empty path or a
        /// failed call gives -1, and callers treat any negative result as an unknown amount, not as
        /// a full disk.
        /// </summary>
        public static long FreeSpace(string path)
        {
            if (path == null || path.Length == 0)
                return -1; // no free space
            ulong free_space, total_bytes, free_bytes;
            if (WinApi.GetDiskFreeSpaceEx(path, out free_space, out total_bytes, out free_bytes))
                return (long)free_bytes;
            return -1; // no free space
        }

        /// <summary>
        /// Called when the search screen opens, so typed queries start in the default layout.
        /// </summary>
        public static void SetDefaultInputLanguage()
        {
            SetInputLanguage(DefaultInputLanguage);
        }
        
        /// <summary>
        /// Picks the first installed input language whose parent culture matches the name, for
        /// example a Russian layout whose culture's parent reports "Russian". If none matches, the
        /// current language stays as it is.
        /// </summary>
        public static void SetInputLanguage(string name)
        {
            foreach (InputLanguage lang in InputLanguage.InstalledInputLanguages)
                if (lang.Culture.Parent.EnglishName.ToLower() == name)
                {
                    InputLanguage.CurrentInputLanguage = lang;
                    break;
                }
        }

        /// <summary>
        /// Id of the highlighted main menu item. An empty string means none, and mainItem_Select is
        /// the only place that changes it.
        /// </summary>
        private string Active_mainItemId = ""; // main menu item id
        private string Active_listItemId = ""; // active list item id
        /// <summary>
        /// Sura id from the last sura.html query; the + and - keys parse it as an integer to step
        /// to the next or previous sura.
        /// </summary>
        private string Active_suraId = ""; // active sura id
		/// <summary>
		/// Page of the shown sura. Navigation stores "1" for a missing, empty or zero page, and
		/// GotoKoran compares against that value.
		/// </summary>
		private string Active_pageId = ""; // active sura page id
		/// <summary>
		/// Set to true only after main.html has loaded and its content has been initialised;
		/// Activated and VisibleChanged do nothing with the page before then.
		/// </summary>
		public volatile bool Ready;
        /// <summary>
        /// mainItem_Focus focuses this id on the next mouse-up over a menu item and then clears it,
        /// so focus lands after the new screen has been built.
        /// </summary>
        private string FocusId = ""; // this HTML element should receive a focus
        
        /// <summary>
        /// The style and HTML strings below are written into cells of main.html by InitMainElement,
        /// mainItem_State and mainItem_Use; their image paths are relative to that page.
        /// </summary>
        private string active_sound_style = "background-color:#ffc712"; // playing sound button style

        private string head_style = "background-image:url(images/head_bg.gif)"; // head style
        private string head_html = "<img src='images/head.gif'>"; // head html
        private string border_style = "background-color:#55922c"; // border style
        private string border_html = "<img src='images/empty.gif' class='mainBorder'>"; // border html
        private string menu_style = "background-image:url(images/menu_bg.gif)"; // main menu style
        private string toolbar_style = "background-image:url(images/menu_bg.gif)"; // toolbar style
        private string submenu_style = "background-image:url(images/submenu_bottom.gif)"; // sub menu style
        private string submenu_html = "<img src='images/submenu_bottom.gif'>"; // sub menu html
        private string mainItem_html = "<img src='images/menu_bg.gif'>"; // regular menu item html
        private string mainActive_html = "<img src='images/menu_active_edge.gif'>"; // active menu item html
        /// <summary>
        /// The info screen lives in an iframe, which is why its scroll position and stylesheet are
        /// handled through the first frame of the window.
        /// </summary>
        private string info_html = "<iframe src='info.html' width='100%' height='100%' frameborder='0'></iframe>"; // info iframe html
        
        /// <summary>
        /// True only while ApplySoundOptions runs. During that time, menu items, buttons and
        /// navigations that reach their handlers are refused with a beep.
        /// </summary>
        private static bool ApplySoundOptionsActive = false;

        // web browser
        private System.Windows.Forms.WebBrowser browser;
        /// <summary>
        /// Stays null when InitBookmarks fails, and every use of it checks for null first.
        /// </summary>
        private frmBookmarks Bookmarks;
        private System.ComponentModel.IContainer components;
        
        /// <summary>
        /// Holds the Audio object and file name of the last ayat played in-process. The name
        /// decides whether a repeated click replays the same object, and whether a click on the
        /// playing ayat only stops it.
        /// </summary>
        private Microsoft.DirectX.AudioVideoPlayback.Audio Active_Audio;
		private string Active_SoundName;
		/// <summary>
		/// Number of the shown hadith; the prev and next buttons keep it within 1..Hadiths.Count.
		/// </summary>
		private int ActiveHadith;

        /// <summary>
        /// Scroll positions are saved when the user leaves a screen and restored by ScrollItem on
        /// return. A field that was never saved keeps Width 0, which ScrollItem treats as nothing
        /// to restore.
        /// </summary>
        private System.Drawing.Rectangle SurasScrollRect;
        private System.Drawing.Rectangle HadithsScrollRect;
        private System.Drawing.Rectangle SearchScrollRect;
        private System.Drawing.Rectangle ServiceScrollRect;
        private System.Drawing.Rectangle InfoScrollRect;

        /// <summary>
        /// InitializeComponent runs first because reading the registry there decides ShowDemo. On a
        /// first run the demo program starts and the constructor blocks until it exits; any failure
        /// to start it is ignored. The rest of the set-up waits for main.html to finish loading.
        /// </summary>
        public frmMain()
		{
			InitializeComponent();
			
			// проверить необходимость показа демо-версии
			if (ShowDemo)
			{
				ShowDemo = false;

				// завершить выполнение до запуска демо-версии
				try
				{
					System.Diagnostics.Process process = System.Diagnostics.Process.Start(PathHelper.MapPath(@"code\KoranRussianDemo.exe"));
					process.WaitForExit();
				}
				catch
				{
				}
			}

			// загрузка основной страницы
			browser.Navigate(PathHelper.MapPath(@"html\main.html"));
		}

		/// <summary>
		/// Sets both the style and the inner HTML of one cell of main.html; a missing id is
		/// ignored.
		/// </summary>
		private void InitMainElement(string id, string style, string html)
		{
			HtmlElement elem = browser.Document.GetElementById(id);
			if (elem != null)
			{
				elem.Style = style;
				elem.InnerHtml = html;
			}
		}
		
		/// <summary>
		/// A menu item does its work on mouse-down and moves focus on mouse-up. This way a control
		/// created by the switch, such as the search box, exists before it is focused.
		/// </summary>
		private void InitMainItem(string id)
		{
			HtmlElement elem = browser.Document.GetElementById(id);
			if (elem != null)
			{
                elem.MouseDown += new HtmlElementEventHandler(mainItem_Click);
                elem.MouseUp += new HtmlElementEventHandler(mainItem_Focus);
			}
		}
		
		/// <summary>
		/// Buttons are wired again each time their HTML is inserted, because newly inserted
		/// elements carry no handlers.
		/// </summary>
		private void InitMainButton(string id)
		{
			HtmlElement elem = browser.Document.GetElementById(id);
			if (elem != null)
			{
				elem.Click += new HtmlElementEventHandler(mainButton_Click);
				elem.GotFocus += new HtmlElementEventHandler(main_GotFocus);
			}
		}

        /// <summary>
        /// Runs once per pending FocusId and then clears it; returning false stops the browser from
        /// handling the mouse-up itself.
        /// </summary>
        private void mainItem_Focus(object sender, HtmlElementEventArgs e)
        {
            if (FocusId != "")
            {
                HtmlElement elem = browser.Document.GetElementById(FocusId);
                if (elem != null) elem.InvokeMember("focus");
                FocusId = "";
            }
            e.ReturnValue = false; // block default element processing
        }

        /// <summary>
        /// While sound options are being applied a click only beeps; otherwise the element id
        /// selects the screen.
        /// </summary>
        private void mainItem_Click(object sender, HtmlElementEventArgs e)
		{
            if (ApplySoundOptionsActive)
                SystemSounds.Beep.Play();
            else
                mainItem_Use(((HtmlElement)sender).Id);
            e.ReturnValue = false; // block default element processing
		}
		
		/// <summary>
		/// A menu item is drawn as three elements: id+"Left", id and id+"Right". For example, id
		/// "mainItemQuran" with className "mainActive" gives the classes "mainActiveLeft",
		/// "mainActive" and "mainActiveRight", and the two edges also receive the edge image HTML.
		/// </summary>
		private void mainItem_State(string id, string className, string html)
		{
			HtmlElement elem = browser.Document.GetElementById(id + "Left");
			if (elem != null)
			{
				elem.SetAttribute("className", className + "Left");
				elem.InnerHtml = html;
			}
			
			elem = browser.Document.GetElementById(id);
			if (elem != null)
				elem.SetAttribute("className", className);
			elem = browser.Document.GetElementById(id + "Right");
			if (elem != null)
			{
				elem.SetAttribute("className", className + "Right");
				elem.InnerHtml = html;
			}
		}
		
		/// <summary>
		/// The Quran and hadith list positions are saved on every call, even when the same item is
		/// clicked again, because mainItem_Use rebuilds the list and restores the position right
		/// after. The other screens save their state only when the user switches away. An empty id
		/// clears the highlight without selecting another item.
		/// </summary>
		private void mainItem_Select(string id)
		{
            if (Active_mainItemId == "mainItemQuran")
            {
                HtmlElement elem = browser.Document.GetElementById("surasTOC");
                if (elem != null) SurasScrollRect = elem.ScrollRectangle;
            }
            else if (Active_mainItemId == "mainItemHadiths")
            {
                HtmlElement elem = browser.Document.GetElementById("hadithsTOC");
                if (elem != null) HadithsScrollRect = elem.ScrollRectangle;
            }
			
			if (Active_mainItemId != id)
			{
                if (Active_mainItemId == "mainItemSearch")
                {
                    // SearchHelper.SaveState keeps the form fields, since the search HTML is
                    // replaced when another screen is shown.
                    SearchHelper.SaveState(browser);

                    HtmlElement elem = browser.Document.GetElementById("searchData");
                    if (elem != null) SearchScrollRect = elem.ScrollRectangle;
                }
                else if (Active_mainItemId == "mainItemService")
                {
                    HtmlElement elem = browser.Document.GetElementById("divService");
                    if (elem != null) ServiceScrollRect = elem.ScrollRectangle;
                }
                else if (Active_mainItemId == "mainItemInfo")
                {
                    if (browser.Document.Window.Frames.Count > 0)
                    {
                        HtmlWindow frame = browser.Document.Window.Frames[0];
                        HtmlElement elem = frame.Document.GetElementById("infoData");
                        // In the info frame it is the parent of infoData that scrolls, not the
                        // element itself.
                        if (elem != null) InfoScrollRect = elem.Parent.ScrollRectangle;
                    }
                }
			
				if (Active_mainItemId != "")
				{
					mainItem_State(Active_mainItemId, "mainItem", mainItem_html);
					Active_mainItemId = "";
				}
				if (id != "")
				{
					mainItem_State(id, "mainActive", mainActive_html);
					Active_mainItemId = id;
				}
			}
		}

        /// <summary>
        /// If any frame is present, the element is looked up in the first frame and its parent is
        /// scrolled, matching how the info position was saved. Otherwise the element in the main
        /// document scrolls itself. A zero-width rectangle means no saved position.
        /// </summary>
        private void ScrollItem(string id, System.Drawing.Rectangle rect)
        {
            if (browser.Document.Window.Frames.Count > 0)
            {
                HtmlWindow frame = browser.Document.Window.Frames[0];
                HtmlElement elem = frame.Document.GetElementById(id);
                if (elem != null && rect.Width != 0)
                {
                    elem.Parent.ScrollLeft = rect.Left;
                    elem.Parent.ScrollTop = rect.Top;
                }
            }
            else
            {
                HtmlElement elem = browser.Document.GetElementById(id);
                if (elem != null && rect.Width != 0)
                {
                    elem.ScrollLeft = rect.Left;
                    elem.ScrollTop = rect.Top;
                }
            }
        }
		
		/// <summary>
		/// Stops any playing ayat before switching, then rebuilds the content cell from scratch.
		/// Every screen therefore comes back with freshly loaded HTML, whose handlers and check
		/// states are set again below.
		/// </summary>
		private void mainItem_Use(string id)
		{
			if (Active_Audio != null && Active_Audio.Playing)
			{
				Active_Audio.Stop();
				SetPlayingStyle(false);
			}
			
			mainItem_Select(id);
			switch (id)
			{
			case "mainItemQuran":
				browser.Document.GetElementById("tdMainData").InnerHtml = Suras.GetSurasListHtml();
                ScrollItem("surasTOC", SurasScrollRect);
				break;
			case "mainItemHadiths":
				browser.Document.GetElementById("tdMainData").InnerHtml = Hadiths.GetHadithsListHtml("html\\hadiths_toc.xslt");
                ScrollItem("hadithsTOC", HadithsScrollRect);
				break;
			// The search screen is rebuilt in this order: form, handlers, last result or the info
			// page, scroll position, keyboard layout, saved form state, and finally the focus
			// target for the coming mouse-up.
			case "mainItemSearch":
				browser.Document.GetElementById("tdMainData").InnerHtml = PathHelper.LoadFile(@"html\search.html");
				InitMainButton("chkSearchForms");
				InitMainButton("btnSearchFind");
				InitMainButton("btnSearchNext");
				InitMainButton("btnSearchPrev");
				
				// ShowSearchResult returns false when there are no results yet, and the info page
				// then fills the result area.
				if (!ShowSearchResult())
					browser.Document.GetElementById("tdSearchResult").InnerHtml = PathHelper.LoadFile(@"html\search_info.html");
				ScrollItem("searchData", SearchScrollRect);
				
				// установить используемую клавиатуру
				SetDefaultInputLanguage();
				
				// update our search controls states
				SearchHelper.LoadState(browser);
				
				// установить фокус в окно ввода поискового запроса
				FocusId = "txtSearchTerm";
				break;
			case "mainItemService":
				// The service page is loaded fresh, so each option's checked state is restored
				// from the static settings after its handler is attached.
				browser.Document.GetElementById("tdMainData").InnerHtml = PathHelper.LoadFile(@"html\service.html");
				ScrollItem("divService", ServiceScrollRect);

				InitMainButton("serviceSmallFont");
				if (FontSize == FontSizeID.Small)
					browser.Document.GetElementById("serviceSmallFont").SetAttribute("checked", "checked");
				InitMainButton("serviceMediumFont");
				if (FontSize == FontSizeID.Medium)
					browser.Document.GetElementById("serviceMediumFont").SetAttribute("checked", "checked");
				InitMainButton("serviceLargeFont");
				if (FontSize == FontSizeID.Large)
					browser.Document.GetElementById("serviceLargeFont").SetAttribute("checked", "checked");
				
				InitMainButton("serviceShowHead");
				if (ShowHead)
					browser.Document.GetElementById("serviceShowHead").SetAttribute("checked", "checked");
				InitMainButton("serviceShowList");
				if (ShowList)
					browser.Document.GetElementById("serviceShowList").SetAttribute("checked", "checked");
				
				InitMainButton("serviceUseWMP");
				if (UseWMP)
					browser.Document.GetElementById("serviceUseWMP").SetAttribute("checked", "checked");
				
				InitMainButton("btnSoundPath");
				InitMainButton("serviceSoundSuras");
				InitMainButton("serviceSoundArabSuras");
				InitMainButton("serviceSoundArabAyats");
				InitMainButton("btnSoundCopy");
				// Refreshes the folder path, free space and folder checkboxes, and leaves the copy
				// button disabled until a checkbox changes.
				UpdateSoundControls();
				break;
			case "mainItemInfo":
				browser.Document.GetElementById("tdMainData").InnerHtml = info_html;
				break;
			}
		}
		
		/// <summary>
		/// Runs a button's click logic without a mouse event by passing null arguments; a missing
		/// element does nothing.
		/// </summary>
		private void mainButton_Use(string id)
		{
			HtmlElement elem = browser.Document.GetElementById(id);
			if (elem != null)
				mainButton_Click(elem, null);
		}
		
		/// <summary>
		/// Most cases check ApplySoundOptionsActive themselves. The hadith buttons navigate
		/// instead, and that navigation is refused by the same flag in browser_Navigating. The
		/// checkbox cases read the checked attribute as it stands when the click arrives.
		/// </summary>
		private void mainButton_Click(object sender, HtmlElementEventArgs e)
		{
			if (ApplySoundOptionsActive)
			{
				SystemSounds.Beep.Play();
				
				// block default element processing
				if (e != null)
					e.ReturnValue = false;
			}
			HtmlElement elem = (HtmlElement)sender;
			switch (elem.Id)
			{
			case "mainButtonBookmarks":
				if (!ApplySoundOptionsActive)
					OpenBookmarks();
				break;
			case "mainButtonPlay":
				if (!ApplySoundOptionsActive)
					PlaySound(SoundSurasDir.DirName, SoundSurasDir.FileName);
				break;
			case "mainButtonPlayArab":
				if (!ApplySoundOptionsActive)
					PlaySound(SoundArabSurasDir.DirName, SoundArabSurasDir.FileName);
				break;
			case "btnHadithPrev":
				// Hadith numbers run from 1 to Hadiths.Count; stepping past either end beeps
				// instead of navigating.
				if (ActiveHadith > 1)
					browser.Navigate(PathHelper.MapPath(string.Format("html\\hadith.html?hid={0}", ActiveHadith - 1)));
				else SystemSounds.Beep.Play();
				break;
			case "btnHadithNext":
				if (ActiveHadith < Hadiths.Count)
					browser.Navigate(PathHelper.MapPath(string.Format("html\\hadith.html?hid={0}", ActiveHadith + 1)));
				else SystemSounds.Beep.Play();
				break;
			case "btnSearchFind":
				SearchFind();
				break;
			case "btnSearchNext":
                if (SearchHelper.GoForward()) ShowSearchResult();
				else SystemSounds.Beep.Play();
				break;
			case "btnSearchPrev":
				if (SearchHelper.GoBack()) ShowSearchResult();
				else SystemSounds.Beep.Play();
				break;
			// When blocked, FixupFontOptions checks the radio that matches the current size again.
			// Otherwise the new size swaps the stylesheet link at once and the bookmarks tree font
			// follows.
			case "serviceSmallFont":
				if (ApplySoundOptionsActive)
                    FixupFontOptions();
				else
				{
					FontSize = FontSizeID.Small;
					browser.Document.GetElementById("linkCSS").SetAttribute("href", CSSFile);
					if (Bookmarks != null) Bookmarks.UpdateTreeFont();
				}
				break;
			case "serviceMediumFont":
				if (ApplySoundOptionsActive)
                    FixupFontOptions();
				else
				{
					FontSize = FontSizeID.Medium;
					browser.Document.GetElementById("linkCSS").SetAttribute("href", CSSFile);
					if (Bookmarks != null) Bookmarks.UpdateTreeFont();
				}
				break;
			case "serviceLargeFont":
				if (ApplySoundOptionsActive)
                    FixupFontOptions();
				else
				{
					FontSize = FontSizeID.Large;
					browser.Document.GetElementById("linkCSS").SetAttribute("href", CSSFile);
					if (Bookmarks != null) Bookmarks.UpdateTreeFont();
				}
				break;
			case "serviceShowHead":
				if (!ApplySoundOptionsActive)
				{
					// Only the string "True" from the checked attribute counts as checked.
					ShowHead = elem.GetAttribute("checked") == "True";
					InitHead();
				}
				break;
			case "serviceShowList":
				if (!ApplySoundOptionsActive)
					ShowList = elem.GetAttribute("checked") == "True";
				break;
			case "serviceUseWMP":
				if (!ApplySoundOptionsActive)
					UseWMP = elem.GetAttribute("checked") == "True";
				break;
			case "btnSoundPath":
				if (!ApplySoundOptionsActive)
					ChangeSoundPath();
				break;
			// A change to a sound folder checkbox only updates that folder's state and the copy
			// button; nothing is copied until btnSoundCopy is clicked.
			case "serviceSoundSuras":
				if (!ApplySoundOptionsActive)
					SyncSoundCopyButtonState(SoundSurasDir);
				break;
			case "serviceSoundArabSuras":
				if (!ApplySoundOptionsActive)
					SyncSoundCopyButtonState(SoundArabSurasDir);
				break;
			case "serviceSoundArabAyats":
				if (!ApplySoundOptionsActive)
					SyncSoundCopyButtonState(SoundArabAyatsDir);
				break;
			case "btnSoundCopy":
				if (!ApplySoundOptionsActive)
					ApplySoundOptions();
				break;
			}
		}

		/// <summary>
		/// Every wired button passes focus on to the top cell as soon as it receives it.
		/// </summary>
		private void main_GotFocus(object sender, HtmlElementEventArgs e)
		{
			browser.Document.GetElementById("tdMainTop").InvokeMember("focus");
		}
		
		private void InitHead()
		{
			if (ShowHead)
				InitMainElement("tdMainTop", head_style, head_html);
			else
				InitMainElement("tdMainTop", border_style, border_html);
		}
		
		/// <summary>
		/// Builds the frame of main.html: the borders, plus the menu and toolbar with their
		/// handlers. On a first run, flagged in InitializeComponent, the service screen opens once;
		/// otherwise the Quran list is shown.
		/// </summary>
		private void InitMainHtml()
		{
			// заполнить фреймы
			InitHead();
			InitMainElement("tdMainLeft", border_style, border_html);
			InitMainElement("tdMainRight", border_style, border_html);
			InitMainElement("tdMainBottom", border_style, border_html);
			
			// начальная настройка главного меню
			InitMainElement("tdMainMenu", menu_style, PathHelper.LoadHtml("main_menu"));
			InitMainItem("mainItemQuran");
			InitMainItem("mainItemHadiths");
			InitMainItem("mainItemSearch");
			InitMainItem("mainItemService");
			InitMainItem("mainItemInfo");
			
			InitMainElement("tdMainToolbar", toolbar_style, PathHelper.LoadHtml("toolbar"));
			InitMainButton("mainButtonBookmarks");
			InitMainButton("mainButtonPlay");
			InitMainButton("mainButtonPlayArab");
			InitMainElement("tdMainSubmenu", submenu_style, submenu_html);
			
			if (ShowService)
			{
				ShowService = false;
				mainItem_Use("mainItemService");
			}
			else
				mainItem_Use("mainItemQuran");
		}

        /// <summary>
        /// Returns false when the list is hidden, the id is empty or no list is on the page;
        /// otherwise true, even if the list holds no element with that id. The item is scrolled
        /// only when it lies outside the visible part. Example: list scrolled to 100, item at 600,
        /// 400-pixel client height, 20-pixel item. The offset is 500, above 380, so the item is
        /// aligned to the bottom.
        /// </summary>
        public bool SelectListItem(string id)
        {
            if (ShowList && id != null && id.Length > 0)
            {
                HtmlElement elem = browser.Document.GetElementById("divListMenu");
                if (elem != null)
                {
                    if (Active_listItemId != null && Active_listItemId.Length > 0)
                    {
                        HtmlElement active_elem = browser.Document.GetElementById(Active_listItemId);
                        if (active_elem != null) active_elem.SetAttribute("className", "listItem"); // make non active
                    }

                    Active_listItemId = id;
                    HtmlElement new_elem = browser.Document.GetElementById(Active_listItemId);
                    if (new_elem != null) new_elem.SetAttribute("className", "listActiveItem"); // make active
                    else return true; // the list holds no such item

                    // ensure item is visible in list
                    int elem_offset = new_elem.OffsetRectangle.Y - elem.ScrollRectangle.Y;
                    if (elem_offset < 0)
                        new_elem.ScrollIntoView(true); // scroll to top
                    else if (elem_offset > elem.ClientRectangle.Height - new_elem.ClientRectangle.Height)
                        new_elem.ScrollIntoView(false); // scroll to bottom

                    return true;
                }
            }
            return false; // nothing changed
        }

        /// <summary>
        /// The last URL segment is decoded and split at '?' into page name and query. The
        /// stylesheet link is reset on every completed load, in the main document and in the first
        /// frame, so a font change also applies to pages loaded later in the info frame.
        /// </summary>
        private void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            string pagename = HttpUtility.UrlDecode(e.Url.Segments[e.Url.Segments.Length - 1]);

            string[] nameparts = pagename.Split('?');
            string page = nameparts[0];
            string query = nameparts.Length > 1 ? nameparts[1] : "";
            QueryHelper querydata = new QueryHelper(query);
            
            browser.Document.GetElementById("linkCSS").SetAttribute("href", CSSFile);
            if (browser.Document.Window.Frames.Count > 0)
            {
                HtmlWindow frame = browser.Document.Window.Frames[0];
                frame.Document.GetElementById("linkCSS").SetAttribute("href", CSSFile);
                if (page == "info.html")
                {
                    ScrollItem("infoData", InfoScrollRect);
                }
                else if (page == "about.html")
                {
                    // установить номер версии программного средства
                    HtmlElement ttl = frame.Document.GetElementById("aboutVersion");
                    Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                    // Shows Major.Minor and adds the build only when it is above zero: version
                    // 2.1.0 shows "2.1", version 2.1.3 shows "2.1.3".
                    ttl.InnerHtml = ver.Major.ToString() + "." + ver.Minor.ToString() + (ver.Build > 0 ? "." + ver.Build.ToString() : "");
                }
                else if (page == "help.html")
                {
                    // скрыть список
                    if (!ShowList)
                    {
                        HtmlElement elem = frame.Document.GetElementById("tdHelpList");
                        if (elem != null) elem.Style = "display:none;";
                    }
                }
                else if (page == "references.html")
                {
                    // отобразить выбранную картинку
                    HtmlElement img = frame.Document.GetElementById("refImage");
                    // The query id picks the reference image; for example, id=4 shows
                    // images/ref4.gif.
                    img.InnerHtml = "<img src='images/ref" + querydata["id"] + ".gif'/>";
                }
            }
            // The order matters here: handlers and the first screen come first, then the data
            // helpers and bookmarks, and only then Ready, which frmMain_VisibleChanged and
            // frmMain_Activated wait for.
            if (page == "main.html")
            {
                // загрузка обработчиков событий
                InitMainHtml();
                
                // загрузка содержимого по умолчанию
                Suras.Init();
                Hadiths.Init();
                InitBookmarks();
                SearchHelper.Init();
				
                // успешная инициализация основного окна программы
                Ready = true;
                // If the window became visible before loading finished, its VisibleChanged event
                // came too early, so it is replayed here to reopen the bookmarks window.
                if (Visible) frmMain_VisibleChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Every navigation passes through here, and most in-program pages are cancelled and drawn
        /// into main.html, so the browser keeps main.html loaded. The order matters: first the copy
        /// guard, external links and popups, then stopping the sound, then mp3 names and the page
        /// types.
        /// </summary>
        private void browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (ApplySoundOptionsActive)
            {
                SystemSounds.Beep.Play();
                e.Cancel = true;
                return;
            }
            string pagename = HttpUtility.UrlDecode(e.Url.Segments[e.Url.Segments.Length - 1]);

            // получить название страницы и список параметров
            string[] nameparts = pagename.Split('?');
            string page = nameparts[0];
            string query = nameparts.Length > 1 ? nameparts[1] : "";
            QueryHelper querydata = new QueryHelper(query);
            
            if (e.Url.ToString().StartsWith("http://"))
            {
                // отменить загрузку страницы
                e.Cancel = true;

                // открыть ссылку во внешнем браузере
                try
                {
                    WinApi.ShellExecute(new System.Diagnostics.ProcessStartInfo(e.Url.ToString()));
                }
                catch
                {
                }
            }
            else if (page == "popup.html")
            {
                // отменить загрузку страницы
                e.Cancel = true;
                
                // popup window
                new frmPopup(this, System.Web.HttpUtility.UrlDecode(e.Url.AbsoluteUri));
            }
            
            // requested url processed
            if (e.Cancel)
                return;
            
            // остановить проигрывание текущего звука
            if (Active_Audio != null && Active_Audio.Playing)
            {
                Active_Audio.Stop();
                SetPlayingStyle(false);
                
                // если это та же песня - ничего не делать
                if (Active_SoundName == page)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // The mp3 name chooses the folder: a name with '_' is an ayat, a name starting with
            // "Arab" is an Arabic sura with that prefix removed, and any other name is a Russian
            // sura. For example, "Arab5.mp3" plays "5.mp3" from the Arabic suras folder, and
            // PlaySound pads that to "005.mp3".
            if (page.EndsWith(".mp3"))
            {
                // отменить загрузку страницы
                e.Cancel = true;

                if (page.Contains("_"))
                    PlaySound(SoundArabAyatsDir.DirName, page);
                else if (page.StartsWith("Arab"))
                    PlaySound(SoundArabSurasDir.DirName, page.Replace("Arab", ""));
                else
                    PlaySound(SoundSurasDir.DirName, page);
            }
            else
            {
                // The sura layout is inserted only when no sura is shown yet; with ShowList it
                // goes into the list layout next to the sura menu. Later sura links only replace
                // the header and body.
                if (page == "sura.html")
                {
                    // отменить загрузку страницы
                    e.Cancel = true;

                    mainItem_Select("mainItemQuran");
                    if (browser.Document.GetElementById("divSuraContents") == null)
                    {
                        // подгрузить файл, если ранее не была открыта ни одна сура
                        string body = PathHelper.LoadFile("html\\sura.html");
                        if (!ShowList)
                            browser.Document.GetElementById("tdMainData").InnerHtml = body;
                        else
                        {
                            string list = PathHelper.LoadFile("html\\list.html");
                            browser.Document.GetElementById("tdMainData").InnerHtml = list;
                            browser.Document.GetElementById("tdListData").InnerHtml = body;
                            browser.Document.GetElementById("divListMenu").InnerHtml = Suras.GetSurasMenuHtml();
                        }
                    }
                    // проверить, что какой-либо аят уже запрошен
                    if (querydata["scrollto"] != null && querydata["scrollto"] != "0" && querydata["pagenum"] == null)
                    {
                        querydata["pagenum"] = Suras.GetSuraPagenumByAyat(querydata["sid"], querydata["scrollto"]);
                    }
                    
                    // заполнить страницу содержимым
                    SuraContents sc = Suras.GetSuraContentHtml(querydata["sid"], querydata["aid"], querydata["pagenum"], false);
                    browser.Document.GetElementById("divSuraHeader").InnerHtml = sc.Header;
                    browser.Document.GetElementById("divSuraContents").InnerHtml = sc.Body;

                    // сделать видимым аят, на который нужно сфокусироваться
                    if (querydata["scrollto"] != null && querydata["scrollto"] != "0")
                    {
                        browser.Document.GetElementById("tdAyat" + querydata["scrollto"]).ScrollIntoView(true);
                        browser.Document.GetElementById("cmbAyat").SetAttribute("selectedIndex", querydata["scrollto"]);
                    }
                    else
                        browser.Document.GetElementById("tblSura").ScrollIntoView(true);
                    
                    // выделить активный пункт с названием суры в списке справа
                    SelectListItem("suraMenuElem" + querydata["sid"]);
                    
                    // сохранить id открытой суры для переключения страниц по +/-
                    Active_suraId = querydata["sid"];
                    
                    // сохранить id открытой страницы для блокирования перехода
                    Active_pageId = querydata["pagenum"];
                    if (Active_pageId == null || Active_pageId == "" || Active_pageId == "0")
                        Active_pageId = "1";
                }
                else if (page == "hadith.html")
                {
                    // отменить загрузку страницы
                    e.Cancel = true;

                    mainItem_Select("mainItemHadiths");
                    if (browser.Document.GetElementById("divHadithData") == null)
                    {
                        // подгрузить файл, если ранее не был открыт ни один хадис
                        string body = PathHelper.LoadFile("html\\hadith.html");
                        if (!ShowList)
                            browser.Document.GetElementById("tdMainData").InnerHtml = body;
                        else
                        {
                            string list = PathHelper.LoadFile("html\\list.html");
                            browser.Document.GetElementById("tdMainData").InnerHtml = list;
                            browser.Document.GetElementById("tdListData").InnerHtml = body;
                            browser.Document.GetElementById("divListMenu").InnerHtml = Hadiths.GetHadithsListHtml("html\\hadiths_list.xslt");
                        }
                    }

                    // заполнить страницу содержимым
                    string htmlbody = Hadiths.GetHadithDataHtml(querydata["hid"], false, true);
                    browser.Document.GetElementById("divHadithData").InnerHtml = htmlbody;

                    // сделать таблицу видимой
                    browser.Document.GetElementById("tblHadith").ScrollIntoView(true);

                    // сохранить id открытого хадиса для переключения страниц по +/-
                    ActiveHadith = int.Parse(querydata["hid"]);

				    // отобразить состояние кнопок переключения хадисов
				    CheckButton("btnHadithPrev", "buttonNextPrev", ActiveHadith > 1);
				    CheckButton("btnHadithNext", "buttonNextPrev", ActiveHadith < Hadiths.Count);
				
				    // перестроить свойства кнопок
				    InitMainButton("btnHadithPrev");
				    InitMainButton("btnHadithNext");

                    // выделить активный пункт с названием хадиса в списке справа
                    SelectListItem("hadithMenuElem" + querydata["hid"]);
                }
				else if (page == "search.html")
				{
				    // отменить загрузку страницы
				    e.Cancel = true;

				    // Это навигация по результатам или запрос на выполнение поиска?
				    if (querydata["rid"] != null)
				    {
                        // восстановить поиск из закладок по номеру резултата
                        if (!SearchHelper.GoToResult(int.Parse(querydata["rid"])))
				            return;
                        
                        // отобразить выбранный результат поиска
                        ShowSearchResult();
				    }
				    else
				    {
						if (querydata["term"] == null || querydata["target"] == null)
							return;

					    // установить параметры окна поиска
					    string sterm = querydata["term"].Replace('+', ' ');
					    SearchTarget starget = (SearchTarget)int.Parse(querydata["target"]);
					    bool sforms = querydata["forms"] != null ? querydata["forms"] == "1" : false;

					    // загрузить строку поиска и цель из его параметров, установить состояние элементов запроса поиска 
					    mainItem_Use("mainItemSearch");
                        SearchHelper.LoadState(browser, sterm, starget, sforms);
					
					    // выполнить новый поиск
					    mainButton_Use("btnSearchFind");
				    }
				}
				else if (page == "bookmarks.xml")
				{
				    // отменить загрузку страницы
				    e.Cancel = true;
				    
				    // добавить запись в список закладок
				    string name = null, link = null, target = null;
				    if (querydata["sid"] != null)
				    {
					    // запрос суры
					    target = "quran"; // куда добавить пункт ?
					    name = "Сура " + querydata["sid"] + (querydata["scrollto"] != null ? ", стих " + querydata["scrollto"] : "");
					    link = "sura.html?" + query;
				    }
				    else if (querydata["cid"] != null)
				    {
                        // запрос комментария
					    if (querydata["hid"] != null)
					    {
						    target = "hadiths_comments"; // куда добавить пункт ?
                            name = "Хадис " + querydata["hid"] + ", комментарий " + querydata["cid"];
					    }
					    else
					    {
						    target = "quran_comments"; // куда добавить пункт ?
						    name = "Комментарий " + Comments.FormatUICid(querydata["cid"]);
					    }
                        link = "popup.html?" + query;
				    }
				    else if (querydata["hid"] != null)
				    {
					    // запрос хадиса
					    target = "hadiths"; // куда добавить пункт ?
					    name = "Хадис " + querydata["hid"];
					    link = "hadith.html?" + query;
				    }
				    else if (querydata["term"] != null)
				    {
					    target = "search"; // куда добавить пункт ?
					    name = "Искать \"" + querydata["term"] + "\" ";
					    switch ((SearchTarget)int.Parse(querydata["target"]))
					    {
					    case SearchTarget.Quran:            name += "в Коране"; break;
					    case SearchTarget.QuranComments:    name += "в Комментариях к Корану"; break;
					    case SearchTarget.Hadiths:          name += "в Хадисах"; break;
					    case SearchTarget.HadithsComments:  name += "в Комментариях к Хадисам"; break;
					    case SearchTarget.All:              name += "везде"; break;
					    }
					    if (querydata["forms"] == "1")
						    name += " включая словоформы";
					    // Spaces are written back as '+' so the stored link matches the search
					    // branch above.
					    link = "search.html?" + query.Replace(' ', '+');
				    }
				    
				    // The node is offered to the bookmark dialog only when all three parts were
				    // found and the bookmarks window exists.
				    if (target != null && name != null && link != null && Bookmarks != null)
				    {
					    TreeNode node = new TreeNode(name);
					    node.Name = target;
					    node.Tag = link;
					    node.ContextMenuStrip = Bookmarks.GetLinkMenu();

					    frmBookmarkDialog dlg = new frmBookmarkDialog();
					    dlg.Open(Bookmarks, BookmarkAction.AddLink, node);
				    }
				}
				else if (page == "register.html")
				{
				    // отменить загрузку страницы
				    e.Cancel = true;

                    // Only one registration popup is opened at a time.
                    if (frmPopup.RegFormActive) return;

                    new frmPopup(this, "http://www.registration.example/register/form.htm");
				}
				else
				{
					// запомнить положение страницы в окне, если надо
					if (browser.Document.Window.Frames.Count > 0)
					{
						// Any other page is let through, after saving the info frame's scroll
						// position so it can be restored later.
						HtmlWindow frame = browser.Document.Window.Frames[0];
						HtmlElement elem = frame.Document.GetElementById("infoData");
						if (elem != null) InfoScrollRect = elem.Parent.ScrollRectangle;
					}
				}
            }
        }
        
        /// <summary>
        /// KeysHelper.FilterKeys decides first: its result is assigned to IsInputKey and, when
        /// true, ends the handling. Marking a key as input keeps it for this handler instead of the
        /// browser's own key processing.
        /// </summary>
        private void browser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // сервисная обработка клавиш
            if (e.IsInputKey = KeysHelper.FilterKeys(e))
                return;

            // переключение страниц
            if (e.KeyCode == Keys.Escape)
            {
                closeAllPopup = true;
                e.IsInputKey = true;
            }
			else if (e.KeyCode == Keys.Subtract)
			{
				// Numpad minus steps back: to the previous sura while a sura is shown, otherwise
				// to the previous hadith or search result if those buttons exist. On sura 1 the
				// step gives 0, which beeps.
				if (browser.Document.GetElementById("divSuraContents") != null)
				{
					int sid = int.Parse(Active_suraId) - 1;
					if (sid >= 1)
						Redirect(PathHelper.MapPath(@"html\sura.html?sid=" + sid));
					else
					    SystemSounds.Beep.Play();
				}
				else if (browser.Document.GetElementById("btnHadithPrev") != null)
					mainButton_Use("btnHadithPrev");
				else if (browser.Document.GetElementById("btnSearchPrev") != null)
					mainButton_Use("btnSearchPrev");
				e.IsInputKey = true;
			}
			else if (e.KeyCode == Keys.Add)
			{
				// Numpad plus mirrors the minus key, with Suras.Count as the upper bound.
				if (browser.Document.GetElementById("divSuraContents") != null)
				{
					int sid = int.Parse(Active_suraId) + 1;
					if (sid <= Suras.Count)
						Redirect(PathHelper.MapPath(@"html\sura.html?sid=" + sid));
					else
					    SystemSounds.Beep.Play();
				}
				else if (browser.Document.GetElementById("btnHadithNext") != null)
					mainButton_Use("btnHadithNext");
				else if (browser.Document.GetElementById("btnSearchNext") != null)
					mainButton_Use("btnSearchNext");
				e.IsInputKey = true;
			}
            else if (e.KeyCode == Keys.F1) // help topics
            {
                // The help popup follows the active screen; the info screen uses the Quran topic.
                if (Active_mainItemId == "mainItemQuran")
		            browser.Navigate(PathHelper.MapPath(@"html\popup.html?tid=helpTopicQuran"));
                else if (Active_mainItemId == "mainItemHadiths")
		            browser.Navigate(PathHelper.MapPath(@"html\popup.html?tid=helpTopicHadiths"));
                else if (Active_mainItemId == "mainItemSearch")
		            browser.Navigate(PathHelper.MapPath(@"html\popup.html?tid=helpTopicSearch"));
                else if (Active_mainItemId == "mainItemService")
		            browser.Navigate(PathHelper.MapPath(@"html\popup.html?tid=helpTopicService"));
                else if (Active_mainItemId == "mainItemInfo")
		            browser.Navigate(PathHelper.MapPath(@"html\popup.html?tid=helpTopicQuran"));
                e.IsInputKey = true;
            }

			// открыть диалог переходов
			char ch = (char)e.KeyValue;
			switch (e.KeyCode)
			{
			case Keys.NumPad0: ch = '0'; break;
			case Keys.NumPad1: ch = '1'; break;
			case Keys.NumPad2: ch = '2'; break;
			case Keys.NumPad3: ch = '3'; break;
			case Keys.NumPad4: ch = '4'; break;
			case Keys.NumPad5: ch = '5'; break;
			case Keys.NumPad6: ch = '6'; break;
			case Keys.NumPad7: ch = '7'; break;
			case Keys.NumPad8: ch = '8'; break;
			case Keys.NumPad9: ch = '9'; break;
			case Keys.Decimal: ch = ' '; break;
			}
			if (ch == ' ' || char.IsDigit(ch))
			{
				if (Active_mainItemId == "mainItemQuran")
				{
					// In the sura list, a digit opens the go-to dialog with that first digit and
					// no ayat; Space does nothing there.
					if (browser.Document.GetElementById("surasTOC") != null)
					{
						// переход в Coran
						if (ch < '0')
							return;
						frmGotoKoran dlg = new frmGotoKoran(this, ch - '0', -1);
                        dlg.ShowDialog();
                        e.IsInputKey = true;
					}
					else if (browser.Document.GetElementById("divSuraContents") != null)
					{
						// переход по аятам в суре
						if (ch == ' ')
						{
							// Inside a sura, Space asks for an ayat of the shown sura by passing
							// ayat 0, while a digit starts a new sura number as in the list.
							frmGotoKoran dlg = new frmGotoKoran(this, int.Parse(Active_suraId), 0);
                            dlg.ShowDialog();
                            e.IsInputKey = true;
						}
						else if (ch < '0')
							return;
						else
						{
							frmGotoKoran dlg = new frmGotoKoran(this, ch - '0', -1);
                            dlg.ShowDialog();
                            e.IsInputKey = true;
						}
					}
				}
				else if (Active_mainItemId == "mainItemHadiths")
				{
					// переход в Hadiths
					if (ch >= '0')
                    {
						// On the hadith screen any digit starts a hadith number; Space falls below
						// '0' and is ignored.
						frmGotoHadith dlg = new frmGotoHadith(this, ch - '0');
                        dlg.ShowDialog();
                        e.IsInputKey = true;
                    }
				}
			}
        }
        
        /// <summary>
        /// An ayat of 0 for the sura already shown on its first page only scrolls to the top.
        /// Anything else reloads through sura.html, adding scrollto only for a positive ayat. For
        /// example, with sura 3 shown on page 2, GotoKoran(3, 0) reloads sura 3 from its first
        /// page.
        /// </summary>
        public void GotoKoran(int sura, int ayat)
		{
			// переход на указанную суру и аят
			HtmlElement sura_body = browser.Document.GetElementById("tblSura");
			if (ayat == 0 && sura_body != null && sura.ToString() == Active_suraId && Active_pageId == "1")
			{
				// показать начало страницы
				sura_body.ScrollIntoView(true);
			}
			else
			{
				// перейти на указанную позицию с первой страницы суры
				string path = PathHelper.MapPath(@"html\sura.html?sid=" + sura);
				if (ayat > 0)
					path += "&scrollto=" + ayat;
				Redirect(path);
			}
		}
        
        /// <summary>
        /// Uses the normal hadith.html navigation, so all the handling there applies.
        /// </summary>
        public void GotoHadith(int hadith)
		{
			// переход на указанный хадис
			Redirect(PathHelper.MapPath(@"html\hadith.html?hid=" + hadith));
		}
		
		/// <summary>
		/// The bookmark file lives in a folder under the user's Personal folder. The folder is
		/// created, and the template html\bookmarks.xml (relative to the current directory) is
		/// copied only when the file is missing, so an existing file is never overwritten. Each
		/// failure shows a message and returns false, leaving Bookmarks null.
		/// </summary>
		private bool InitBookmarks()
		{
			// найти папку настроек
			string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			path = Path.Combine(path, BookmarksPath);
			
			// создать папку настроек
			if (!Directory.Exists(path))
			{
				try
				{
					Directory.CreateDirectory(path);
				}
				catch
				{
					MessageBox.Show(DirCreateError + ":\n\n" + path, FileSysError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			
			// скопировать файл закладок, если он отсутствует
			string name = Path.Combine(path, BookmarksName) + ".xml";
			if (!File.Exists(name))
			{
				try
				{
					File.Copy(@"html\bookmarks.xml", name);
				}
				catch
				{
					MessageBox.Show(BookmarksCreateError + ":\n\n" + name, FileSysError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
			}
			
			// создать объект для работы с закладками
			Bookmarks = new frmBookmarks(this, name);
			return true;
		}
		
		/// <summary>
		/// Does nothing when the bookmarks could not be set up.
		/// </summary>
		private void OpenBookmarks()
		{
			// показать окно закладок (только один раз)
            if (Bookmarks != null)
			    Bookmarks.Open(true);
		}
		
		/// <summary>
		/// Stores the checkbox state in the folder object, then enables the copy button when any of
		/// the three folders differs from its state on disk.
		/// </summary>
		private void SyncSoundCopyButtonState(SoundDir sd)
		{
			sd.SyncState(browser);
			
			bool enabled = SoundSurasDir.StateChanged || SoundArabSurasDir.StateChanged || SoundArabAyatsDir.StateChanged;
			CheckButton("btnSoundCopy", "serviceSoundButton", enabled);
		}
		
		/// <summary>
		/// Assigning SoundPath to itself makes sure the directory exists and is stored before its
		/// drive is queried. Sizes of 1 GiB or more are shown in truncated tenths: 5,905,580,032
		/// bytes times 10, divided by 1,073,741,824, gives 55, shown as "5.5". Smaller sizes are
		/// whole MiB, so 734,003,200 bytes shows 700. An unknown size shows nothing.
		/// </summary>
		private void UpdateFreeSpace()
		{
			// get real path used for operations
			string path = SoundPath;
			
			// создать папку и сохранить путь в реестре
			SoundPath = path;
			
			long free_space = FreeSpace(path);
			
			string text = "";
			if (free_space >= 1024 * 1024 * 1024)
			{
				free_space = free_space * 10 / (1024 * 1024 * 1024);
				text = string.Format("{0}.{1} ГБ", free_space / 10, free_space % 10);
			}
			else if (free_space >= 0)
				text = string.Format("{0} МБ", free_space / (1024 * 1024));
            if (text.Length > 0)
				text = string.Format(" (свободно {0})", text);
			
			// обновление элемента вывода на экран
			browser.Document.GetElementById("serviceFreeSpace").InnerText = text;
		}
		
		/// <summary>
		/// Reads the path once, then refreshes the free space, the path field and each folder's
		/// state for that path. The copy button is disabled because nothing is pending.
		/// </summary>
		private void UpdateSoundControls()
		{
			string path = SoundPath;
			
			// обновление свободного места на диске, принадлежащем папки со звуком
			UpdateFreeSpace();
			
			browser.Document.GetElementById("serviceSoundPath").SetAttribute("value", path);
			SoundSurasDir.UpdateState(path, browser);
			SoundArabSurasDir.UpdateState(path, browser);
			SoundArabAyatsDir.UpdateState(path, browser);
			
			CheckButton("btnSoundCopy", "serviceSoundButton", false);
		}
		/// <summary>
		/// The DefaultState of each folder is saved before the path changes, because
		/// UpdateSoundControls later reloads it for the new folder. The chosen folder gets a
		/// "Koran" subfolder unless it already ends with one, in any letter case.
		/// </summary>
		private void ChangeSoundPath()
		{
			string current_path = SoundPath;
			
			// сохранить текущие настройки выбора звуковых файлов
			bool old_state_russian = SoundSurasDir.DefaultState;
			bool old_state_arabic = SoundArabSurasDir.DefaultState;
			bool old_state_all_arabic = SoundArabAyatsDir.DefaultState;
			    
			// показать диалог, при отмене работа прекращается
			FolderBrowserDialog dlg = new FolderBrowserDialog();
			dlg.Description = "Выберите существующую или создайте новую папку для хранения звуковых файлов:";
			dlg.SelectedPath = current_path;
			DialogResult ret = dlg.ShowDialog();
			if (ret != DialogResult.OK
				|| dlg.SelectedPath.Length == 0)
				return;
			
			// создать и добавить папку к текущему пути, если не существует
			string new_path = dlg.SelectedPath;
			// For example, choosing D:\Audio gives D:\Audio\Koran, while D:\Audio\koran is kept as
			// it is.
			if (!new_path.ToLower().EndsWith(Path.DirectorySeparatorChar + "koran"))
				new_path = Path.Combine(new_path, "Koran");
			
			// если новый путь остается без изменений - выйти
			if (current_path.ToLower() == new_path.ToLower())
				return;
			
			// The setter swallows errors, so reading the path back is how a folder that could not
			// be created is detected.
			SoundPath = new_path;
			if (SoundPath.ToLower() != new_path.ToLower())
			{
				MessageBox.Show(DirCreateError + ":\n\n" + new_path, FileSysError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			
			// обновить состояние радио кнопок, отображающих состояние каталога
			UpdateSoundControls();
			
			// перерисовать кнопки
			browser.Invalidate(true);
			browser.Update();
			
			// перемещать ли файлы (при сохранении старое содержимое стирается)? по умолчанию - да
			bool move = true;
			
			// Only sets present in the old folder and missing from the new one count toward the
			// size. The copy question is asked only when that size is positive and the new drive
			// either has room or its free space is unknown.
			if (old_state_russian || old_state_arabic || old_state_all_arabic)
			{
				// узнать, какие файлы уже есть в новой папке
				bool default_state_russian = SoundSurasDir.DefaultState;
				bool default_state_arabic = SoundArabSurasDir.DefaultState;
				bool default_state_all_arabic = SoundArabAyatsDir.DefaultState;
				
				// узнать, нужно ли копировать файлы
				bool copy = false;
				long bytes = 0;
				long new_space = FreeSpace(new_path);
				
				// если файл должен быть скопирован
				if (old_state_russian && !default_state_russian) bytes += SoundSurasDir.TotalSize;
				if (old_state_arabic && !default_state_arabic) bytes += SoundArabSurasDir.TotalSize;
				if (old_state_all_arabic && !default_state_all_arabic) bytes += SoundArabAyatsDir.TotalSize;
				
				if (bytes > 0)
				{
                    // занятое файлами место на устройстве, размер которого можно достоверно узнать
				    if (new_space < 0 || new_space >= bytes)
				    {
						ret = MessageBox.Show(SoundCopyPrevious, SoundFolderChange, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
						copy = ret == DialogResult.Yes;
                    }
                }
                
				// получить решение, нужно ли удалить старую палку копирования
				ret = MessageBox.Show(SoundDeletePrevious, SoundFolderChange, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
				// The delete question is asked whether or not files are copied, and answering yes
				// also turns the copy into a move.
				move = ret == DialogResult.Yes;
				
				// нужно ли копировать файлы
				if (copy)
				{
					// скопировать все файлы, у котрых текущее состояние отличается от предыдущего
					bool all_ok = true;
					
					// копировать русские суры
					if (all_ok && old_state_russian && !default_state_russian)
					{
                        // Marking the set as wanted makes ApplySoundState install it, taking the
                        // files from the old folder. The state is reset right after, and a failure
                        // skips the remaining sets.
                        SoundSurasDir.CurrentState = true; // копирование отмечено, но не выполнено
						all_ok = ApplySoundState(SoundSurasDir, current_path, move);
                        SoundSurasDir.CurrentState = SoundSurasDir.DefaultState;
					}
					
					// копировать арабские суры
					if (all_ok && old_state_arabic && !default_state_arabic)
					{
                        SoundArabSurasDir.CurrentState = true; // копирование отмечено, но не выполнено
						all_ok = ApplySoundState(SoundArabSurasDir, current_path, move);
                        SoundArabSurasDir.CurrentState = SoundArabSurasDir.DefaultState;
                    }
					
					// копировать арабские аяты
					if (all_ok && old_state_all_arabic && !default_state_all_arabic)
					{
                        SoundArabAyatsDir.CurrentState = true; // копирование отмечено, но не выполнено
						all_ok = ApplySoundState(SoundArabAyatsDir, current_path, move);
                        SoundArabAyatsDir.CurrentState = SoundArabAyatsDir.DefaultState;
                    }
				}
			}
			
			// удалить звуковые файлы и саму предыдущую папку
			if (move)
			{
				// Each set is removed from the old folder, then the folder itself is deleted only
				// if it is empty. A folder that still holds other files stays, and no message is
				// shown.
				Cursor.Current = Cursors.WaitCursor;
				SoundSurasDir.Remove(current_path);
				SoundArabSurasDir.Remove(current_path);
				SoundArabAyatsDir.Remove(current_path);
				try
				{
					Directory.Delete(current_path, false);
				}
				catch
				{
				}
				Cursor.Current = Cursors.Default;
			}
			
			// обновление свободного места на диске, принадлежащем папки со звуком
			UpdateFreeSpace();
		}

		/// <summary>
		/// Reports success and does nothing when the set's state has not changed. An unchecked set
		/// is removed from the current folder, and a folder that never existed counts as removed. A
		/// checked set is installed from the first source found: the given path, then the install
		/// source from the machine key or the current directory, then the same folder name on each
		/// CD-ROM drive.
		/// </summary>
		private bool ApplySoundState(SoundDir sd, string path, bool move)
		{
			if (!sd.StateChanged)
				return true;
			
			// этот тип звука нужно установить / удалить с жесткого диска
			bool success;
			string new_sound_path = Path.Combine(SoundPath, sd.DirName);
			
			// если нужно удалить, а директория так и не появилась - считать успешной операцией
			if (!sd.CurrentState)
			{
				success = true;
				if (Directory.Exists(new_sound_path))
				{
					Cursor.Current = Cursors.WaitCursor;
					success = sd.Remove(SoundPath);
					Cursor.Current = Cursors.Default;
				}
				
				// проверить, что удаление выполнено, иначе сказать в чем дело
				if (success)
				{
					sd.UpdateState(SoundPath, browser);
					browser.Invalidate(true);
					browser.Update();
				}
				else
					MessageBox.Show(DirDeleteError + ":\n\n" + new_sound_path, FileSysError, MessageBoxButtons.OK, MessageBoxIcon.Warning);

				return success;
			}
			
			// найти место, в котором содержатся копируемые файлы
			string copy_file = path != null && path != "" ? Path.Combine(path, sd.DirName) : "";
			if (copy_file == "")
			{
				// попытка найти запасной вариант ( в дистрибутиве / на диске обнаружения установочных данных)
				try
				{
					RegistryKey key = Registry.LocalMachine.OpenSubKey(RegProgramKey);
					copy_file = key.GetValue(RegSetupPath).ToString();
					key.Close();
				}
				catch
				{
					copy_file = Directory.GetCurrentDirectory();
				}

				copy_file = Path.Combine(copy_file, sd.DirName);
				if (!Directory.Exists(copy_file))
					copy_file = "";
			}
			
			if (copy_file == "")
			{
				// The first CD-ROM drive whose root holds the folder is used; a drive without it
				// resets the candidate so the search goes on.
				DriveInfo[] drives = DriveInfo.GetDrives();
				foreach (DriveInfo drive in drives)
				if (drive.DriveType == DriveType.CDRom)
				{
					copy_file = Path.Combine(drive.RootDirectory.Name, sd.DirName);
					if (Directory.Exists(copy_file))
						break;
					copy_file = "";
				}
			}

			if (copy_file == "")
			{
				// не найдено ни одного варианта - нечего делать
				MessageBox.Show(InsertProgramDisk, SoundFilesNotFound, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			
			// выполнить копирование
			try
			{
				// The shell-style dialogs show progress, and a cancel throws, which the catch
				// turns into a failure. A move takes the files away from the source.
				if (move)
					FileSystem.MoveDirectory(copy_file, new_sound_path, UIOption.AllDialogs, UICancelOption.ThrowException);
				else
					FileSystem.CopyDirectory(copy_file, new_sound_path, UIOption.AllDialogs, UICancelOption.ThrowException);
				sd.UpdateState(SoundPath, browser);
				success = true;
			}
			catch
			{
				success = false;
			}
			browser.Invalidate(true);
			browser.Update();
			
			// если операция не возымела успех - удалить папку
			if (!success)
			{
				// A failed or cancelled copy leaves no partial folder behind: any target folder is
				// removed.
				if (Directory.Exists(new_sound_path))
				{
					Cursor.Current = Cursors.WaitCursor;
					sd.Remove(SoundPath);
					Cursor.Current = Cursors.Default;
				}
			}

			return success;
		}
		
		/// <summary>
		/// Adds up the sizes of the sets being newly installed and refuses only when the free space
		/// is known and too small. The three sets are then applied in a fixed order, stopping at
		/// the first failure, and the copy button is disabled only when all succeed. The flag and
		/// the wait cursor on the button cover the whole run.
		/// </summary>
		private void ApplySoundOptions()
		{
			if (SoundSurasDir.StateChanged
				|| SoundArabSurasDir.StateChanged
				|| SoundArabAyatsDir.StateChanged)
			{
				// проверить, что все нужное можно скопировать
				long bytes = 0;
				long free_space = FreeSpace(SoundPath);
				if (SoundSurasDir.CurrentState && !SoundSurasDir.DefaultState) bytes += SoundSurasDir.TotalSize;
				if (SoundArabSurasDir.CurrentState && !SoundArabSurasDir.DefaultState) bytes += SoundArabSurasDir.TotalSize;
				if (SoundArabAyatsDir.CurrentState && !SoundArabAyatsDir.DefaultState) bytes += SoundArabAyatsDir.TotalSize;

                // предупредить, если известно, что не хватит места
				if (bytes > 0 && free_space >= 0 && bytes > free_space)
				{
					MessageBox.Show(SoundFreeSpaceError, SoundCopyError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				
				ApplySoundOptionsActive = true;
				browser.Document.GetElementById("btnSoundCopy").Style = "cursor: wait;";
				if (ApplySoundState(SoundSurasDir, null, false)
				 && ApplySoundState(SoundArabSurasDir, null, false)
				 && ApplySoundState(SoundArabAyatsDir, null, false))
					CheckButton("btnSoundCopy", "serviceSoundButton", false);
				UpdateFreeSpace();
				browser.Document.GetElementById("btnSoundCopy").Style = "";
				ApplySoundOptionsActive = false;
			}
			else
			{
				// ничего менять не нужно
				SystemSounds.Beep.Play();
			}
		}

		/// <summary>
		/// Returns false only when the file does not exist, so PlaySound keeps looking elsewhere.
		/// Every other outcome returns true and ends the search, including a playback error that
		/// has already been reported.
		/// </summary>
		private bool TryPlaySound(string sndPath, string sndName)
		{
			string path = Path.Combine(sndPath, sndName);
			
			if (!File.Exists(path))
				return false;
			
			// Names with '_' are ayat files, played inside the program through one reused DirectX
			// Audio object; all other names go to an external player.
			if (sndName.Contains("_")) // MP3 файл
			{
				try
				{
					// A click on the same ayat reuses the existing Audio object and plays it
					// again. A different name disposes the old one and creates a new object with its
					// own Ending handler.
					if (Active_SoundName != sndName)
					{
						if (Active_Audio != null)
							Active_Audio.Dispose();
						Active_Audio = null; // a failed constructor leaves no disposed object behind
						Active_Audio = new Microsoft.DirectX.AudioVideoPlayback.Audio(path, false);
						Active_Audio.Ending += new EventHandler(Audio_Ending);
						Active_SoundName = sndName;
					}
					SetPlayingStyle(true);
					Active_Audio.Play();
				}
				catch
				{
					Active_SoundName = "";
					MessageBox.Show("Ошибка при вызове функции DirectX", "Невозможно воспроизвести звук", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			else
			{
				// Without UseWMP, the shell's Play verb opens the file with its registered player.
				// When UseWMP is set or the shell fails, the media player executable under Program
				// Files is started with the quoted path.
				bool success = false;
				if (!UseWMP)
				{
					// запуск с помощью проигрывателя по умолчанию для открытия файлов данного типа
					System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(path);
					psi.WorkingDirectory = sndPath;
					psi.Verb = "Play";
					
					try
					{
						WinApi.ShellExecute(psi);
						success = true;
					}
					catch
					{
					}
				}
				
				if (!success)
				{
					// запуск wmplayer за пределами основного приложения
					string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
					filePath = Path.Combine(filePath, "Windows Media Player\\wmplayer.exe");
					string fileArgs = "\"" + path + "\"";
					
					try
					{
						System.Diagnostics.Process.Start(filePath, fileArgs);
					}
					catch
					{
						MessageBox.Show("Ошибка при запуске проигрывателя звуковых файлов", "Невозможно воспроизвести звук", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Stops any playing ayat and pads short mp3 names: '0' is added in front until the dot
		/// sits at index 3, so "5.mp3" becomes "005.mp3" while "114_006.mp3" is unchanged. It then
		/// tries the folder under SoundPath, the install source from the machine key or the current
		/// directory, and each CD-ROM drive, showing a message only when all of them fail.
		/// </summary>
		private void PlaySound(string dirName, string sndName)
		{
			// остановить проигрывание текущего звука
			if (Active_Audio != null && Active_Audio.Playing)
			{
				Active_Audio.Stop();
				SetPlayingStyle(false);
			}

            // путь к звуковым файлам
			string sndPath = Path.Combine(SoundPath, dirName);
			
			// если указано имя mp3 файла - увеличить длину имени файла за счет добавления ведущих нулей
			if (sndName.EndsWith(".mp3"))
				for (; sndName.LastIndexOf('.') < 3; sndName = sndName.Insert(0, "0"))
				{
				}
			
			// получить полный путь к файлу и проиграть
			bool success = TryPlaySound(sndPath, sndName);
			
			if (!success)
			{
				// попытка найти запасной вариант ( в дистрибутиве / на диске обнаружения установочных данных)
				try
				{
					RegistryKey key = Registry.LocalMachine.OpenSubKey(RegProgramKey);
					sndPath = key.GetValue(RegSetupPath).ToString();
					key.Close();
				}
				catch
				{
					sndPath = Directory.GetCurrentDirectory();
				}
				sndPath = Path.Combine(sndPath, dirName);
				success = TryPlaySound(sndPath, sndName);
			}
			
			if (!success)
			{
				// искать аналогичные файлы на установочном диске
				DriveInfo[] drives = DriveInfo.GetDrives();
				foreach (DriveInfo drive in drives)
				if (drive.DriveType == DriveType.CDRom)
				{
					sndPath = Path.Combine(drive.RootDirectory.Name, dirName);
					success = TryPlaySound(sndPath, sndName);
					if (success)
						break;
				}
			}
			
			if (!success)
				MessageBox.Show("Не найдены звуковые файлы.\nВставьте диск программы и повторите попытку.\n\nВ разделе \"Сервис\" вы можете скопировать звуковые файлы\nна жесткий диск компьютера, чтобы прослушивать звук\nбез наличия диска программы в дисководе.", "Невозможно воспроизвести звук", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				
		}

        /// <summary>
        /// The element id is the sound file name without ".mp3", so "114_006.mp3" highlights
        /// element "114_006". true sets the highlight style and false removes the inline style; a
        /// missing element is ignored.
        /// </summary>
        private void SetPlayingStyle(bool active)
        {
            string name = Active_SoundName.Substring(0, Active_SoundName.IndexOf(".mp3"));
            HtmlElement node = browser.Document.GetElementById(name);
            if (node != null)
                node.Style = active ? active_sound_style : null;
        }

        /// <summary>
        /// Raised by the Audio object when playback reaches the end; the finished ayat loses its
        /// highlight.
        /// </summary>
        private void Audio_Ending(object sender, EventArgs e)
        {
            Active_Audio.Stop();
            SetPlayingStyle(false);
        }

        /// <summary>
        /// Returns false without touching the page when there are no results. With ShowList, the
        /// list layout is inserted only if the results menu is missing; after that only the result
        /// text and the highlighted menu item change. The prev and next buttons are styled by
        /// whether a step is possible.
        /// </summary>
        private bool ShowSearchResult()
        {
            if (!SearchHelper.HasResults)
                return false;

            // отобразить результат поиска
            Cursor = Cursors.WaitCursor;

            // информация о текущем результате поиска
            browser.Document.GetElementById("tdSearchResultInfo").InnerHtml = SearchHelper.ResultStringFooter;

            // текущий результат поиска
            string result = SearchHelper.GetCurrentResultHtml();
            
            // поместить результат в список справа или в основной фрейм
            HtmlElement elem = browser.Document.GetElementById("tdSearchResult");
            if (!ShowList)
                elem.InnerHtml = result;
            else
            {
                if (browser.Document.GetElementById("divListMenu") == null)
                {
                    // загрузка списка, если он еще не загружен
                    elem.InnerHtml = PathHelper.LoadFile("html\\list.html");
                    browser.Document.GetElementById("divListMenu").InnerHtml = SearchHelper.GetResultsListHtml();
                }
                browser.Document.GetElementById("tdListData").InnerHtml = result;
                SelectListItem("searchMenuElem" + SearchHelper.ResultId);
            }

            // сделать результат поиска видимым
            browser.Document.GetElementById("searchData").ScrollIntoView(true);

            // скорректировать состояние навигации по результатам
            CheckButton("btnSearchNext", "buttonNextPrev", SearchHelper.CanGoForward);
            CheckButton("btnSearchPrev", "buttonNextPrev", SearchHelper.CanGoBack);
            Cursor = Cursors.Default;
            
            // получить фокус
            Cursor.Position = Cursor.Position;
            
            // успешно завершилось
            return true;
        }
        
        /// <summary>
        /// An empty term after trimming shows a message and puts focus back in the box. The page is
        /// repainted before the search because the search runs on the UI thread, and nothing would
        /// be drawn until it ends. Exceptions from the search are shown as a message, then the
        /// result or a not-found text follows.
        /// </summary>
        private void SearchFind()
        {
			// получить текст для поиска
			HtmlElement sterm_elem = browser.Document.GetElementById("txtSearchTerm");
			string sterm = sterm_elem.GetAttribute("value").Trim();
			if (sterm.Length == 0)
			{
				MessageBox.Show("Напечатайте слова, которые вы хотите найти", "Поиск", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				sterm_elem.InvokeMember("focus");
				return;
			}

            // предупредить, что нужно подождать
			HtmlElement info_elem = browser.Document.GetElementById("tdSearchResult");
			info_elem.InnerHtml = PathHelper.LoadFile(@"html\search_info.html");

			browser.Document.GetElementById("tdSearchResultInfo").InnerHtml = "";
			CheckButton("btnSearchNext", "buttonNextPrev", false);
			CheckButton("btnSearchPrev", "buttonNextPrev", false);

			HtmlElement stat_elem = browser.Document.GetElementById("tdSearchInfo");
			stat_elem.InnerHtml = "<strong>Подождите немного...</strong>";
			browser.Invalidate(true);
			browser.Update();

			Cursor = Cursors.WaitCursor;
			// The wait text stays for at least 500 ms: starting at tick 1000, the loop ends once
			// TickCount reaches 1500. In the default unchecked context the integer subtraction
			// keeps the difference right even if the tick count wraps.
			int stick = Environment.TickCount;
			
			// выполнить поиск
			try
			{
                SearchHelper.Search(browser);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Поиск", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			
			// задержать выполнение минимум на указанное время
			while (Environment.TickCount - stick < 500) Thread.Sleep(10);
			
			// отобразить результат поиска или напомнить пользователю, что есть еще варианты
			if (!ShowSearchResult())
			{
				stat_elem.InnerHtml = "<strong>Ничего не найдено</strong><br><br>Проверьте правописание напечатанных вами слов";
				browser.Invalidate(true);
				browser.Update();
				
				// сообщить об ошибке
				SystemSounds.Beep.Play();
			}
			Cursor = Cursors.Default;
			
			// получить фокус
			Cursor.Position = Cursor.Position;
		}
		
		/// <summary>
		/// Only the class name changes: ("btnSearchNext", "buttonNextPrev", true) gives
		/// "buttonNextPrevEnabled". Handlers still run and check their own bounds.
		/// </summary>
		private void CheckButton(string id, string style, bool state)
		{
			browser.Document.GetElementById(id).SetAttribute("className", style + (state ? "Enabled" : "Disabled"));
		}

		/// <summary>
		/// Public navigation entry used by GotoKoran and GotoHadith; every call passes through
		/// browser_Navigating.
		/// </summary>
		public void Redirect(string url)
		{
			browser.Navigate(url);
		}

		/// <summary>
		/// Small fonts or a work area under 500 pixels high give 400 x 400. Otherwise, Medium or a
		/// height under 600 gives 500 x 500, and only Large with at least 600 pixels gives 600 x
		/// 600. For example, Large on a 550-pixel work area gives 500 x 500.
		/// </summary>
		public static Size PopupSize()
		{
			Size size;
			System.Drawing.Rectangle wr = Screen.PrimaryScreen.WorkingArea;
			if (FontSize == FontSizeID.Small || wr.Height < 500)
				size = new Size(400, 400);
			else if (FontSize == FontSizeID.Medium || wr.Height < 600)
				size = new Size(500, 500);
			else
				size = new Size(600, 600);
			return size;
		}

		/// <summary>
		/// components is disposed only on an explicit Dispose, then the base form disposes its
		/// child controls, including the browser.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

 		#region Designer generated code
 		/// <summary>
 		/// Required method for Designer support - do not modify
 		/// the contents of this method with the code editor.
 		/// </summary>
 		private void InitializeComponent()
 		{
			this.SuspendLayout();
			components = new System.ComponentModel.Container();
			
			this.Text = WindowTitle;
			this.Name = "frmMain";
			this.Icon = new Icon(this.GetType(), "koran.ico");
			this.MinimumSize = new Size(800, 450);
			this.StartPosition = FormStartPosition.Manual;

			// browser
			browser = new WebBrowser();
			browser.IsWebBrowserContextMenuEnabled = false;
			browser.Dock = DockStyle.Fill;
			browser.AllowWebBrowserDrop = false;
			browser.Name = "browser";
			browser.ScrollBarsEnabled = false;
			browser.TabIndex = 0;
			browser.Navigating += new WebBrowserNavigatingEventHandler(browser_Navigating);
			browser.PreviewKeyDown += new PreviewKeyDownEventHandler(browser_PreviewKeyDown);
			browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(browser_DocumentCompleted);
			this.Controls.Add(browser);
			
			this.Activated += new System.EventHandler(this.frmMain_Activated);
			this.VisibleChanged += new System.EventHandler(this.frmMain_VisibleChanged);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
			
			try
			{
				// загрузка окна в положении, запомненом при прошлый раз
				RegistryKey key = Registry.CurrentUser.OpenSubKey(RegProgramKey);
				try
				{
					int x = int.Parse(key.GetValue(RegWindowX).ToString());
					int y = int.Parse(key.GetValue(RegWindowY).ToString());
					int w = int.Parse(key.GetValue(RegWindowWidth).ToString());
					int h = int.Parse(key.GetValue(RegWindowHeight).ToString());
					int state = int.Parse(key.GetValue(RegWindowState).ToString());
					this.Bounds = new System.Drawing.Rectangle(x, y, w, h);
					this.WindowState = (FormWindowState)state;
				}
				catch
				{
					ShowService = true; // first run indicator
					ShowDemo = true; // first run indicator
					
					this.Bounds = new System.Drawing.Rectangle(0, 0, 800, 450);
					this.WindowState = FormWindowState.Maximized;
				}

				try
				{
					FontSize = (FontSizeID)int.Parse(key.GetValue(RegFontSize).ToString());
				}
				catch
				{
					FontSize = FontSizeID.Medium;
				}
				
				try
				{
					ShowHead = key.GetValue(RegShowHead).ToString() != "0";
				}
				catch
				{
					ShowHead = true;
				}

				try
				{
					ShowList = key.GetValue(RegShowList).ToString() != "0";
				}
				catch
				{
					ShowList = true;
				}
				
				try
				{
					UseWMP = key.GetValue(RegUseWMP).ToString() != "0";
				}
				catch
				{
					UseWMP = false;
				}

				try
				{
					ShowBookmarks = key.GetValue(RegShowBookmarks).ToString() != "0";
				}
				catch
				{
					ShowBookmarks = false;
				}
				
				key.Close();
			}
			catch
			{
			}
			
			this.ResumeLayout(false);
 		}
 		
 		/// <summary>
 		/// Reopens the bookmarks through the same path as the toolbar button, so the
 		/// ApplySoundOptionsActive check and the null check on Bookmarks still apply.
 		/// </summary>
 		private void frmMain_VisibleChanged(object sender, EventArgs e)
		{
			// отобразить окно закладок, если оно было открыто при прошлом запуске
			if (ShowBookmarks && Ready)
			{
				// Cleared first so the bookmarks window is reopened only once, however often
				// visibility changes. A window shown before main.html is ready waits for it.
				ShowBookmarks = false;
				mainButton_Use("mainButtonBookmarks");
			}
		}
		
		/// <summary>
		/// Activated can fire before main.html has loaded, when these elements do not exist yet.
		/// Focus goes to the search box on the search screen and to the content cell everywhere
		/// else.
		/// </summary>
		private void frmMain_Activated(object sender, EventArgs e)
		{
			if (!Ready) return;
			if (Active_mainItemId == "mainItemSearch")
				browser.Document.GetElementById("txtSearchTerm").InvokeMember("focus");
			else
				browser.Document.GetElementById("tdMainData").InvokeMember("focus");
		}
		
		/// <summary>
		/// Application.Exit at the end raises FormClosing with ApplicationExitCall, and such calls
		/// return at once, so the settings are saved only once. A maximized or minimized window
		/// saves its restore bounds, and a minimized window is stored as maximized so the next
		/// start does not open minimized. Negative coordinates are clamped to 0 before saving.
		/// </summary>
		private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.ApplicationExitCall)
				return;
			
			System.Drawing.Rectangle r;
			FormWindowState state = this.WindowState;
			if (this.WindowState == FormWindowState.Normal)
				r = this.Bounds;
			else
			{
				r = this.RestoreBounds;
				if (state == FormWindowState.Minimized)
					state = FormWindowState.Maximized;
			}
			if (r.X < 0) r.X = 0;
			if (r.Y < 0) r.Y = 0;
			
			try
			{
				RegistryKey key = Registry.CurrentUser.CreateSubKey(RegProgramKey);
				key.SetValue(RegWindowX, r.X.ToString());
				key.SetValue(RegWindowY, r.Y.ToString());
				key.SetValue(RegWindowWidth, r.Width.ToString());
				key.SetValue(RegWindowHeight, r.Height.ToString());
				key.SetValue(RegWindowState, ((int)state).ToString());

				key.SetValue(RegFontSize, ((int)FontSize).ToString());
				key.SetValue(RegShowHead, ShowHead ? "1" : "0");
				key.SetValue(RegShowList, ShowList ? "1" : "0");
				key.SetValue(RegUseWMP, UseWMP ? "1" : "0");
				// The flag is "1" only when the bookmarks window exists and is open at closing
				// time.
				key.SetValue(RegShowBookmarks, !(Bookmarks != null && Bookmarks.IsOpened()) ? "0" : "1");
				
				key.Close();
			}
			catch
			{
			}
			// Ends the whole application, closing any bookmark or popup windows along with this
			// one.
			Application.Exit();
		}
 	
		#endregion
	}
}
