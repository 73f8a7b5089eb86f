using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Xunit;

namespace Livewire318.Tests
{
    public class StartTests
    {
        /// <summary>
        /// WPF resolves App.xaml's StartupUri against the application's root (pack://application:,,,/),
        /// so it must name the main window's page as the build compiled it into Livewire318.g.resources.
        /// </summary>
        [Fact]
        public void StartupUriNamesTheCompiledMainWindow()
        {
            string appXaml = Path.Combine(TestsFolder(), "..", "..", "Livewire318", "src", "App.xaml");
            string startupUri = (string)XDocument.Load(appXaml).Root.Attribute("StartupUri");

            using Stream stream = typeof(Livewire318.Models.Detector).Assembly.GetManifestResourceStream("Livewire318.g.resources");
            using ResourceReader reader = new ResourceReader(stream);
            string[] names = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToArray();

            string baml = Path.ChangeExtension(startupUri, ".baml").ToLowerInvariant();
            Assert.Equal("src/views/windowmain.baml", baml);
            Assert.Contains(baml, names);
        }

        static string TestsFolder([CallerFilePath] string thisFile = "") => Path.GetDirectoryName(thisFile);
    }
}
