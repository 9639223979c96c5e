/*
 * Holds one shared constant: a wildcard pattern for matching folder names.
 */
namespace DaldeZo.ImageGrabServer;

internal class Global
{
    #region Constants

    public const string FolderNamePattern = "?_????-??-?? ??_??_??.???";

    #endregion
}
