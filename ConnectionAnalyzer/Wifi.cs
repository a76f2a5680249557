/*
 * Reports Wi-Fi signal strength as a 0–100 percentage, or null when no reading is available. On
 * Windows it opens a WLAN client handle, lists the interfaces and checks each connected one. For
 * each, it uses the RSSI in dBm and falls back to the connection's signal quality field. Elsewhere
 * it parses the lines of /proc/net/wireless. Both paths keep the strongest value across
 * interfaces. I/O, permission and missing-library errors become null.
 */
using System.Runtime.InteropServices;

namespace ConnectionAnalyzer;

public static partial class Wifi
{
    // wlanapi.dll: the WLAN client API is the supported way to read Wi-Fi
    // signal on Windows.

    // Layout offsets from WLAN_INTERFACE_INFO_LIST / WLAN_CONNECTION_ATTRIBUTES
    // in wlanapi.h.
    private const int CurrentOffset = 528; // isState after 16 Guid + 512 description
    /// <summary>
    /// Each interface entry is read at list + 8 + index * Stride.
    /// </summary>
    private const int Stride = 532;        // 16 Guid + 512 description + 4 state
    private const int StateConnected = 1;  // WLAN_INTERFACE_STATE wlan_interface_state_connected
    private const int SignalQualityOffset = 576; // wlanSignalQuality in WLAN_CONNECTION_ATTRIBUTES

    [LibraryImport("wlanapi.dll")]
    private static partial uint WlanOpenHandle(
        uint version, nint reserved, out uint negotiated, out nint handle);

    [LibraryImport("wlanapi.dll")]
    private static partial uint WlanEnumInterfaces(
        nint handle, nint reserved, out nint list);

    [LibraryImport("wlanapi.dll")]
    private static partial uint WlanQueryInterface(
        nint handle, in Guid id, int what, nint reserved,
        out int size, out nint data, nint type);

    [DllImport("wlanapi.dll")]
    private static extern uint WlanCloseHandle(nint handle, nint reserved);

    [DllImport("wlanapi.dll")]
    private static extern void WlanFreeMemory(nint memory);

    public static double? Signal()
    {
        try
        { return OperatingSystem.IsWindows()
                ? Windows()
                : Linux(File.ReadAllLines("/proc/net/wireless")); }
        catch (Exception exception)
        when (exception is IOException or UnauthorizedAccessException
            or DllNotFoundException or EntryPointNotFoundException)
        { return null; }
    }

    /// <summary>
    /// Linear map where -100 dBm gives 0 and -50 dBm gives 100; for example, -70 gives 2 * 30 = 60.
    /// </summary>
    private static double Percent(double dbm) => Math.Clamp(2 * (dbm + 100), 0, 100);

    public static double? Linux(string[] lines)
    {
        double? percent = null;
        // The first two lines are column headers. The fourth field is the signal level, for
        // example "-61." after trimming the dot.
        foreach (var line in lines.Skip(2))
        {
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 4
                && double.TryParse(parts[3].TrimEnd('.'),
                    System.Globalization.CultureInfo.InvariantCulture, out var dbm))
            {
                // A positive level is taken as an unsigned byte, so 195 becomes -61.
                if (dbm > 0) dbm -= 256;
                // Only levels strictly between -200 and 0 count.
                if (dbm is > -200 and < 0) percent = Math.Max(percent ?? 0, Percent(dbm));
            }
        }
        return percent;
    }

    private const int WlanIntfOperationCurrentRssi = 0x10000102, WlanIntfOperationCurrentConnection = 7;
    private static double? Windows()
    {
        // A nonzero result is an error code, so there is no handle to close yet.
        if (WlanOpenHandle(2, 0, out _, out var handle) != 0) return null;
        nint list = 0;
        try
        {
            if (WlanEnumInterfaces(handle, 0, out list) != 0) return null;
            double? percent = null;
            // The list starts with the interface count as a 32-bit value.
            for (var index = 0; index < Marshal.ReadInt32(list); index++)
            {
                var item = list + 8 + index * Stride; // after the 8-byte list header
                if (Marshal.ReadInt32(item + CurrentOffset) != StateConnected) continue;
                var id = Marshal.PtrToStructure<Guid>(item);
                // RSSI is read at offset 0 and kept only if negative. Otherwise the signal quality
                // is clamped to 0–100.
                if (Query(handle, id, WlanIntfOperationCurrentRssi, 0) is { } dbm and < 0)
                    percent = Math.Max(percent ?? 0, Percent(dbm));
                else if (Query(handle, id, WlanIntfOperationCurrentConnection, SignalQualityOffset) is { } quality)
                    percent = Math.Max(percent ?? 0, Math.Clamp(quality, 0, 100));
            }
            return percent;
        }
        finally
        {
            // The list is freed only if enumeration filled it. The handle is closed on every path
            // after a successful open.
            if (list != 0) WlanFreeMemory(list);
            WlanCloseHandle(handle, 0);
        }
    }

    private static int? Query(nint handle, Guid id, int what, int offset)
    {
        if (WlanQueryInterface(handle, in id, what, 0, out var size, out var data, 0) != 0) return null;
        // The size check stops a read past the end of the returned buffer. The buffer is freed
        // either way.
        try { return size < offset + 4 ? null : Marshal.ReadInt32(data + offset); }
        finally { WlanFreeMemory(data); }
    }
}
