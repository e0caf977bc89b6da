// Stand-in for System.Windows.MessageBox (WPF), written from the callers in RentaRex.
// The question is asked on the console: the caption and text are written to standard output and
// the answer is read from standard input ("y" or "yes" is Yes; anything else, or no input, is No).
namespace System.Windows
{
    public enum MessageBoxButton
    {
        YesNo
    }

    public enum MessageBoxImage
    {
        Question
    }

    public enum MessageBoxResult
    {
        None,
        Yes,
        No
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            Console.Out.WriteLine(caption);
            Console.Out.WriteLine(messageBoxText);
            Console.Out.Write("[y/n] ");
            var answer = Console.In.ReadLine()?.Trim().ToLowerInvariant();
            return answer == "y" || answer == "yes" ? MessageBoxResult.Yes : MessageBoxResult.No;
        }
    }
}
