/*
 * Runs the main window of a tool that passes text or bytes from an input panel through a chain of
 * user-chosen encoding pipes, held in a control panel, into an output panel. Startup loads saved
 * favorites from a settings file, or on first run falls back to defaults and writes them. The
 * window's pipeline comes from the clipboard when its encodings can be guessed, and otherwise from
 * the "Last Session" favorite, which is rewritten on close. A command line passed to Main then
 * replaces that pipeline. Selection changes in either panel are carried through every pipe's index
 * translation so the matching range is selected on the other side.
 */
namespace EncodeOMatic {
    using System;
    using System.IO;
    using System.Collections;
    using System.Text;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.Resources;
    using System.Globalization;

    /// <summary>The main user interface window.</summary>
    public class Window : Form {
        #region Static Initialization
        /// <summary>
        /// Any exception from loading counts as a first run. The IDN check, the defaults and an
        /// attempt to write a new settings file happen only on that path, which is why the IDN
        /// message asks the user to delete the settings file. A save failure is only written to the
        /// console, so the program still starts.
        /// </summary>
        public static void Initialize() {
            try {
                LoadSettings();
            }
            catch (Exception e) {
                Console.WriteLine("Load error: " + e);
                CheckNLS();
                LoadDefaultsSettings();
                try {
                    SaveSettings();
                }
                catch(Exception) {
                    Console.WriteLine("Save error: " + e);
                }
            }
        }

        /// <summary>
        /// The file is opened with FileMode.Open, so a missing file throws and sends Initialize to
        /// its defaults path. The stream is closed in the finally block even if Favorites rejects
        /// its contents.
        /// </summary>
        public static void LoadSettings() {
            Stream streamInput =
                new FileStream(
                           Environment.GetFolderPath(
                               Environment.SpecialFolder.LocalApplicationData) + "/" +
                               "encodeomaticdotnet.configuration",
                               FileMode.Open);
            try {
                Favorites.GetList().Load(streamInput);
            }
            finally {
                streamInput.Close();
            }
        }

        public static void LoadDefaultsSettings() {
            // The favorite pipe factory is registered here, after defaults are loaded; a settings
            // file that loads brings it back with the pipe factory list saved in it.
            Favorites.GetList().LoadDefaults();
            PipeFactoryList.GetList().AddPipeFactory(new FavoritePipeFactory());
        }

        /// <summary>
        /// CreateDirectory makes sure the local application data folder exists before the file is
        /// opened. FileMode.Create truncates any existing file, so the favorites list replaces it
        /// completely on each save.
        /// </summary>
        public static void SaveSettings() {
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            Stream streamOutput =
                new FileStream(Environment.GetFolderPath(
                               Environment.SpecialFolder.LocalApplicationData) + "/" +
                               "encodeomaticdotnet.configuration",
                                FileMode.Create);
            try {
                                Favorites.GetList().Save(streamOutput);
            }
            finally {
                                streamOutput.Close();
            }
            }

