using System.Threading;
using System.Runtime.InteropServices;
using System.Windows;

namespace EllaDex.Helpers
{
    public static class ClipboardHelper
    {
        /// <summary>
        /// Puts the text on the clipboard, retrying after delayMs while another application holds
        /// it. Returns false once the retries are spent.
        /// </summary>
        public static bool TrySetText(string text, int retries, int delayMs)
        {
            for (int attempt = 0; attempt < retries; attempt++)
            {
                try
                {
                    Clipboard.SetText(text);
                    return true;
                }
                catch (ExternalException)
                {
                    Thread.Sleep(delayMs);
                }
            }
            return false;
        }
    }
}
