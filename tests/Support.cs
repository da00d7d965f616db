/*
 * Provides helpers shared by the console and window tests. ConsoleFolder copies the built console
 * and library into a fresh temporary folder, optionally seeds both list files from one data file,
 * runs the console there under mono, and deletes the folder on dispose. NasStub starts the Python
 * stub server and blocks until it reports ready. Tests run one at a time because they share the
 * stub's addresses and the list files.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZENRATEC.Tests
{
    /// <summary>A folder holding a copy of the built console, so that each test has list files of its own.</summary>
    public sealed class ConsoleFolder : IDisposable
    {
        public static readonly string Built = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The GUID in "N" format, 32 hex digits without dashes, gives each instance a folder of
        /// its own.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "nas-test-" + Guid.NewGuid().ToString("N"));

        public ConsoleFolder(bool seeded = false)
        {
            Directory.CreateDirectory(Dir);
            foreach (var file in new[] { "ZENRATEC_NAS_register_Console.exe", "ZENRATECNASInfo.dll" })
                File.Copy(Path.Combine(Built, file), Path.Combine(Dir, file));
            if (seeded)
            {
                // written by the console's own "a" against the stand-in NAS: TSNAS at 127.0.0.11, ESNAS at 127.0.0.21
                foreach (var name in new[] { "NASInfoListAll.xml", "NASInfoList.xml" })
                    File.Copy(Path.Combine(Built, "data", "NASInfoList.xml"), Path.Combine(Dir, name));
            }
        }

        public string ListAll => Read("NASInfoListAll.xml");
        public string List => Read("NASInfoList.xml");

        string Read(string name)
        {
            string path = Path.Combine(Dir, name);
            // A missing list file reads as empty, so tests can assert on it before the console has
            // written it.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public string Run(params string[] args)
        {
            // Arguments are joined with spaces and not quoted, so an argument that contains a
            // space reaches the console as two.
            var info = new ProcessStartInfo("mono", "ZENRATEC_NAS_register_Console.exe " + string.Join(" ", args))
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // MONO_IOMAP=all makes Mono match file paths without regard to case.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["NAS_DISCOVERY_ADDRESS"] = "127.255.255.255";
            using (var process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full pipe buffer cannot block
                // the child and hang both processes.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>Starts the stand-in NAS of stubs/ and stops it again.</summary>
    public sealed class NasStub : IDisposable
    {
        readonly Process process;

        public NasStub()
        {
            string dir = ConsoleFolder.Built;
            // Climbs up from the build folder, one parent at a time, until it finds
            // stubs/nas_stub.py.
            while (!File.Exists(Path.Combine(dir, "stubs", "nas_stub.py")))
                dir = Path.GetDirectoryName(dir);
            var info = new ProcessStartInfo("python3", "nas_stub.py")
            {
                WorkingDirectory = Path.Combine(dir, "stubs"),
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            process = Process.Start(info);
            // Waiting for the stub's first line ensures that no test request is sent before the
            // stub is ready.
            Assert.Equal("ready", process.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
