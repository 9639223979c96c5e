/*
 * Operations a CentralServerCommand can ask the central server to run.
 */
namespace DaldeZo.Network.Central
{
    public enum CentralServerCommandType
    {
        GetLotInfo,

        CheckServerReady
    }
}
