/*
 * Declares a public class with no fields and an empty constructor.
 */
namespace bradalio.Language
{
    public class LanguageHost
    {
        public LanguageHost()
        {
        }
    }
}
