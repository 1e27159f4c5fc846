/*
 * Holds one settable status text, which starts as an empty string.
 */
namespace telvoTro.Globals
{
    public class MyStatusEventArgs
    {
        public string Status { get; set; } = "";
        public MyStatusEventArgs() { }
    }
}
