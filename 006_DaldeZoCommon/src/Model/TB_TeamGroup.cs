/*
 * Plain data row pairing an integer id with a name.
 */
namespace DaldeZo.Common.Model
{
    //分组ID
    public class TB_TeamGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
