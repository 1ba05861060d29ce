/*
 * Answers UI questions about a sequence tree: whether anything is loaded, and whether a scheduler
 * node exists and is pending, running or finished. The node is found by a depth-first search over
 * the root nodes, and the restart warning combines these checks.
 */
using Shared.Model.DTO.Client;

namespace Blazor.UI.RCL.Helpers;

public static class SequenceControlHelper
{
    /// <summary>
    /// A null tree with a blank name counts as not loaded.
    /// </summary>
    public static bool HasLoadedSequence(string? sequenceName, SequenceTreeDto? sequenceTree)
    {
        return !string.IsNullOrWhiteSpace(sequenceName)
            || !string.IsNullOrWhiteSpace(sequenceTree?.SequenceName)
            || sequenceTree?.RootNodes?.Any() == true;
    }

    public static bool ShouldWarnToRestartForAmScheduler(
        string? sequenceName,
        SequenceTreeDto? sequenceTree,
        bool? isSequenceRunning)
    {
        // A null running flag is treated as not running, so only an explicit true suppresses the
        // warning.
        if (!HasLoadedSequence(sequenceName, sequenceTree) || isSequenceRunning == true)
            return false;

        return IsAstroManagerSchedulerFinished(sequenceTree);
    }

    public static bool IsAstroManagerSchedulerFinished(SequenceTreeDto? sequenceTree)
    {
        // The null-forgiving operator relies on the search setting the node whenever it returns
        // true.
        return TryGetAstroManagerSchedulerNode(sequenceTree, out var schedulerNode)
            && IsFinishedStatus(schedulerNode!.Status);
    }

    public static bool IsAstroManagerSchedulerRunning(SequenceTreeDto? sequenceTree)
    {
        return TryGetAstroManagerSchedulerNode(sequenceTree, out var schedulerNode)
            && schedulerNode!.Status == SequenceItemStatus.Running;
    }

    public static bool IsAstroManagerSchedulerPending(SequenceTreeDto? sequenceTree)
    {
        return TryGetAstroManagerSchedulerNode(sequenceTree, out var schedulerNode)
            && schedulerNode!.Status == SequenceItemStatus.Pending;
    }

    public static bool HasAstroManagerSchedulerNode(SequenceTreeDto? sequenceTree)
    {
        return TryGetAstroManagerSchedulerNode(sequenceTree, out _);
    }

    public static bool TryGetAstroManagerSchedulerNode(
        SequenceTreeDto? sequenceTree,
        out SequenceTreeNodeDto? schedulerNode)
    {
        schedulerNode = null;
        if (sequenceTree?.RootNodes == null)
            return false;

        // Roots are searched in order and the first match wins, so only one scheduler node is
        // reported even if several exist.
        foreach (var rootNode in sequenceTree.RootNodes)
        {
            if (TryFindAstroManagerSchedulerNode(rootNode, out schedulerNode))
                return true;
        }

        return false;
    }

    public static bool IsFinishedStatus(SequenceItemStatus status)
    {
        return status is SequenceItemStatus.Success
            or SequenceItemStatus.Skipped
            or SequenceItemStatus.Error;
    }

    private static bool TryFindAstroManagerSchedulerNode(
        SequenceTreeNodeDto? node,
        out SequenceTreeNodeDto? schedulerNode)
    {
        schedulerNode = null;

        if (node == null)
            return false;

        // Pre-order search: a matching node is returned before its children are visited.
        if (IsAstroManagerSchedulerNode(node))
        {
            schedulerNode = node;
            return true;
        }

        if (node.Children == null)
            return false;

        foreach (var child in node.Children)
        {
            if (TryFindAstroManagerSchedulerNode(child, out schedulerNode))
                return true;
        }

        return false;
    }

    private static bool IsAstroManagerSchedulerNode(SequenceTreeNodeDto node)
    {
        string name = node.Name ?? string.Empty;
        string type = node.ItemType ?? string.Empty;

        // The name or the item type must contain both words, ignoring case; a null field is read
        // as empty. "AstroManager Scheduler" matches, while a name with only "Scheduler" matches
        // only if the type does.
        return (name.Contains("AstroManager", StringComparison.OrdinalIgnoreCase)
            && name.Contains("Scheduler", StringComparison.OrdinalIgnoreCase))
            || (type.Contains("AstroManager", StringComparison.OrdinalIgnoreCase)
            && type.Contains("Scheduler", StringComparison.OrdinalIgnoreCase));
    }
}
