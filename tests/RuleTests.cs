/*
 * Checks the program's internal rules in-process: Options.Parse, Placement's read and save of
 * window.json, HostForm.JsonString and Program.MutexName. Private static members are reached by
 * reflection through Call, so a renamed member or changed parameter list fails the test when it
 * runs, not when it builds.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Xunit;

namespace PeriBoyHost.Tests
{
    // The rules the jobs rest on, in-process on the program's own classes.
    public class RuleTests
    {
        static object Call(Type type, string method, params object[] args)
        {
            // Only non-public static methods are found; a public or instance method gives null
            // here, and the test then fails with a NullReferenceException.
            return type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void OptionsTakeOnlyAbsoluteWebUrlsAndMakeTheDataFolderAbsolute()
        {
            Assert.Null(Options.Parse(new[] { "--data", "d", "--url" }));
            // A relative address is refused, and so is a file: address, so only absolute web
            // addresses pass.
            Assert.Null(Options.Parse(new[] { "--url", "printers/home", "--data", "d" }));
            Assert.Null(Options.Parse(new[] { "--url", "file:///tmp/home.html", "--data", "d" }));
            Options o = Options.Parse(new[] { "--url", "https://127.0.0.1:81/", "--data", "d", "--dev" });
            Assert.Equal(Path.GetFullPath("d"), o.DataDir);
            Assert.True(o.Dev);
        }

        // window.json is read by pattern: what Save writes reads back, keys in any order and negative numbers
        // are taken, and a missing key or a rectangle under 200x150 gives nothing (so the default).
        [Fact]
        public void PlacementFileIsReadByPattern()
        {
            string file = Path.GetTempFileName();
            Func<string, Placement> read = text =>
            {
                // Null skips the write, so the first read gets back exactly what Save wrote.
                if (text != null) File.WriteAllText(file, text);
                return (Placement)Call(typeof(Placement), "Read", file);
            };
            new Placement { Bounds = new Rectangle(-1500, -20, 1000, 700), Maximized = true }.Save(file);
            Placement p = read(null);
            Assert.Equal(new Rectangle(-1500, -20, 1000, 700), p.Bounds);
            Assert.True(p.Maximized);
            // Keys out of order and spread over lines are read, and 200x150 is the smallest size
            // that is kept.
            p = read("{\"max\":false,\"h\":150,\n \"w\" : 200, \"y\": 5, \"x\": -7}");
            Assert.Equal(new Rectangle(-7, 5, 200, 150), p.Bounds);
            Assert.False(p.Maximized);
            Assert.Null(read("{\"x\": 1, \"y\": 2, \"w\": 1000}"));
            Assert.Null(read("{\"x\": 1, \"y\": 2, \"w\": 199, \"h\": 700}"));
            Assert.Null(read("{\"x\": 1, \"y\": 2, \"w\": 1000, \"h\": 149}"));
            File.Delete(file);
        }

        [Fact]
        public void JsonStringEscapesQuoteBackslashAndControlCharactersOnly()
        {
            Assert.Equal("\"a\\\"b\\\\c\\u000a\\u001f é/<>'\"", Call(typeof(HostForm), "JsonString", "a\"b\\c\n\u001f é/<>'"));
            // The explicit array passes a single null argument; a bare null would reach params as
            // a null array.
            Assert.Equal("\"\"", Call(typeof(HostForm), "JsonString", new object[] { null }));
        }

        [Fact]
        public void MutexNameIsOnePerDataFolderWhateverItsCase()
        {
            Func<string, string> name = dir => (string)Call(typeof(Program), "MutexName", dir);
            Assert.Equal(name("/srv/PeriBoy/Data"), name("/srv/periboy/data"));
            Assert.NotEqual(name("/srv/periboy/data"), name("/srv/periboy/data2"));
            // The folder is reduced to a name with 16 uppercase hex digits.
            Assert.Matches(@"^Local\\PeriBoy\.Host\.[0-9A-F]{16}$", name("/srv/periboy/data"));
        }
    }
}
