/*
 * Declares four event delegates for converter start, progress, stop and error, each typed to its
 * matching argument class from HDX4MediaConverter.
 */
using HDX4MediaConverter;

namespace Ralbevel.Util
{
    public delegate void MediaConverterStartEventHandler(object sender, MediaConverterStartEventArgs e);
    public delegate void MediaConverterProgressEventHandler(object sender, MediaConverterProgressEventArgs e);
    public delegate void MediaConverterStopEventHandler(object sender, MediaConverterStopEventArgs e);
    public delegate void MediaConverterErrorEventHandler(object sender, MediaConverterErrorEventArgs e);
}
