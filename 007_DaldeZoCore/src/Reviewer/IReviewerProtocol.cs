using System.ServiceModel;

namespace DaldeZo.Core.Reviewer
{
    /// <summary>
    /// The reviewer node's WCF contract as the central server reaches it; IReviewer adds Keep.
    /// </summary>
    [ServiceContract]
    public interface IReviewerProtocol
    {
    }
}
