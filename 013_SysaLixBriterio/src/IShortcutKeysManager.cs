/*
 * Registers a callback under a sequence of key codes and returns a result value.
 */
using SysaLix.Common;
using System;

namespace SysaLix.Briterio
{
    public interface IShortcutKeysManager
    {
        ActionResultValue RegisterShortcutKey(string id, int[] keyData, Action<ActionEventData> callback);
    }
}
