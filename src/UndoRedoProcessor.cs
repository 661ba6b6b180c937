/*
 * Keeps a linear undo/redo history of voxel flushes and drives it from the keyboard. As an
 * IBlockProcessor, it receives each flushed voxel through OnFlushVoxels and gathers them into one
 * URFlushAction. When OnVoxelFlushDone is called, the gathered voxels become a single history
 * entry. CurrentId counts the entries that are currently applied: Undo reverts Actions[CurrentId -
 * 1] and steps back, and Redo reapplies Actions[CurrentId] and steps forward. A lock guards
 * FlushAction between the two callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using TerrainEngine;
using TerrainEngine.ConstructionKit;

public class UndoRedoProcessor : IBlockProcessor
{
    /// <summary>
    /// Set in Start, so it stays null until this component has started.
    /// </summary>
    public static UndoRedoProcessor Instance;

    public int CurrentId = 0;
    public int ActionCount = 0;

    public List<IUndoAction> Actions = new List<IUndoAction>();
    /// <summary>
    /// Adding the entry that brings the count to MaxActions drops the oldest one, so with 100 at
    /// most 99 entries are kept.
    /// </summary>
    public int MaxActions = 100;

    public KeyCode UndoKey = KeyCode.B;
    public KeyCode RedoKey = KeyCode.Y;

    public URFlushAction FlushAction;

    /// <summary>
    /// Set while an action is undone or redone, so the flushes it makes are not recorded.
    /// </summary>
    [NonSerialized]
    public bool Replaying;

    private void Start()
    {
        Instance = this;
    }

    private void Update()
    {
        // Frames with no key held return before either key is checked.
        if (!Input.anyKey)
            return;
        if (Input.GetKeyDown(UndoKey))
        {
            Undo();
        }
        if (Input.GetKeyDown(RedoKey))
        {
            Redo();
        }
    }

    public void Undo()
    {
        if (CurrentId == 0)
        {
            return;
        }

        Replaying = true;
        // With CurrentId 3, this undoes Actions[2] and leaves CurrentId at 2.
        Actions[CurrentId - 1].Undo();
        Replaying = false;
        CurrentId--;
    }

    public void Redo()
    {
        // Nothing is left to redo once every entry is applied.
        if (CurrentId >= Actions.Count)
        {
            return;
        }

        Replaying = true;
        Actions[CurrentId].Redo();
        Replaying = false;
        CurrentId++;
    }

    public void AddAction(IUndoAction Action)
    {
        // A new action after an undo drops the undone ones: they can no longer be redone.
        if (CurrentId < Actions.Count)
        {
            // With 5 entries and CurrentId 2, this removes indices 2 to 4.
            Actions.RemoveRange(CurrentId, Actions.Count - CurrentId);
        }
        Actions.Add(Action);
        if (Actions.Count >= MaxActions)
        {
            Actions.RemoveAt(0);
        }
        CurrentId = Actions.Count;
        // ActionCount mirrors the list size after each addition.
        ActionCount = Actions.Count;
    }

    public override void OnFlushVoxels(ActionThread Thread, TerrainObject Obj, ref VoxelFlush Voxel)
    {
        // SEND_EVENTS flushes, and those of an undo or redo, are not recorded in the history.
        if (Voxel.ModType == VoxelModificationType.SEND_EVENTS || Replaying)
        {
            return;
        }
        lock (this)
        {
            if (FlushAction == null)
            {
                FlushAction = new URFlushAction();
            }
            FlushAction.Add(Voxel);
        }
    }

    public override IAction OnVoxelFlushDone()
    {
        lock (this)
        {
            if (FlushAction != null)
            {
                AddAction(FlushAction);
            }
            // Reset so that the next flush starts a new entry; a completed flush with no recorded
            // voxels adds nothing.
            FlushAction = null;
        }

        // Returns no follow-up action.
        return null;
    }
}
