/*
 * Layer kinds with fixed values; drill kinds are numbered from 10.
 */
namespace DaldeZo.Core
{
    public enum OdbLayerType
    {
        Signal = 0,
        Outbox = 1,
        Mask = 2,
        Drill = 10,
        MaskDrill = 11,
        OptionalMaskDrill = 12,
        FutureDrill = 13,
    }
}
