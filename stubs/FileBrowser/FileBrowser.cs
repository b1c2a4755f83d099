// Stand-in for the desktop file-dialog plugin FileBrowser: the "dialog" answers with the file the user
// named at the host's console (`pick <file>`, which sets NextPick), else it is cancelled.
using System;

public static class FileBrowser
{
    /// <summary>The file the next dialog answers with; used once.</summary>
    public static string NextPick;

    /// <summary>Calls back at once with (canceled, filePath).</summary>
    public static void OpenFilePanel(string title, string startingFile, string[] extensions, string saveButtonText, Action<bool, string> callback)
    {
        string pick = NextPick;
        NextPick = null;
        if (string.IsNullOrEmpty(pick))
            callback(true, null);
        else
            callback(false, pick);
    }
}
