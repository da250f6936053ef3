/*
 * Prints the wrapper's known source formats and target formats with their indices, then converts
 * one session file to a target path and target format index on a separate STA thread, with or
 * without a window. It returns 0 when the wrapper reports success, and 1 on a usage error or a
 * failed conversion.
 */
using System;
using System.Threading;
using BraviBexWrapperSpace;

namespace BraviBexExample
{
    /// <summary>
    /// A host of BraviBexWrapper: BraviBexExample session-file target-path target-format-index [window]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            BraviBexWrapper wrapper = BraviBexWrapper.Instance;
            Console.WriteLine("Known formats:");
            for (int i = 0; i < wrapper.GetKnownFileFormatCount(); i++)
                Console.WriteLine("  " + i + ": " + wrapper.GetKnownFileFormatDescription(i) + " (" + wrapper.GetKnownExtension(i) + ")");
            Console.WriteLine("Target formats:");
            for (int i = 0; i < wrapper.GetTargetFormatsCount(); i++)
                Console.WriteLine("  " + i + ": " + wrapper.GetTargetFormatDescription(i) + " (" + wrapper.GetTargetExtension(i) + ")");

            // The lists are printed before the argument check, so a run with no arguments still
            // shows which index to pass.
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: BraviBexExample <session file> <target path> <target format index> [window]");
                return 1;
            }
            string source = args[0];
            string target = args[1];
            int format = int.Parse(args[2]);
            // Only a fourth argument spelled exactly "window" opens the window; any other value
            // runs silently.
            bool window = args.Length > 3 && args[3] == "window";

            bool result = false;
            // WPF windows need an STA thread; there is no parent window, so both handles are zero.
            Thread thread = new Thread(() =>
            {
                if (window)
                    result = wrapper.StartWindow(IntPtr.Zero, IntPtr.Zero, source, target, format);
                else
                    result = wrapper.StartSilent(IntPtr.Zero, IntPtr.Zero, source, target, format);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join blocks until the conversion returns, so result is read only after the thread
            // has set it.
            thread.Join();
            Console.WriteLine(result ? "Done." : "Failed.");
            return result ? 0 : 1;
        }
    }
}
