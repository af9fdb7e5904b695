// Stands in for EPNetUtils.Helper.KnownFolderType (the maker's EPNetUtils.dll).
// The Windows known folders that the shell-folder attribute names; a plain enumeration, no behaviour.
namespace EPNetUtils.Helper
{
    public enum KnownFolderType
    {
        Music,
        Pictures,
        Videos,
        Documents,
        Favorites,
        Desktop,
        Downloads,
        PublicMusic,
        PublicPictures,
        PublicVideos,
        PublicDocuments
    }
}
