using HDX4MediaConverter;

namespace HDX4MediaConverter
{
    /// <summary>
    /// Separate types from the Ralbevel.Util delegates of the same name; a file that imports both
    /// namespaces must qualify them.
    /// </summary>
    public delegate void MediaConverterStartEventHandler(object sender, MediaConverterStartEventArgs e);
    public delegate void MediaConverterProgressEventHandler(object sender, MediaConverterProgressEventArgs e);
    public delegate void MediaConverterStopEventHandler(object sender, MediaConverterStopEventArgs e);
    public delegate void MediaConverterErrorEventHandler(object sender, MediaConverterErrorEventArgs e);
}
