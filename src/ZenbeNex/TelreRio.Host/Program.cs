using System;

namespace ZenbeNex.TelreRio.Host
{
    /// <summary>
    /// Starts the app on the platform stand-in and runs its text screen until quit or the end of input.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;

            var head = Head.Start();
            using (var screen = head.CreateScreen(Console.Out))
            {
                screen.Run();
            }
            head.Sleep();
        }
    }
}
