/*
 * WCF reviewer contract that adds only Keep to IReviewerProtocol.
 */
using SysaLix.Common;
using System.ServiceModel;

namespace DaldeZo.Core.Reviewer
{
    [ServiceContract]
    public interface IReviewer:IReviewerProtocol
    {
        [OperationContract]
        void Keep();

    }
}
