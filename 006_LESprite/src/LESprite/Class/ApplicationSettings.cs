using Language;

namespace LESprite.Class
{
    /// <summary>
    /// Class for holding Application settings - globally accessible variables
    /// </summary>
    public class ApplicationSettings
    {
        /// <summary>
        /// Language class that is used to fetch language data and translate text
        /// </summary>
        public static Lang Lang = new Lang();
    }
}
