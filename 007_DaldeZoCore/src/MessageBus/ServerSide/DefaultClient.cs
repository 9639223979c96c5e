/*
 * Concrete NodeClient that adds nothing to the base class.
 */
namespace DaldeZo.Core.MessageBus.ServerSide
{
    public class DefaultClient : NodeClient
    {
        /// <inheritdoc />
        public DefaultClient(Server2NodeContext context) : base(context)
        {
        }
    }
}
