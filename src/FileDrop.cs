using System.Linq;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Logs dropped files while enabled: OnFiles is subscribed to the hook in OnEnable.
/// </summary>
public class FileDrop : MonoBehaviour
{
    void OnEnable()
    {
        Debug.Log("Installing d&d hook");
        UnityDragAndDropHook.InstallHook();
        UnityDragAndDropHook.OnDroppedFiles += OnFiles;
    }

    /// <summary>
    /// The hook is uninstalled when this component is disabled, so every other drop listener stops
    /// receiving drops too.
    /// </summary>
    void OnDisable()
    {
        Debug.Log("Uninstalling d&d hook");
        UnityDragAndDropHook.ClearDelegates();
        UnityDragAndDropHook.UninstallHook();
    }

    void OnFiles(List<string> aFiles, POINT aPos, Vector3 worldPos)
    {
        // Aggregate without a seed throws on an empty list, so aFiles must hold at least one path.
        Debug.Log("Dropped " + aFiles.Count + " files at: " + aPos + "/" + worldPos + "\n\t" +
            aFiles.Aggregate((a, b) => a + "\n\t" + b));
    }
}
