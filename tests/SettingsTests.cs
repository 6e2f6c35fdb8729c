/*
 * Round-trip tests for Settings. Each test gets a fresh store name built from a new GUID. Load
 * reads the data back through a second Settings built from the last part of RootPath and returns
 * the values in a fixed order. The tests cover saving every field, the defaults when nothing is
 * saved, and a password whose stored text has been altered.
 */
using System;
using System.IO;
using Quicker;
using Xunit;

// MonoのProtectedDataは最初の呼び出しで鍵を作るので、テストを並行に動かさない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class SettingsTests
    {
        internal static Settings Create()
        {
            // Format "N" gives 32 hex digits without hyphens.
            return new Settings("QuickerTest" + Guid.NewGuid().ToString("N"));
        }

        internal static object[] Load(Settings saved)
        {
            // A new instance makes load read from disk rather than reuse the saved object.
            var s = new Settings(Path.GetFileName(saved.RootPath));
            s.load();
            return new object[] { s.Key, s.Shift, s.Ctrl, s.Alt, s.Grayback, s.Acount, s.Password };
        }

        [Fact]
        public void SaveThenLoadGivesBackEveryValueAndProtectsPassword()
        {
            var s = Create();
            s.Key = "F5";
            s.Ctrl = s.Alt = s.Grayback = true;
            s.Acount = "quicker";
            s.Password = "ひみつpass";
            s.save();
            Assert.Equal(new object[] { "F5", false, true, true, true, "quicker", "ひみつpass" }, Load(s));
            // The stored account file must not hold the password as plain text.
            Assert.DoesNotContain("ひみつpass", File.ReadAllText(Path.Combine(s.RootPath, s.AcountFile)));
        }

        [Fact]
        public void LoadWithoutFilesGivesDefaults()
        {
            // Defaults: key Q with Shift and Ctrl, no Alt or gray backdrop, and a null account and
            // password.
            Assert.Equal(new object[] { "Q", true, true, false, false, null, null }, Load(Create()));
        }

        [Fact]
        public void DamagedPasswordLoadsAsEmpty()
        {
            var s = Create();
            s.Key = "Q";
            s.Acount = "quicker";
            s.Password = "secret";
            s.save();
            string path = Path.Combine(s.RootPath, s.AcountFile);
            string xml = File.ReadAllText(path);
            // Skips 20 characters from the start of the tag, 10 for "<Password>" and 10 into the
            // stored value; the next line then swaps that one character between A and B, so it
            // always changes.
            int i = xml.IndexOf("<Password>") + 20;
            File.WriteAllText(path, xml.Substring(0, i) + (xml[i] == 'A' ? 'B' : 'A') + xml.Substring(i + 1));
            object[] loaded = Load(s);
            Assert.Equal(new object[] { "quicker", "" }, new[] { loaded[5], loaded[6] });
        }
    }
}
