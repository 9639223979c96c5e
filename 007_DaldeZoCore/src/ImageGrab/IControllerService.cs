/*
 * WCF role contract whose only operation is Keep.
 */
using System.ServiceModel;
using SysaLix.Service;

namespace DaldeZo.Core.ImageGrab
{
    [ServiceContract]
    public interface IControllerService : IRoleInterface
    {
        [OperationContract]
        void Keep();
    }
}
