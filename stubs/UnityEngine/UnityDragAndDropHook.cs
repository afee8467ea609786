// Stand-in for the Windows drag-and-drop hook plug-in: the shell's drops reach the listeners while it is installed.
using System.Collections.Generic;
using UnityEngine;

public struct POINT
{
    public int x, y;
    public POINT(int x, int y) { this.x = x; this.y = y; }
    public override string ToString() => $"({x}, {y})";
}

public static class UnityDragAndDropHook
{
    public delegate void DroppedFilesEvent(List<string> aPathNames, POINT aDropPoint, Vector3 worldPos);
    public static event DroppedFilesEvent OnDroppedFiles;
    static bool installed;

    public static void InstallHook() => installed = true;
    public static void UninstallHook() => installed = false;
    public static void ClearDelegates() => OnDroppedFiles = null;

    internal static void Reset()
    {
        installed = false;
        OnDroppedFiles = null;
    }

    /// <summary>
    /// The host's call standing for the shell: files dropped at a point in game-window client pixels
    /// (y down); the world position comes through Camera.main.
    /// </summary>
    public static void Drop(List<string> files, POINT pos)
    {
        if (!installed || OnDroppedFiles == null)
            return;
        Vector3 world = Camera.main.ScreenToWorldPoint(new Vector3(pos.x, Screen.height - pos.y, 0));
        OnDroppedFiles(files, pos, world);
    }
}
