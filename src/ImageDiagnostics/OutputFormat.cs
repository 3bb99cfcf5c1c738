namespace ImageDiagnostics {
    /// <summary>
    /// Output file format; Original (the default) keeps the source's own format.
    /// </summary>
    public enum OutputFormat {

        Original = 0,

        Auto,

        Jpeg,

        Png

    }

}
