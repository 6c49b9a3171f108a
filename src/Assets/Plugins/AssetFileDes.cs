namespace Assets.Plugins
{
    /// <summary>
    /// One file of the asset list. ClientUpdate keeps the current files and the download list of them;
    /// the incremental patch update reads no member of it.
    /// </summary>
    public class AssetFileDes
    {
    }
}
