/*
 * Configuration class with only an empty parameterless constructor and no settings.
 */
namespace TestTool
{
    public class Config
    {
        public Config()
        {
        }
    }
}
