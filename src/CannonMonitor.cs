/*
 * Watches the user's desktop for the cannon image and reports what happens to it through public
 * flags. SendToDesktop copies the image there and arms the watcher. Deleting or renaming the file
 * sets deleted. Dropping it onto the game window deletes the desktop copy and sets droppedIn,
 * which BossSprite polls.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using SimpleFileBrowser;

public class CannonMonitor : MonoBehaviour
{
    public bool onDesktop;
    public bool droppedIn;
    public bool deleted = false;

    FileSystemWatcher watcher;

    const string file = "Canon.png";

    // Start is called before the first frame update
    void Start()
    {
        // Events stay off until SendToDesktop enables them. Filter limits them to the one file
        // name.
        watcher = new FileSystemWatcher(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));
        watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes
            | NotifyFilters.Size | NotifyFilters.LastAccess | NotifyFilters.CreationTime | NotifyFilters.Security;
        watcher.Deleted += new FileSystemEventHandler(OnDeleted);
        watcher.Renamed += new RenamedEventHandler(OnRenamed);


        watcher.Filter = file;

        // Clearing before subscribing leaves OnDrop as the only drop handler.
        UnityDragAndDropHook.ClearDelegates();

        UnityDragAndDropHook.OnDroppedFiles += OnDrop;
    }

    void OnDestroy()
    {
        UnityDragAndDropHook.OnDroppedFiles -= OnDrop;
        watcher.Dispose();
    }

    private void OnDeleted(object sender, FileSystemEventArgs e)
    {
        Debug.Log("Grosse buse!!! Tu as supprimé la princesse! on est fichus maintenant!!!!");
        deleted = true;
    }
    private void OnRenamed(object sender, RenamedEventArgs e)
    {
        Debug.Log("Bordel, je vois plus la princesse!! Keske t'as fait??");
        deleted = true;
    }

    void OnDrop( List<string> aFiles, POINT aPos, Vector3 worldPos)
    {
        // Only the first dropped file is checked, and only by its name.
        if(aFiles.Count < 1)
            return;
        Debug.Log("Got " + aFiles[0]);
        if(Path.GetFileName(aFiles[0]) != file)
            return;
        Debug.Log("Princesse!!! Vous êtes de retour!!");
        // Turned off before the delete, so removing the file here does not set deleted.
        watcher.EnableRaisingEvents = false;

        File.Delete(aFiles[0]);
        droppedIn = true;
    }

    public void SendToDesktop()
    {
        string target = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), file);

        // Overwrites any copy already on the desktop, then starts raising events.
        File.Copy(Path.Combine(UnityEngine.Application.streamingAssetsPath, file), target, true);
        watcher.EnableRaisingEvents = true;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
