/*
 * Checks the process-wide favorites list. Saving then loading round-trips byte for byte, loading
 * bad data throws and leaves the list alone, and a favorite pipe runs a named chain through the
 * debug prompt. The constructor and Dispose reload the defaults around each test so added
 * favorites don't carry over. The favorite factory is registered only for the tests that need it
 * and removed afterwards. The last test points the settings folder at a temporary directory to
 * check that starting the window writes settings and restores the last session.
 */
using System;
using System.IO;
using Xunit;

namespace EncodeOMatic.Tests
{
    /// <summary>Favorites is one list for the whole process, so each test starts and ends on the defaults.</summary>
    public class FavoritesTests : IDisposable
    {
        public FavoritesTests() { Favorites.GetList().LoadDefaults(); }

        public void Dispose() { Favorites.GetList().LoadDefaults(); }

        static byte[] Saved()
        {
            MemoryStream stream = new MemoryStream();
            // Saves into memory so two states of the list can be compared byte for byte.
            Favorites.GetList().Save(stream);
            return stream.ToArray();
        }

        [Fact]
        public void SaveThenLoadGivesTheSameFavorites()
        {
            Favorites.GetList().AddFavorite("hex", "[ hexencode ]");
            // The non-ASCII name checks that names survive the save.
            Favorites.GetList().AddFavorite("ünï", "[ reverse hexencode ]");
            byte[] saved = Saved();
            // Resetting before the load shows that the restored entries come from the saved bytes.
            Favorites.GetList().LoadDefaults();

            Favorites.GetList().Load(new MemoryStream(saved));

            Assert.Equal("[ reverse hexencode ]", Favorites.GetList().GetFavorite("ünï").Data);
            // Saving again after the load must give identical bytes.
            Assert.Equal(saved, Saved());
        }

        [Theory]
        [InlineData(new byte[] { 3, 0, 0, 0, 4, 0x68 })]      // ends inside the first name
        [InlineData(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 1 })] // negative count, then bytes left over
        public void LoadOfGarbageThrowsAndKeepsTheList(byte[] garbage)
        {
            // A known entry lets the test see that a failed load leaves the list as it was.
            Favorites.GetList().AddFavorite("hex", "[ hexencode ]");
            byte[] before = Saved();

            Assert.ThrowsAny<Exception>(() => Favorites.GetList().Load(new MemoryStream(garbage)));

            Assert.Equal(before, Saved());
        }

        /// <summary>Registers the factory as Window.LoadDefaultsSettings does, for the test only.</summary>
        static string RunWithFavoriteFactory(params string[] lines)
        {
            // A new factory is added for each run, and the finally block removes it, so the shared
            // factory list ends as it began.
            FavoritePipeFactory factory = new FavoritePipeFactory();
            PipeFactoryList.GetList().AddPipeFactory(factory);
            try { return DebugPromptTests.RunPrompt(lines); }
            finally { PipeFactoryList.GetList().RemovePipeFactory(factory); }
        }

        [Fact]
        public void FavoritePipeRunsTheFavoritesChain()
        {
            Favorites.GetList().AddFavorite("hex", "[ hexencode ]");

            string output = RunWithFavoriteFactory("setpipe", "[ favorite { name = hex } ]", "setinput", "AB", "listpipe");

            Assert.Contains("41 42", output);
            Assert.Contains("[ favorite { name = hex } ]", output);
        }

        [Fact]
        public void FavoriteNamingItselfReadsItAsAnEmptyChain()
        {
            // The favorite names itself; read inside itself it counts as an empty chain, so only
            // hexencode acts on the input.
            Favorites.GetList().AddFavorite("loop", "[ favorite { name = loop } hexencode ]");

            string output = RunWithFavoriteFactory("setpipe", "[ favorite { name = loop } ]", "setinput", "AB");

            Assert.Contains("41 42", output);
        }

        [Fact]
        public void UnknownFavoriteNameIsASyntaxError()
        {
            string output = RunWithFavoriteFactory("setpipe", "[ favorite { name = nothere } ]");

            // The exception's type name appears in the printed output.
            Assert.Contains("ConfigurableSyntaxException", output);
        }

        [Fact]
        public void WindowStartWritesTheSettingsAndRestoresTheLastSession()
        {
            // A random folder under the temp path keeps this test's settings file apart from
            // anything else.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // The window finds its settings folder through XDG_DATA_HOME, as the file check below
            // shows.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            try
            {
                Window.Initialize();
                Assert.True(File.Exists(Path.Combine(dir, "encodeomaticdotnet.configuration")));

                // Removing first makes Last Session hold exactly the chain added next.
                Favorites.GetList().RemoveFavorite("Last Session");
                Favorites.GetList().AddFavorite("Last Session", "[ favorite ]");
                Window.SaveSettings();
                Favorites.GetList().LoadDefaults();
                // The first Initialize registered a favorite factory; removing it lets the second
                // start from the same factory list.
                PipeFactoryList.GetList().RemovePipeFactory(PipeFactoryList.GetList().GetFactory("favorite"));
                Window.Initialize();
                using (Window window = new Window())
                    Assert.Equal("[ favorite ]", window.ToCommandLine());
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
                // Initialize leaves a favorite factory registered, so it is removed to restore the
                // shared list for later tests.
                PipeFactoryList.GetList().RemovePipeFactory(PipeFactoryList.GetList().GetFactory("favorite"));
                Directory.Delete(dir, true);
            }
        }
    }
}
