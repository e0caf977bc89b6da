// Stand-in for Microsoft.Win32.OpenFileDialog and SaveFileDialog (WPF), written from the callers
// in RentaRex. The file is asked for on the console: the prompt and filter are written to
// standard output and the path is read from standard input; an empty answer, or no input, is
// Cancel (ShowDialog returns false).
using System;
using System.IO;

namespace Microsoft.Win32
{
    public abstract class FileDialog
    {
        public string Filter { get; set; }

        public int FilterIndex { get; set; } = 1;

        public bool RestoreDirectory { get; set; }

        public string FileName { get; set; } = "";

        public bool CheckFileExists { get; set; }

        protected abstract string Title { get; }

        public bool? ShowDialog()
        {
            Console.Out.Write($"{Title} ({Filter}) [{FileName}]: ");
            var answer = Console.In.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(answer))
            {
                return false;
            }

            if (CheckFileExists && !File.Exists(answer))
            {
                Console.Out.WriteLine($"{answer}: file not found");
                return false;
            }

            FileName = answer;
            return true;
        }
    }

    public class OpenFileDialog : FileDialog
    {
        public OpenFileDialog()
        {
            CheckFileExists = true;
        }

        protected override string Title => "Open file";
    }

    public class SaveFileDialog : FileDialog
    {
        protected override string Title => "Save file as";
    }
}
