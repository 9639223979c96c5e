/*
 * Time sync methods: NtpServer or NetShare.
 */
namespace DaldeZo.Core.Services.TimeSync
{
    public enum TimeSyncMethod
    {
        NtpServer,
        NetShare,
    }
}
