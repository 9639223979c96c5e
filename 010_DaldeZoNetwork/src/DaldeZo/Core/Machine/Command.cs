/*
 * Three machine control commands; Init is the zero and therefore the default value.
 */
namespace DaldeZo.Core.Machine
{
    public enum Command
    {
        Init,

        Start,

        Stop
    }
}
