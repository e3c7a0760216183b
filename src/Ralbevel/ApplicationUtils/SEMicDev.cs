namespace Ralbevel.ApplicationUtils
{
    public enum USE_FEATURES
    {
        USE_PRODUCTID_FOR_SETTINGS, // configure system with ProductID
        USE_PRODUCTCODE_FOR_SETTINGS// configure system with ProductCode
    }

    /// <summary>
    /// Numbering starts at 1 and the rest follow in order, so inserting a member shifts every later
    /// value.
    /// </summary>
    public enum EMREGSYS_VERSION
    {
        EMREGSYS_DEMOTIME = 1,
        EMREGSYS_FEATUREFLAGS,
        EMREGSYS_FEATUREFLAGSEX,
        EMREGSYS_ADVANCEDFEATURES,
        EMREGSYS_VERSION4
    };
}
