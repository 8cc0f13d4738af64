/*
 * Starts the built kiosk program under mono and waits for an X window titled with the configured
 * kiosk name, then kills the process whether or not the window appeared.
 */
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

public class StartTests
{
    private static string Windows()
    {
        // xwininfo prints every window in the tree with its title in quotes.
        using (Process xwininfo = Process.Start(new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true }))
            return xwininfo.StandardOutput.ReadToEnd();
    }

    [Fact]
    public void ProgramOpensTheShippedDatabaseAndShowsTheKioskWindow()
    {
        string exe = typeof(StartTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "KioskInfo.exe").Value;
        using (Process kiosk = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false }))
        {
            try
            {
                // Polls up to 60 times at 500 ms, about 30 seconds, before the final check.
                for (int i = 0; i < 60 && !Windows().Contains("\"Киоск №1\""); i++)
                    Thread.Sleep(500);
                Assert.Contains("\"Киоск №1\"", Windows());
            }
            finally
            {
                kiosk.Kill();
            }
        }
    }
}