        /// <summary>
        /// Shows a dialog only for the two failure results. Any other result, including Available,
        /// does nothing, and the matching Tools menu items are built separately in CreateMainMenu.
        /// </summary>
        public static void CheckNLS() {
            switch (NationalLanguageSupportUtilities.AreFunctionsAvailable()) {
                case FunctionAvailability.MissingDLL:
                    MessageBox.Show(
                        "The International Domain Name APIs are not available on your system.\n" +
                        "Please download \"" +
                        "Microsoft Internationalized Domain Names (IDN) Mitigation APIs 1.0\" " +
                        "from the URI\n" +
                        "\"http://www.microsoft.com/downloads/details.aspx?" +
                        "FamilyId=E289BB2C-D111-4331-8FB2-CC6C5A026C93&displaylang=en\"\n" +
                        "After installing the IDN APIs, delete the file " +
                        "encodeomaticdotnet.configuration and restart encodeomatic.",
                        "International Domain Name APIs Unavailable",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information); // Asterisk
                    break;
                case FunctionAvailability.SecurityProblem:
                    MessageBox.Show(
                        "The International Domain Name APIs are not available due to a " +
                        "security problem.\nThis will happen if for example you run " +
                        "Encode-O-Matic from a share.",
                        "International Domain Name APIs Unavailable",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information); // Asterisk
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Main
        /// <summary>
        /// WinForms and the clipboard read in the constructor need a single-threaded apartment.
        /// ShowDialog runs the window's message loop until it closes, and any exception escaping
        /// startup or the loop is only written to the console.
        /// </summary>
        [STAThread]
        public static void Main(string[] args) {
            try {
                Initialize();
                Window window = new Window();
                window.Text = "Encode-O-Matic";
                // The constructor has already restored a pipeline from the clipboard or the last
                // session. Non-empty arguments replace it, because FromCommandLine first removes
                // existing pipes.
                if(null != args && 0 < args.Length) {
                    window.FromCommandLine(args);
                }
                window.ShowDialog();
            }
            catch (Exception e) {
                Console.WriteLine(e.ToString());
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Guards the two selection handlers against each other. Setting the selection on one panel
        /// raises that panel's SelectionChanged, and without this flag the handlers would call each
        /// other back and forth.
        /// </summary>
        private bool mUpdatingSelection = false;
        public Window() {
            this.SuspendLayout();
            Icon =
                new Icon(
                    Assembly.GetExecutingAssembly().GetManifestResourceStream("eom.ico"));

            // Enlarges the default form size before the panels take their widths from ClientSize
            // below.
            Width = (int)(Width * 2.6);
            Height *= 2;

            mInput = new InputPanel();
            mInput.Dock = DockStyle.Left;
            mInput.SelectionChanged += new EventHandler(InputSelectionChanged);
            // The input panel and the text splitter's limits start at just under half the client
            // width. WindowSizeChanged later uses exactly half.
            mInput.Width = this.ClientSize.Width / 2 - 2;

            mOutput = new OutputPanel();
            mOutput.Dock = DockStyle.Fill;
            mOutput.SelectionChanged += new EventHandler(OutputSelectionChanged);
            mOutput.Width = this.ClientSize.Width / 2 - 2;

            mControlPanel = new ControlPanel(mInput, mOutput);
            mControlPanel.Dock = DockStyle.Top;
            mControlPanel.Left = 0;
            mControlPanel.Width = this.ClientSize.Width;

            mControlSplitter = new Splitter();
            mControlSplitter.Dock = DockStyle.Top;
            mControlSplitter.MinExtra = mControlPanel.GetMinimumHeight();
            mControlSplitter.MinSize = mControlPanel.GetMinimumHeight();

            mTextSplitter = new Splitter();
            mTextSplitter.Dock = DockStyle.Left;
            mTextSplitter.MinExtra = this.ClientSize.Width / 2 - 2;
            mTextSplitter.MinSize = this.ClientSize.Width / 2 - 2;

            // WinForms docks controls in reverse order of this array. The control panel is placed
            // at the top first, then its splitter, then the input on the left, then the text
            // splitter, and the output fills what is left. Reordering the array changes the
            // layout.
            Controls.AddRange(
                new Control[]{
                    mOutput,
                    mTextSplitter,
                    mInput,
                    mControlSplitter,
                    mControlPanel
                }
            );

            // Starts the chain with one pass-through pipe at index 1, between the fixed entries of
            // the control panel.
            mControlPanel.AddPipe(1, new PipePanel(new NoChangeFactory().Create(), mControlPanel), true);

            Menu = CreateMainMenu();

            // Called directly once, with null arguments, so the control panel height and splitter
            // minimum are correct before the first layout. The PipesChanged subscription below
            // handles later changes.
            this.ControlPanelChanged(this, null);
            this.ResumeLayout(false);
            this.PerformLayout();

            // Listen for events
            Favorites.GetList().ListChanged += new EventHandler(this.FavoritesChanged);
            mControlPanel.PipesChanged += new EventHandler(this.ControlPanelChanged);
            this.SizeChanged += new EventHandler(this.WindowSizeChanged);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnFormClosing);

            // Initialize text
            bool bInitedFromEncodePipeline = false;
            // Clipboard text under 10000 characters is loaded into the input and fully selected,
            // then encodings are guessed from it. Any clipboard failure is ignored, and the last
            // session is used instead.
            try {
                IDataObject o = Clipboard.GetDataObject();
                if (null != o && o.GetDataPresent(DataFormats.Text)) {
                    string s = Convert.ToString(o.GetData(DataFormats.Text));
                    if (s.Length < 10000) {
                        mInput.SetText(s);
                        mInput.SelectionStart = 0;
                        mInput.SelectionLength = s.Length;
                        mInput.Focus();
                        bInitedFromEncodePipeline = GuessInputEncodings();
                    }
                }
            }
            catch (Exception) {
            }
            // Runs when the clipboard had no usable text or no encoding guess was found. The
            // stored favorite data is one command-line string and is passed as a single-element
            // array.
            if (!bInitedFromEncodePipeline) {
                Favorites.Favorite favorite = Favorites.GetList().GetFavorite("Last Session");
                FromCommandLine(new string[]{favorite.Data});
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// Removes pipes at index 1 until three entries remain, leaving only the fixed entries at
        /// both ends. Then each parsed pipe is inserted at PipeCount() - 2, just before the last
        /// two entries, so the pipes keep their parsed order. For example, with three entries, the
        /// first parsed pipe goes to index 1, making four, and the next goes to index 2.
        /// </summary>
        public void FromCommandLine(string[] commandLineParts) {
            ArrayList pipes = new ArrayList();
            // First remove any existing pipes
            while(3 < mControlPanel.PipeCount()) {
                mControlPanel.RemovePipe(1);
            }
            PipeParser.FromCommandLine(commandLineParts, pipes);
            foreach (object pipe in pipes) {
                mControlPanel.AddPipe(mControlPanel.PipeCount() - 2,
                                      new PipePanel(pipe, mControlPanel),
                    true);
            }

        }

        /// <summary>
        /// Collects only the user pipes, from index 1 up to PipeCount() - 3, skipping the first and
        /// last two fixed entries. Its output is what FromCommandLine and the "Last Session"
        /// favorite read back.
        /// </summary>
        public string ToCommandLine() {
            ArrayList pipes = new ArrayList();
            for (int i = 1; i < mControlPanel.PipeCount() - 2; i++)
                pipes.Add(mControlPanel.GetPipe(i));
            return PipeParser.ToCommandLine(pipes);
        }

        /// <summary>
        /// Items that need the IDN functions are added only when AreFunctionsAvailable returns
        /// Available. The separator before "To Command Line" is added only in that case too.
        /// </summary>
        private MainMenu CreateMainMenu() {
            MainMenu mainMenu = new MainMenu();

            // File
            MenuItem fileMenu = null;
            MenuItem fileMenuItem = null;
            fileMenu = new MenuItem();
            fileMenu.Text = "&File";
            fileMenuItem = new MenuItem();
            fileMenuItem.Text = "&Open input file...";
            fileMenuItem.Click += new EventHandler(OpenMenuItemPressed);
            fileMenu.MenuItems.Add(fileMenuItem);
            fileMenuItem = new MenuItem();
            fileMenuItem.Text = "&Save output file...";
            fileMenuItem.Click += new EventHandler(SaveMenuItemPressed);
            fileMenu.MenuItems.Add(fileMenuItem);
            fileMenu.MenuItems.Add(new MenuItem("-"));
            fileMenuItem = new MenuItem();
            fileMenuItem.Text = "&Exit";
            fileMenuItem.Click += new EventHandler(ExitMenuItemPressed);
            fileMenu.MenuItems.Add(fileMenuItem);
            mainMenu.MenuItems.Add(fileMenu);
            // End File

            // Favorites
            MenuItem favoritesMenu = Favorites.GetList().CreateFavoritesMenu(this, null);
            mainMenu.MenuItems.Add(favoritesMenu);
            // End Favorites

            // Tools
            MenuItem toolsMenu = null;
            MenuItem toolsMenuItem = null;
            toolsMenu = new MenuItem();
            toolsMenu.Text = "&Tools";

            toolsMenuItem = new MenuItem();
            toolsMenuItem.Text = "Guess Input Encodings";
            toolsMenuItem.Click += new EventHandler(GuessInputEncodingsMenuItemPressed);
            toolsMenu.MenuItems.Add(toolsMenuItem);

            toolsMenu.MenuItems.Add(new MenuItem("-"));

            toolsMenuItem = new MenuItem();
            toolsMenuItem.Text = "List System &Code Pages...";
            toolsMenuItem.Click += 
                new EventHandler(ListCodePagesMenuItemPressed);
            toolsMenu.MenuItems.Add(toolsMenuItem);

            if(FunctionAvailability.Available ==
               NationalLanguageSupportUtilities.AreFunctionsAvailable()) {
                toolsMenuItem = new MenuItem();
                toolsMenuItem.Text = "List System &Locales...";
                toolsMenuItem.Click += 
                    new EventHandler(ListScriptsMenuItemPressed);
                toolsMenu.MenuItems.Add(toolsMenuItem);
            }

            toolsMenuItem = new MenuItem();
            toolsMenuItem.Text = "List Output's Possible &Code Pages...";
            toolsMenuItem.Click += 
                new EventHandler(ListPossibleCodePagesMenuItemPressed);
            toolsMenu.MenuItems.Add(toolsMenuItem);

            if(FunctionAvailability.Available ==
               NationalLanguageSupportUtilities.AreFunctionsAvailable()) {
                toolsMenuItem = new MenuItem();
                toolsMenuItem.Text = "List Output's &Locales and Scripts...";
                toolsMenuItem.Click += 
                    new EventHandler(ListLocalesMenuItemPressed);
                toolsMenu.MenuItems.Add(toolsMenuItem);

                toolsMenu.MenuItems.Add(new MenuItem("-"));
            }

            toolsMenuItem = new MenuItem();
            toolsMenuItem.Text = "To C&ommand Line...";
            toolsMenuItem.Click += new EventHandler(ToCommandLineMenuItemPressed);
            toolsMenu.MenuItems.Add(toolsMenuItem);

            toolsMenuItem = new MenuItem();
            toolsMenuItem.Text = "&Invert Encodings";
            toolsMenuItem.Click += new EventHandler(InvertMenuItemPressed);
            toolsMenu.MenuItems.Add(toolsMenuItem);

            mainMenu.MenuItems.Add(toolsMenu);

            // End Tools

            // Help
            MenuItem helpMenu = null;
            MenuItem helpMenuItem = null;
            helpMenu = new MenuItem();
            helpMenu.Text = "&Help";
            helpMenuItem = new MenuItem();
            helpMenuItem.Text = "&Help Website...";
            helpMenuItem.Click += new EventHandler(HelpWebsitePressed);
            helpMenu.MenuItems.Add(helpMenuItem);
            helpMenuItem = new MenuItem();
            helpMenuItem.Text = "&About...";
            helpMenuItem.Click += new EventHandler(AboutPressed);
            helpMenu.MenuItems.Add(helpMenuItem);
            mainMenu.MenuItems.Add(helpMenu);

            // End Help

            return mainMenu;
        }

        /// <summary>
        /// Process.Start hands the URI to the system's default handler. A Win32Exception is
        /// reported only for that one error code and is otherwise ignored. Any other exception is
        /// shown.
        /// </summary>
        private void HelpWebsitePressed(object sender, EventArgs e) {
            string uri = "http://help.example/encodeomatic/help.html";
            try {
                Process.Start(uri);
            }
            catch (System.ComponentModel.Win32Exception ex) {
                if (ex.ErrorCode == -2147467259)
                    MessageBox.Show(ex.Message);
            }
            catch (System.Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void AboutPressed(object sender, EventArgs e) {
            MessageBox.Show(
                "Encode-O-Matic\n\nCreated by Sam Carter.\n" +
                "Send comments and bugs to \"feedback@mail.example\".\n\n" +
                "Icon by Iconsmith <http://iconsmith.example/> and \n" +
                "used via Creative Commons Attribution 3.0 license.\n\n" +
                "Hex editor control via <http://hexbox.sourceforge.net/>.\n", "About",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        private void ExitMenuItemPressed(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Writes the raw bytes from the output panel, not its text. The stream is closed after the
        /// try block whether or not the write failed.
        /// </summary>
        private void SaveMenuItemPressed(object sender, EventArgs e) {
            SaveFileDialog dialog = new SaveFileDialog();
            if (DialogResult.OK == dialog.ShowDialog()) {
                Stream stream = null;
                if (null != (stream = dialog.OpenFile())) {
                    try {
                        byte[] bytes = mOutput.GetBytes();
                        stream.Write(bytes, 0, bytes.Length);
                    } catch (Exception ex) {
                        MessageBox.Show("Save failed: " + ex);
                    }
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Reads the chosen file into a buffer sized to the stream length and hands the bytes to
        /// the input panel. On failure a message is shown and the stream is still closed.
        /// </summary>
        private void OpenMenuItemPressed(object sender, EventArgs e) {
            OpenFileDialog dialog = new OpenFileDialog();
            if (DialogResult.OK == dialog.ShowDialog()) {
                Stream stream = null;
                BufferedStream bs = null;
                if (null != (stream = dialog.OpenFile())) {
                    try {
                        bs = new BufferedStream(stream);
                        byte[] bytes = new byte[bs.Length];
                        bs.Read(bytes, 0, bytes.Length);
                        mInput.SetBytes(bytes);
                    } catch (Exception ex) {
                        MessageBox.Show("Open failed: " + ex);
                    }
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Reports only the no-guess case. A successful guess has already replaced the pipeline
        /// inside GuessInputEncodings.
        /// </summary>
        private void GuessInputEncodingsMenuItemPressed(object sender, EventArgs e) {
            if (!GuessInputEncodings()) {
                MessageBox.Show("No good guesses for the encoding.");
            }
        }

        /// <summary>
        /// Returns false and leaves the pipeline alone when PipeExplorer finds no guess. Otherwise
        /// it clears the user pipes and rebuilds them from the guessed chain.
        /// </summary>
        private bool GuessInputEncodings() {
            bool bInitedFromEncodePipeline = false;
            IOutput source = PipeExplorer.GuessEncodings(mInput.Data);
            if (null != source) {
                bInitedFromEncodePipeline = true;
                while (3 < mControlPanel.PipeCount()) {
                    mControlPanel.RemovePipe(1);
                }
                ArrayList pipeList = new ArrayList();
                // Follows Source links from the output end back toward the input, skipping
                // ByteInput. The list therefore holds pipes in output-to-input order and stops
                // when a Source is not an IOutput.
                while (null != source) {
                    if (!(source is ByteInput))
                        pipeList.Add(source);
                    source = source.Source as IOutput;
                }
                // Walks the list backwards so the pipe nearest the input is inserted first. Each
                // insert at PipeCount() - 2 goes after the one before it. For a chain collected as
                // [C, B, A], the panel ends up holding A, B, C.
                for (int i = pipeList.Count; 0 < i; --i) {
                    mControlPanel.AddPipe(mControlPanel.PipeCount() - 2,
                                          new PipePanel(pipeList[i - 1], mControlPanel),
                        true);
                }
            }
            // True means the clipboard or menu path got a pipeline, so the constructor skips
            // restoring the last session.
            return bInitedFromEncodePipeline;
        }

        private void ListCodePagesMenuItemPressed(object sender, EventArgs e) {
            mListCodePagesWindow = new ListCodePagesWindow();
        }
        private void ListScriptsMenuItemPressed(object sender, EventArgs e) {
            ListLocalesWindow listLocalesWindow = new ListLocalesWindow();
        }
        /// <summary>
        /// Passes the data feeding the output panel, reached through its Source, rather than the
        /// output's text. The window itself decides in MaybeDisplay whether to show anything.
        /// </summary>
        private void ListPossibleCodePagesMenuItemPressed(object s, EventArgs e) {
            ListPossibleCodePagesWindow
                listPossibleCodePagesWindow =
                new ListPossibleCodePagesWindow(mOutput.Source.Data);
            listPossibleCodePagesWindow.MaybeDisplay();
        }

        /// <summary>
        /// Sorts each installed specific culture by how many of the output's scripts it covers. A
        /// culture whose script lookup throws is listed as a failure and skipped.
        /// </summary>
        private void ListLocalesMenuItemPressed(object sender, EventArgs e) {
            IList scriptsUsedInOutput =
                NationalLanguageSupportUtilities.GetStringScriptsList(
                        0, mOutput.GetText());
            // Starts as a copy of every script in the output and loses each script as soon as any
            // culture contains it. What remains is reported as not in any locale.
            IList scriptsNotInAnyLocale = new ArrayList(scriptsUsedInOutput);
            IList localesContainingAllTheseScripts = new ArrayList();
            IList additionalLocalesContainingAnyOfTheseScripts = new ArrayList();
            IList localesCausingFailure = new ArrayList();
            foreach (CultureInfo culture
                in
                    CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures | CultureTypes.SpecificCultures)) {
                IList scripts = null;
                try {
                    scripts =
                        NationalLanguageSupportUtilities.GetLocaleScriptsList(
                                culture.Name);
                } catch (System.Exception) {
                    localesCausingFailure.Add(culture);
                    continue;
                }

                // now, for each of the scripts used in the output, look in the
                // scripts found in this language
                bool bFoundOneThatIsUsed = false;
                bool bAllScriptsAreUsed = true;
                // For output scripts {A, B} and a culture holding only A, A is removed from the
                // uncovered list, bFoundOneThatIsUsed becomes true, and bAllScriptsAreUsed becomes
                // false. That culture goes to the additional list. If the output has no scripts,
                // the loop never runs, so every culture whose lookup succeeded counts as
                // containing all of them.
                foreach (string scriptUsedInOutput in scriptsUsedInOutput) {
                    if (scripts.Contains(scriptUsedInOutput)) {
                        if (scriptsNotInAnyLocale.Contains(scriptUsedInOutput)) {
                            scriptsNotInAnyLocale.Remove(scriptUsedInOutput);
                        }
                        if (!bFoundOneThatIsUsed) {
                            bFoundOneThatIsUsed = true;
                        }
                    } else {
                        bAllScriptsAreUsed = false;
                    }
                }
                if (bAllScriptsAreUsed) {
                    // all of the scripts used in the output are contained within
                    // this locale, so add them to the list
                    localesContainingAllTheseScripts.Add(culture);
                } else {
                    if (bFoundOneThatIsUsed) {
                        additionalLocalesContainingAnyOfTheseScripts.Add(culture);
                    }
                }
            }
            string scriptsInOutput = "Scripts used in the output:\r\n";
            foreach (string script in scriptsUsedInOutput) {
                scriptsInOutput += "    " + script + "\r\n";
            }
            string scriptsNotInAnyLocaleString = "Scripts not in any locale:\r\n";
            foreach (string script in scriptsNotInAnyLocale) {
                scriptsNotInAnyLocaleString += "    " + script + "\r\n";
            }
            string localesContainingAllTheseScriptsString =
                "Locales containing all of these scripts:\r\n";
            foreach (CultureInfo locale in localesContainingAllTheseScripts) {
                localesContainingAllTheseScriptsString +=
                    "    " + locale.EnglishName + ", " + locale.NativeName +
                    " [" + locale.Name + "]\r\n";
                // The script summary line is only a detail. A lookup failure drops that line but
                // keeps the locale in the report.
                try {
                    string scriptsInLocale =
                        NationalLanguageSupportUtilities.GetLocaleScripts(
                                locale.Name);
                    localesContainingAllTheseScriptsString +=
                        "        (" +
                        scriptsInLocale + ")\r\n";
                } catch (System.Exception) {
                }
            }
            string additionalLocalesContainingAnyOfTheseScriptsString =
                "Additional Locales containing any of these scripts:\r\n";
            foreach (CultureInfo locale in additionalLocalesContainingAnyOfTheseScripts) {
                additionalLocalesContainingAnyOfTheseScriptsString +=
                    "    " + locale.EnglishName + ", " + locale.NativeName +
                    " [" + locale.Name + "]\r\n";
                try {
                    string scriptsInLocale =
                        NationalLanguageSupportUtilities.GetLocaleScripts(
                                locale.Name);
                    additionalLocalesContainingAnyOfTheseScriptsString +=
                        "        (" +
                        scriptsInLocale + ")\r\n";
                } catch (System.Exception) {
                }
            }
            string localesCausingFailureString = "Locales causing failure:\r\n";
            foreach (CultureInfo locale in localesCausingFailure) {
                localesCausingFailureString +=
                    "    " + locale.EnglishName + ", " + locale.NativeName +
                    " [" + locale.Name + "]\r\n";
                try {
                    string scriptsInLocale =
                        NationalLanguageSupportUtilities.GetLocaleScripts(
                                locale.Name);
                    localesCausingFailureString +=
                        "        (" + scriptsInLocale + ")\r\n";
                } catch (System.Exception) {
                }
            }


            // Shows the five sections in a fixed order, separated by blank lines.
            new TextBoxWindow(
                    "Locales in Output",
                    "Locales used in Output:",
                        scriptsInOutput + "\r\n" +
                        localesContainingAllTheseScriptsString + "\r\n" +
                        additionalLocalesContainingAnyOfTheseScriptsString + "\r\n" +
                        scriptsNotInAnyLocaleString + "\r\n" +
                        localesCausingFailureString,
                    false, false);
        }
        /// <summary>
        /// Prefixes the pipeline string with a program name and "gui" so it can be pasted into a
        /// shell. The rest is the same string that FromCommandLine reads.
        /// </summary>
        private void ToCommandLineMenuItemPressed(object sender, EventArgs e) {
            new TextBoxWindow("Command Line",
                "Command Line: ",
                "encodeomatic.exe gui " + ToCommandLine(),
                false, true);
        }
        /// <summary>
        /// Builds the reverse chain by walking the user pipes from PipeCount() - 3 down to 1 and
        /// inverting each one. If any pipe is not IInvertible, the pipeline is left unchanged. The
        /// message box is shown once for every such pipe.
        /// </summary>
        private void InvertMenuItemPressed(object sender, EventArgs e) {
            ArrayList pipes = new ArrayList();
            bool bCouldInvertAll = true;
            // The output text is read before the pipeline is rebuilt. It becomes the new input, so
            // the inverted chain should turn it back into the old input.
            string outputString = mOutput.GetText();
            for (int i = mControlPanel.PipeCount() - 3; 0 < i; i--) {
                if (mControlPanel.GetPipe(i) is IInvertible) {
                    pipes.Add(((IInvertible)mControlPanel.GetPipe(i)).Invert());
                } else {
                    bCouldInvertAll = false;
                    MessageBox.Show("One or more of the encodings isn't invertible.");
                }
            }
            if (bCouldInvertAll) {
                // The output selection is saved before the pipes change and is then applied to the
                // input as the same offsets.
                int selectionStart = mOutput.SelectionStart,
                    selectionLength = mOutput.SelectionLength;
                while (3 < mControlPanel.PipeCount()) {
                    mControlPanel.RemovePipe(1);
                }
                foreach (object pipe in pipes) {
                    mControlPanel.AddPipe(mControlPanel.PipeCount() - 2,
                                          new PipePanel(pipe, mControlPanel),
                        true);
                }
                mInput.SetText(outputString);
                mInput.SelectionStart = selectionStart;
                mInput.SelectionLength = selectionLength;
                mInput.Focus();
            }
        }

        /// <summary>
        /// Any change to the favorites list rewrites the settings file at once. That includes the
        /// Last Session update made on close, if those calls raise ListChanged.
        /// </summary>
        private void FavoritesChanged(object o, EventArgs e) {
            try {
                SaveSettings();
            } catch (System.Exception ex) {
                MessageBox.Show("Save failed: " + ex);
            }
        }

        /// <summary>
        /// Removes the old entry before adding the current pipeline, so only one "Last Session"
        /// favorite is kept.
        /// </summary>
        private void UpdateLastSessionFavorite() {
            Favorites.GetList().RemoveFavorite("Last Session");
            Favorites.GetList().AddFavorite("Last Session", ToCommandLine());
        }

        private void OnFormClosing(object o, System.ComponentModel.CancelEventArgs e) {
            UpdateLastSessionFavorite();
        }

        /// <summary>
        /// Keeps the control panel exactly as tall as its contents and stops the splitter from
        /// shrinking it below that, as pipes are added or removed.
        /// </summary>
        private void ControlPanelChanged(object o, EventArgs e) {
            mControlPanel.Height = mControlPanel.GetMinimumHeight();
            mControlSplitter.MinSize = mControlPanel.GetMinimumHeight();
        }

        /// <summary>
        /// Splits the client area in half on every resize. Setting the splitter's MinSize and
        /// MinExtra to the same half width keeps the divider near the middle.
        /// </summary>
        private void WindowSizeChanged(object sender, EventArgs e) {
            mOutput.Width = mTextSplitter.MinExtra =
                mTextSplitter.MinSize = mInput.Width = this.ClientSize.Width / 2;
        }

        /// <summary>
        /// Carries the input selection forward through every pipe, from index 0 upward, to find the
        /// matching output range. The same flow runs in reverse in OutputSelectionChanged.
        /// </summary>
        private void InputSelectionChanged(object o, System.EventArgs e) {
            if(!mUpdatingSelection) {
                mUpdatingSelection = true;
                int start = mInput.SelectionStart,
                    length = mInput.SelectionLength,
                    j = 0;
                System.Console.WriteLine("Input Selection Changed:");
                System.Console.WriteLine("  Start: [" + start + ", " +
                        (start + length) + "] (" + length +
                        ")");
                try {
                    // Each pipe maps the last selected index, start + length - 1, with the flag
                    // true and the first index with the flag false. Length becomes newEnd - start
                    // for the next pipe. For start 5 and length 3, index 7 and index 5 are passed
                    // to the first pipe. AddPipePanel entries are skipped; any other entry must be
                    // an IPipeTranslate or the cast throws.
                    for (j = 0; j < mControlPanel.PipeCount(); j++) {
                        if (mControlPanel.GetPipe(j) is AddPipePanel) {
                            continue;
                        }

                        IPipeTranslate pipeTranslate =
                            (IPipeTranslate)mControlPanel.GetPipe(j);
                        int newEnd =
                            pipeTranslate.TranslateInputByteIndexToOutputByteIndex(
                                    start + length - 1, true);
                        start =
                            pipeTranslate.TranslateInputByteIndexToOutputByteIndex(
                                    start, false);
                        length = newEnd - start;

                        string pipeName = "";
                        if(pipeTranslate is ICreated) {
                            pipeName = ((ICreated)pipeTranslate).GetFactory().GetName() + ": ";
                        }
                        System.Console.WriteLine("  " + pipeName + "[" + start +
                                ", " + newEnd + "] (" +
                                length + ")"
                            );
                    }
                    System.Console.WriteLine("  End: [" + start + ", " +
                            (start + length) + "] (" +
                            length + ")");
                    // An empty input selection clears the output selection instead of placing a
                    // caret at the translated start.
                    if(0 < mInput.SelectionLength) {
                        mOutput.SelectionStart = start;
                        mOutput.SelectionLength = length;
                    } else {
                        mOutput.SelectionLength = 0;
                    }
                }
                catch (System.Exception) {
                }
                mUpdatingSelection = false;
            }
        }

        /// <summary>
        /// Mirror of InputSelectionChanged. It walks the pipes from the last index down to 0 and
        /// uses the output-to-input translation, so the output's range maps back onto the input.
        /// </summary>
        private void OutputSelectionChanged(object o, System.EventArgs e) {
            if(!mUpdatingSelection) {
                mUpdatingSelection = true;
                int start = mOutput.SelectionStart,
                    length = mOutput.SelectionLength,
                    j = 0;
                System.Console.WriteLine("Output Selection Changed:");
                System.Console.WriteLine("  Start: [" + start + ", " +
                        (start + length) + "] (" + length +
                        ")");
                try {
                    for (j = mControlPanel.PipeCount() - 1; j >= 0; j--) {
                        if (mControlPanel.GetPipe(j) is AddPipePanel) {
                            continue;
                        }

                        IPipeTranslate pipeTranslate =
                            (IPipeTranslate)mControlPanel.GetPipe(j);
                        int newEnd =
                            pipeTranslate.TranslateOutputByteIndexToInputByteIndex(
                                    start + length - 1, true);
                        start =
                            pipeTranslate.TranslateOutputByteIndexToInputByteIndex(
                                    start, false);
                        length = newEnd - start;

                        string pipeName = "";
                        if(pipeTranslate is ICreated) {
                            pipeName = ((ICreated)pipeTranslate).GetFactory().GetName() + ": ";
                        }
                        System.Console.WriteLine(
                            "  " + pipeName + "[" + start + ", " + newEnd +
                            "] (" + length + ")"
                            );
                    }
                    System.Console.WriteLine("  End: [" + start + ", " +
                            (start + length) + "] (" +
                            length + ")");
                    // An empty output selection clears the input selection.
                    if(0 < mOutput.SelectionLength) {
                        mInput.SelectionStart = start;
                        mInput.SelectionLength = length;
                    } else {
                        mInput.SelectionLength = 0;
                    }
                }
                catch (System.Exception) {
                }
                mUpdatingSelection = false;
            }
        }
        #endregion
        #region Fields
        /// <summary>
        /// Holds the ordered pipe entries. Index 0 and the last two entries stay fixed, and the
        /// user's pipes sit between them.
        /// </summary>
        private ControlPanel mControlPanel;
        private Splitter mControlSplitter;
        private InputPanel mInput;
        private OutputPanel mOutput;
        private Splitter mTextSplitter;
        /// <summary>
        /// Keeps a reference to the most recently opened code page list window. Each menu click
        /// creates a new one and replaces it.
        /// </summary>
        private ListCodePagesWindow mListCodePagesWindow;
        #endregion
    }
}
