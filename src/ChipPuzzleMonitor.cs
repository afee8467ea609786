/*
 * Launches an external chip puzzle through a native call when the player enters this trigger, then
 * polls each frame for its window titled "Loupe magique". When that window's PuzzleSolved property
 * first reads 1, OnSolved closes the puzzle and powers every LaserSpike, LaserWall and Elevator
 * found in the scene. While no window exists and the puzzle is unsolved, triggered is cleared
 * every frame, so a later entry can launch the puzzle again.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;

public class ChipPuzzleMonitor : MonoBehaviour
{
    [DllImport("SI28DLL")] public static extern void run_chip_puzzle();
    [DllImport("SI28DLL")] public static extern void stop_chip_puzzle();

    IntPtr hwnd;
    Process proc;
    public bool triggered;
    public bool solved;

    // Start is called before the first frame update
    void Start() { 
    }

    public void RunPuzzle()
    {
        run_chip_puzzle();
    }

    // Update is called once per frame
    void Update()
    {
        hwnd = WinUtils.FindWindow(null, "Loupe magique");
        if (hwnd == IntPtr.Zero) {
            // puzzle has been closed
            if (!solved) triggered = false;
            return;
        }

        triggered = true;
        // The !solved test, with solved set only after OnSolved, keeps the power-up to a single
        // run even on frames where the property still reads 1.
        if (WinUtils.GetPropA(hwnd, "PuzzleSolved") == (IntPtr)1 && !solved)
        {
            OnSolved();
            solved = true;
        }
    }

    void OnSolved() {
        stop_chip_puzzle(); // close puzzle window

        // activate spikes
        foreach (LaserSpike spike in UnityEngine.Object.FindObjectsOfType<LaserSpike>()) {
            spike.PowerOn();
        }

        // activate energy walls              
        foreach (LaserWall wall in UnityEngine.Object.FindObjectsOfType<LaserWall>()) {
            wall.PowerOn();
        }

        // unlock elevators
        foreach (Elevator elevator in UnityEngine.Object.FindObjectsOfType<Elevator>()) {
            elevator.powered = true;
        }
    }

    void OnTriggerEnter2D(Collider2D other) {
        if (other.gameObject.tag == "Player") {
            if (!triggered) { // trigger once
                triggered = true;
                RunPuzzle();
            }
        }
    }
}
