using System;
using System.Collections.Generic;
using System.IO;
using LumenWorks.Framework.IO.Csv;

namespace MiriVan
{
    /// <summary>
    /// Console tool that renames files by looking up their code in a CSV.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            //Some error checking real quick.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: MiriVan.exe [CSV File] [Top Level Directory]");
                Console.WriteLine();
                Console.WriteLine("Here's the deal:  The CSV file must have the original file name");
                Console.WriteLine("in the 4th column.  It must have the track name in the 7th col.");
                Console.WriteLine("It will only rename files that match the file name field (w/o");
                Console.WriteLine("the extension.  So it can be re-run over the same directory");
                Console.WriteLine("structure more than once.");
                return;
            }
            if (!File.Exists(args[0]))
            {
                Console.WriteLine("The CSV file specified does not exist:");
                Console.WriteLine(args[0]);
                return;
            }
            if (!Directory.Exists(args[1]))
            {
                Console.WriteLine("The directory specified does not exist:");
                Console.WriteLine(args[1]);
                return;
            }

            //We've already done all the "checking" of the CSV file basically, so now let's use it.
            Console.Write("Reading CSV File...");
            StreamReader sr = new StreamReader(args[0]);
            // The true argument makes the first row a header, so it is never counted as a record.
            CsvReader csv = new CsvReader(sr, true);
            Dictionary<string, string> fileNames = new Dictionary<string, string>();
            try
            {
                csv.GetFieldHeaders();  //We'll just be safe, it'll fail sometimes.
            }
            catch (Exception)
            {
            }
            int recordCount = 0;
            while (csv.ReadNextRecord())    //Go record by record, extracting what we need
            {
                recordCount++;  //Count the records
                // The first row seen for a code wins. Later duplicates are dropped, and rows with
                // fewer than seven fields are counted but not stored.
                if (csv.FieldCount >= 7 && !fileNames.ContainsKey(csv[3]))    //Ensure we have all fields
                {
                    fileNames.Add(csv[3], csv[6]);  //Add the original filename and track name to our list
                }
            }
            sr.Close();
            Console.WriteLine(" DONE! (Stored {0} of {1} records.)", fileNames.Count, recordCount);

            //We're ready to take on the files.
            int successCount = 0;
            int failureCount = 0;
            Console.Write("Getting files...");
            // The pattern needs exactly five characters before "_SFX", so a renamed file (title +
            // "_" + code) can still match, say with a title like "Abcde_SFX". Even then its
            // stem is no longer a key in the map, so a second run skips it.
            string[] fileList = Directory.GetFiles(args[1], "?????_SFX*", SearchOption.AllDirectories);
            Console.WriteLine("DONE! (Got {0} files.)\r\nRenaming files...", fileList.Length);
            for (int i = 0; i < fileList.Length; i++)
            {
                string oldFileName = Path.GetFileNameWithoutExtension(fileList[i]);
                // Lookup uses the Dictionary's default comparer, so a stem must match the CSV
                // field exactly, case included.
                if (fileNames.ContainsKey(oldFileName))
                {
                    // Example: "C:\lib\12345_SFX01.wav" with title "Door Slam" becomes
                    // "C:\lib\Door Slam_12345_SFX01.wav". The title is used as it stands, so
                    // characters that are invalid in a file name make the move throw.
                    string newFileName = Path.GetDirectoryName(fileList[i]) + Path.DirectorySeparatorChar + fileNames[oldFileName] + "_" + oldFileName + Path.GetExtension(fileList[i]);
                    try
                    {
                        // File.Move throws if the target already exists. That failure is counted
                        // and the loop goes on to the next file.
                        File.Move(fileList[i], newFileName);
                        successCount++;
                    }
                    catch (IOException ioEx)
                    {
                        Console.WriteLine("IOException moving file ( " + fileList[i] + " ) to ( " + newFileName + " ):\r\n" + ioEx.Message);
                        failureCount++;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception moving file ( " + fileList[i] + " ) to ( " + newFileName + " ):\r\n" + ex.Message);
                        failureCount++;
                    }
                }
            }
            Console.WriteLine(" DONE! (Success: {0}, Failed: {1}.)", successCount, failureCount);
            Console.WriteLine("FINISHED with {0} files renamed out of {1} files total, and {2} CSV records total.",
                successCount, fileList.Length, recordCount);

            //Let 'em see what all happened.
            Console.ReadLine();
        }
    }
}
