// Stand-in for the Chilkat library's StringBuilder class (Chilkat is not served), written from the
// project's callers (009 MemoBuilder: filled by Email.GetHtmlBodySb, read with GetAsString).
namespace Chilkat
{
    public class StringBuilder
    {
        internal readonly System.Text.StringBuilder Text = new System.Text.StringBuilder();

        public string LastErrorText { get; internal set; } = "";

        public string GetAsString() => Text.ToString();
    }
}
