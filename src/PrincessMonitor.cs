/*
 * Turns the princess into a file on the player's desktop and watches what happens to it. When
 * realPrincess rises above the top of the screen, Update hides her and copies Princesse.png from
 * StreamingAssets to the desktop. It then starts a FileSystemWatcher filtered to that name, and
 * deleting or renaming the file sets deleted. Dropping a file with that name onto the game window
 * through the drag-and-drop hook shows the second princess object at the drop point, deletes the
 * dropped file and sets droppedIn. Level1SequencerCredits polls the three flags.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;

public class PrincessMonitor : MonoBehaviour
{
    public GameObject realPrincess;
    public GameObject princess;
    public GameObject trashbin;

    public bool onDesktop = false;
    public bool droppedIn = false;
    public bool deleted = false;

    FileSystemWatcher watcher;

    // princess
    const string file = "Princesse.png";

    void Start()
    {
        // The watcher is configured here but raises no events until SendToDesktop enables it.
        watcher = new FileSystemWatcher(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));
        watcher.NotifyFilter = NotifyFilters.Attributes
                             | NotifyFilters.CreationTime
                             | NotifyFilters.DirectoryName
                             | NotifyFilters.FileName
                             | NotifyFilters.LastAccess
                             | NotifyFilters.LastWrite
                             | NotifyFilters.Security
                             | NotifyFilters.Size;

        watcher.Deleted += OnDeleted;
        watcher.Renamed += OnRenamed;
        watcher.Filter = file; // the only filenames it will ever watch
        UnityDragAndDropHook.OnDroppedFiles += OnDrop;
    }

    void OnDestroy()
    {
        UnityDragAndDropHook.OnDroppedFiles -= OnDrop;
        watcher.Dispose();
    }

    void OnDeleted(object sender, FileSystemEventArgs e)
    {
        Debug.Log("Grosse buse!!! Tu as supprimé la princesse! on est fichus maintenant!!!!");
        deleted = true;
    }

    void OnRenamed(object sender, RenamedEventArgs e)
    {
        Debug.Log("Bordel, je vois plus la princesse!! Keske t'as fait??");
        deleted = true;
    }

    void OnDrop(List<string> aFiles, POINT aPos, Vector3 worldPos)
    {
        // Ignores drops while the dropped princess is active, and once she has been destroyed.
        if (!princess || princess.activeInHierarchy) // if princess is already there something is off
        {
            return;
        }

        if (aFiles.Count < 1)
        {
            return;
        }

        if (Path.GetFileName(aFiles[0]) != file)
        {
            return;
        }
        
        ///
        /// We found the princess!!!
        Debug.Log("Princesse!!! Vous êtes de retour!!");
        princess.SetActive(true);
        princess.transform.position = worldPos;
        princess.GetComponent<BoxCollider2D>().isTrigger = true;
        princess.gameObject.layer = LayerMask.NameToLayer("DroppedPrincess");
        // Watching stops before File.Delete, so deleting the dropped file does not also fire
        // OnDeleted and set deleted; the deleted path is the one that was dropped, which need not
        // be the desktop copy.
        watcher.EnableRaisingEvents = false; // we no longer want it to be found ;D
        File.Delete(aFiles[0]);

        trashbin.SetActive(true);
        // The trash bin appears 7 units below the drop point, and the dropped princess is
        // destroyed 4 seconds later.
        trashbin.transform.position = worldPos - new Vector3(0.0f, 7.0f, 0.0f);

        droppedIn = true;

        if (princess)
        {
            Destroy(princess, 4.0f);
        }
    }

    void SendToDesktop()
    {
        string target = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), file);
        string source = Path.Combine(Application.streamingAssetsPath, file);
        // Any existing desktop file of that name is overwritten.
        File.Copy(source, target, true);
        watcher.EnableRaisingEvents = true;
    }

    void Update()
    {
        if (realPrincess && realPrincess.activeInHierarchy
            && Camera.main.WorldToScreenPoint(realPrincess.transform.position).y > Screen.height)
        {
            Debug.Log("The Princess is gone!!!!!!!!");
            realPrincess.SetActive(false);
            SendToDesktop();
            onDesktop = true;
        }
    }
}
