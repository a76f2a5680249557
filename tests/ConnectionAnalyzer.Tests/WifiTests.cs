/*
 * Checks that Wifi.Linux reads the Linux wireless status table, with two header lines followed by
 * one line per interface, and returns a percent.
 */
using ConnectionAnalyzer;

namespace ConnectionAnalyzer.Tests;

public class WifiTests
{
    private const string Header = "Inter-| sta-|   Quality        |   Discarded packets               | Missed | WE\n face | tus | link level noise |  nwid  crypt   frag  retry   misc | beacon | 22";

    [Fact]
    public void LinuxTakesTheStrongestLevelAsAPercent()
    {
        // A level of -70 dBm gives 60 percent.
        Assert.Equal(60, Wifi.Linux((Header + "\nwlan0: 0000   40.  -70.  -256        0      0      0      0      0        0").Split('\n')));
        // A level written as an unsigned byte: 200 is -56 dBm.
        Assert.Equal(88, Wifi.Linux((Header + "\nwlan0: 0000   40.  -90.  -256  0 0 0 0 0 0\nwlan1: 0000   60.  200.  -256  0 0 0 0 0 0").Split('\n')));
        // Header lines with no interface give null rather than zero.
        Assert.Null(Wifi.Linux(Header.Split('\n')));
    }
}
