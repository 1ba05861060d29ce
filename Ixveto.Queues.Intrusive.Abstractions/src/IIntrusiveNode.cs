/*
 * Exposes each node's successor link by reference, so callers can reassign it directly.
 */
namespace Ixveto.Queues.Intrusive.Abstractions;

public interface IIntrusiveNode<TNode> where TNode : class, IIntrusiveNode<TNode>
{
    ref TNode? Next { get; }
}
