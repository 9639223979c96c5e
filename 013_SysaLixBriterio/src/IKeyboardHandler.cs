/*
 * Receives one key code and reports whether the key was handled.
 */
namespace SysaLix.Briterio
{
    public interface IKeyboardHandler
    {
        bool ProcessCmdKey(int keyData);
    }
}
