using System.Collections.Generic;

namespace SysaLix.Common
{
    /// <summary>
    /// A tree whose nodes are reached by a path of keys; a value is stored at the end of a path.
    /// </summary>
    public class NTreeNode<TKey, TValue>
    {
        private readonly Dictionary<TKey, NTreeNode<TKey, TValue>> _children = new Dictionary<TKey, NTreeNode<TKey, TValue>>();

        public TValue Value { get; private set; }

        public bool IsLeaf => _children.Count == 0;

        /// <summary>
        /// Stores value at the end of path, creating the nodes on the way; false when a value
        /// already ends that path, or the path runs through or stops on another path's node.
        /// </summary>
        public bool Add(TKey[] path, TValue value)
        {
            var node = this;
            for (int i = 0; i < path.Length; i++)
            {
                if (!node._children.TryGetValue(path[i], out var child))
                {
                    child = new NTreeNode<TKey, TValue>();
                    node._children.Add(path[i], child);
                }
                else if (i == path.Length - 1 || child.IsLeaf)
                {
                    return false;
                }
                node = child;
            }
            node.Value = value;
            return true;
        }

        public bool TryGetNode(TKey key, out NTreeNode<TKey, TValue> node) => _children.TryGetValue(key, out node);
    }
}
