/*
 * Declares deep and shallow copy contracts, each returning the copy as object.
 */
namespace SysaLix
{
    public interface IDeepCopy
    {
        object DeepCopy();
    }

    public interface IShallowCopy
    {
        object ShallowCopy();
    }
}
