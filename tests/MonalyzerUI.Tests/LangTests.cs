/*
 * Checks that the language resources cover every key the program uses and that the built
 * executable embeds its resource files. Src finds the src folder, and Anahtarlar reads one
 * language's resx key names. The first test collects the keys used by the source files and the
 * register maps. It requires each of those keys in both languages and requires both languages to
 * hold the same keys. The second test reads resource names from the built executable's metadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace MonalyzerUI.Tests
{
    /// <summary>
    /// The lang resources against the keys the program's code and register maps look up.
    /// </summary>
    public class LangTests
    {
        /// <summary>
        /// Climbs parent folders from the test's base directory until it finds one that holds
        /// src/MainWindow.xaml.cs, then returns that folder's src path.
        /// </summary>
        static string Src()
        {
            DirectoryInfo klasor = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(klasor.FullName, "src", "MainWindow.xaml.cs")))
                klasor = klasor.Parent;
            return Path.Combine(klasor.FullName, "src");
        }

        static HashSet<string> Anahtarlar(string dil)
        {
            // Only entries with a non-blank value count, so a key left empty in one language is
            // treated as missing there. A missing value element casts to null, which
            // IsNullOrWhiteSpace also rejects.
            return new HashSet<string>(XDocument.Load(Path.Combine(Src(), "lang", dil + ".resx")).Root.Elements("data")
                .Where(d => !string.IsNullOrWhiteSpace((string)d.Element("value"))).Select(d => (string)d.Attribute("name")));
        }

        [Fact]
        public void BothLanguagesHoldEveryKeyTheCodeAndTheMapsUse()
        {
            SortedSet<string> kullanilan = new SortedSet<string>();
            // rm.GetString("key", ci) in the windows, Metin("key") and the exception codes' keys in KleaRWD.
            Regex kod = new Regex(@"(?:GetString|Metin)\(""(\w+)""|\{ \d+, ""(\w+)"" \}");
            foreach (string dosya in Directory.GetFiles(Src(), "*.cs"))
                foreach (Match m in kod.Matches(File.ReadAllText(dosya)))
                    kullanilan.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
            // In every kaynak_*.xml map, the values of Register, Grup and Combo0, Combo1 and so on
            // elements are keys too; empty ones are skipped.
            foreach (string harita in Directory.GetFiles(Path.Combine(Src(), "Resources"), "kaynak_*.xml"))
                foreach (XElement oge in XDocument.Load(harita).Descendants("record").Elements())
                    if ((oge.Name == "Register" || oge.Name == "Grup" || Regex.IsMatch(oge.Name.LocalName, @"^Combo\d+$")) && oge.Value != "")
                        kullanilan.Add(oge.Value);
            // Makes sure the scans actually found keys, since an empty set would pass both Except
            // checks below.
            Assert.True(kullanilan.Count > 200);

            HashSet<string> en = Anahtarlar("en"), tr = Anahtarlar("tr");
            Assert.Empty(kullanilan.Except(en));
            Assert.Empty(kullanilan.Except(tr));
            // SetEquals also catches keys that only one file holds and no code uses, which the two
            // Except checks above cannot see.
            Assert.True(en.SetEquals(tr), "en and tr hold different keys");
        }

        [Fact]
        public void TheBuiltProgramHoldsTheResourcesItsResourceManagersLoad()
        {
            // The program the solution built beside this test, in the same configuration.
            string yapilandirma = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            // The base directory's parent is the configuration folder, for example Release for a
            // base directory of bin/Release/net48, giving src/bin/Release/net48/MonalyzerUI.exe.
            using (PEReader pe = new PEReader(File.OpenRead(Path.Combine(Src(), "bin", yapilandirma, "net48", "MonalyzerUI.exe"))))
            {
                MetadataReader md = pe.GetMetadataReader();
                // Collects the names of the manifest resources from the file's metadata without
                // loading the assembly.
                HashSet<string> adlar = new HashSet<string>(md.ManifestResources.Select(h => md.GetString(md.GetManifestResource(h).Name)));
                // Subset lets the executable hold other resources as well; only these three are
                // required.
                Assert.Subset(adlar, new HashSet<string> { "MonalyzerUI.lang.en.resources", "MonalyzerUI.lang.tr.resources", "MonalyzerUI.Properties.Resources.resources" });
            }
        }
    }
}
