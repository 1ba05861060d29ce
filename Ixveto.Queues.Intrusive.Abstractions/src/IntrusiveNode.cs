/*
 * Base node that keeps the successor in a private field and hands it out by reference.
 */
using System.Runtime.CompilerServices;

namespace Ixveto.Queues.Intrusive.Abstractions;

public abstract class IntrusiveNode<TNode> : IIntrusiveNode<TNode> 
    where TNode : class, IIntrusiveNode<TNode>
{
    public ref TNode Next => ref _next;

    private TNode? _next;
}
