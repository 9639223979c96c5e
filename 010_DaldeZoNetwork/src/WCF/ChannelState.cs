namespace DaldeZo.Network.WCF
{
}
