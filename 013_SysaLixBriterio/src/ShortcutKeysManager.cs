/*
 * Matches incoming key codes against multi-key sequences stored as int-keyed paths in a tree.
 * RegisterShortcutKey adds the paths, and ProcessCmdKey walks them one key per call, keeping its
 * partial position in _current between calls.
 */
using SysaLix.Common;
using System;
using System.Diagnostics;

namespace SysaLix.Briterio
{
    public class ShortcutKeysManager : IShortcutKeysManager, IKeyboardHandler
    {
        public ShortcutKeysManager()
        {
        }
        private readonly NTreeNode<int, Action<ActionEventData>> _tree = new NTreeNode<int, Action<ActionEventData>>();
        /// <summary>
        /// Null means no sequence is in progress, so the next lookup starts at the root.
        /// </summary>
        private NTreeNode<int, Action<ActionEventData>> _current = null;
        public ActionResultValue RegisterShortcutKey(string id, int[] keyData, Action<ActionEventData> callback)
        {
            if (!_tree.Add(keyData, callback))
                return ActionResultValue.CreateFault(-1, "id重复");
            return ActionResultValue.OK;
        }
        public bool ProcessCmdKey(int keyData)
        {
            NTreeNode<int, Action<ActionEventData>> curr = _current ?? _tree;
            // For the sequence {A, B}, A reaches an inner node and returns false, then B reaches a
            // leaf, runs its callback and resets.
            if (curr.TryGetNode(keyData, out var node))
            {
                if (!node.IsLeaf)
                {
                    _current = node;
                    return false;
                }
                else
                {
                    /* 找到正确路径 */
                    var e = new ActionEventData();
                    node.Value?.Invoke(e);
                    _current = null;
                    return e.IsHandled;
                }
            }
            else
            {
                // A mismatch drops any partial sequence, and this key is not looked up again from
                // the root.
                if (_current != null)
                {
                    Debug.WriteLine("Break");
                    _current = null;
                }
                return false;
            }
        }
    }
}
