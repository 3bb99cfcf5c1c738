namespace ImageDiagnostics {
    /// <summary>
    /// The seven recipes, in the order of ImagePresets.AllPresets; the value is stored as AppConfig.LastRecipe.
    /// </summary>
    public enum PresetKind {

        Appraisal = 0,

        OnlineOrder,

        Square,

        RoundedIcon,

        IconFile,

        WhiteBackground,

        Standard

    }

}
