/*
 * Runs the program end to end: each test writes a CSV with a header and rows, plus empty .wav
 * files under a fresh temp folder, then calls Run with arguments. The tests check the captured
 * console text and which file names exist afterwards. Run swaps Console.Out and Console.In only
 * for the call and restores them in a finally block, so a throwing Main still leaves the console
 * usable. Dispose removes the whole temp tree, and xUnit builds a new instance for each test.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace MiriVan.Tests
{
    //Runs Program's own Main as the program runs it, on a temp folder that each test writes.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// In the tests the fourth column holds the file stem and the seventh the title, so row
        /// 1,A,1,12345_SFX01,1,0:02,Door Slam expects Door Slam_12345_SFX01.wav.
        /// </summary>
        private const string Header = "Id,Album,Disc,File,Track,Length,Title\n";
        /// <summary>
        /// The field initializer runs once per test instance, so no two tests share a folder.
        /// </summary>
        private string root = Directory.CreateTempSubdirectory("mirivan").FullName;

        public void Dispose()
        {
            // Recursive delete also removes subfolders such as lib/sub and every renamed file.
            Directory.Delete(root, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(root, name);
            // Names like lib/sub/x.wav need their parent folders made before the write.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static string Run(params string[] args)
        {
            TextWriter oldOut = Console.Out;
            TextReader oldIn = Console.In;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            //Closed input, so the closing ReadLine returns at once.
            Console.SetIn(new StringReader(""));
            try
            {
                // Main takes a string array, so the whole args array is passed as the single
                // element of the object array.
                Assembly.Load("MiriVan").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
            }
            return output.ToString();
        }

        [Fact]
        public void RenamesFilesByCodeInTheirOwnFolders()
        {
            // The quoted "Boom, Big" keeps its comma as one field, and the test expects the comma
            // in the new file name.
            string csv = Write("list.csv", Header + "1,A,1,12345_SFX01,1,0:02,Door Slam\n2,A,1,23456_SFX02,2,0:03,\"Boom, Big\"\n");
            Write("lib/12345_SFX01.wav", "");
            Write("lib/sub/23456_SFX02.wav", "");

            string output = Run(csv, Path.Combine(root, "lib"));

            Assert.Contains("Stored 2 of 2 records.", output);
            Assert.Contains("Got 2 files.", output);
            Assert.Contains("Success: 2, Failed: 0.", output);
            Assert.True(File.Exists(Path.Combine(root, "lib", "Door Slam_12345_SFX01.wav")));
            Assert.True(File.Exists(Path.Combine(root, "lib", "sub", "Boom, Big_23456_SFX02.wav")));
        }

        [Fact]
        public void TellsWhatIsWrongWithTheCallAndRenamesNothing()
        {
            string csv = Write("list.csv", Header + "1,A,1,12345_SFX01,1,0:02,Door Slam\n");
            string file = Write("lib/12345_SFX01.wav", "");
            string lib = Path.Combine(root, "lib");
            string missing = Path.Combine(root, "missing");

            Assert.Contains("Usage: MiriVan.exe [CSV File] [Top Level Directory]", Run(csv, lib, "extra"));
            // Removing carriage returns lets the expected \n match console output written with
            // Windows line endings.
            Assert.Contains("The CSV file specified does not exist:\n" + missing, Run(missing, lib).Replace("\r", ""));
            Assert.Contains("The directory specified does not exist:\n" + missing, Run(csv, missing).Replace("\r", ""));
            // None of the three failed calls may have renamed the file.
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void FirstRowForACodeWinsAndShortRowsAreCountedButNotStored()
        {
            // Two rows share 12345_SFX01, and the two-field row short,row is counted in the total
            // of 3 but not stored. The rename must use the first title, Door Slam, not Later.
            string csv = Write("list.csv", Header + "1,A,1,12345_SFX01,1,0:02,Door Slam\n2,A,1,12345_SFX01,2,0:03,Later\nshort,row\n");
            Write("lib/12345_SFX01.wav", "");

            string output = Run(csv, Path.Combine(root, "lib"));

            Assert.Contains("Stored 1 of 3 records.", output);
            Assert.True(File.Exists(Path.Combine(root, "lib", "Door Slam_12345_SFX01.wav")));
        }

        [Fact]
        public void RenamesOnlyExactStemsSoASecondRunRenamesNothing()
        {
            // The file ABCDE_SFX02.wav differs from the row's abcde only in case, and the test
            // expects it and 1234_SFX03.wav to keep their names.
            string csv = Write("list.csv", Header + "1,A,1,12345_SFX01,1,0:02,Door Slam\n2,A,1,abcde_SFX02,2,0:03,Case\n3,A,1,1234_SFX03,3,0:04,Short\n");
            Write("lib/12345_SFX01.wav", "");
            Write("lib/ABCDE_SFX02.wav", "");
            Write("lib/1234_SFX03.wav", "");
            string lib = Path.Combine(root, "lib");

            Assert.Contains("Got 2 files.", Run(csv, lib));
            string second = Run(csv, lib);

            Assert.Contains("Got 1 files.", second);
            Assert.Contains("Success: 0, Failed: 0.", second);
            // Three files after two runs means nothing was lost or renamed twice.
            Assert.Equal(3, Directory.GetFiles(lib).Length);
            Assert.True(File.Exists(Path.Combine(lib, "Door Slam_12345_SFX01.wav")));
            Assert.True(File.Exists(Path.Combine(lib, "ABCDE_SFX02.wav")));
            Assert.True(File.Exists(Path.Combine(lib, "1234_SFX03.wav")));
        }

        [Fact]
        public void FailedMoveIsCountedAndTheNextFileStillRenames()
        {
            string csv = Write("list.csv", Header + "1,A,1,12345_SFX01,1,0:02,Door Slam\n2,A,1,23456_SFX02,2,0:03,Boom\n");
            Write("lib/12345_SFX01.wav", "");
            // The target name already exists, so moving 12345_SFX01.wav must fail and leave it in
            // place.
            Write("lib/Door Slam_12345_SFX01.wav", "");
            //Subfolders are searched after their parent, so this file comes after the failing one.
            Write("lib/sub/23456_SFX02.wav", "");

            string output = Run(csv, Path.Combine(root, "lib"));

            Assert.Contains("Success: 1, Failed: 1.", output);
            Assert.True(File.Exists(Path.Combine(root, "lib", "12345_SFX01.wav")));
            Assert.True(File.Exists(Path.Combine(root, "lib", "sub", "Boom_23456_SFX02.wav")));
        }
    }
}
