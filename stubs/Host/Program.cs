// The program's start on this machine, in place of WinUI's generated Main: launches
// KidsSafeDesktop.WinUI.App through the stand-in Windows host and is a plain text screen. After
// each input it prints the page on screen and reads one command (see HostDriver); it ends at
// «quit», when the app quits, or at the end of the input.
using System.Text;

namespace KidsSafeDesktop.Stubs;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        var echo = Console.IsInputRedirected;
        using var host = new HostDriver(Console.Out);
        host.Launch();
        Console.WriteLine(host.Render());
        while (!host.HasExited)
        {
            if (!echo)
            {
                Console.Write("> ");
            }
            // The app may quit by itself while the person is still typing.
            var reading = Task.Run(Console.ReadLine);
            if (Task.WaitAny(reading, host.Exited) == 1)
            {
                break;
            }
            var line = reading.Result;
            if (line == null)
            {
                break;
            }
            if (echo)
            {
                Console.WriteLine("> " + line);
            }
            var reply = host.Execute(line);
            if (reply.Length > 0)
            {
                Console.WriteLine(reply);
            }
            if (host.HasExited)
            {
                break;
            }
            Console.WriteLine(host.Render());
        }
        host.Shutdown();
        return 0;
    }
}
