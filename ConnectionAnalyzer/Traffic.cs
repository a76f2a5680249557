/*
 * Holds two process-wide long counters, In and Out, as shared static fields.
 */
namespace ConnectionAnalyzer;

internal static class Traffic
{
    public static long In, Out;
}
