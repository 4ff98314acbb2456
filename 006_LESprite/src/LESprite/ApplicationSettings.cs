/*
 * Exposes a single static Lang, created when the type is first used, for translated text.
 */
using Language;

namespace LESprite
{
    public class ApplicationSettings
    {
        public ApplicationSettings()
        {
        }

        public static Lang Lang = new Lang();
    }
}
