/*
 * Holds an image path, a source rectangle and an integer TransparentKey.
 */
namespace LESprite
{
    public class ParticalTexture
    {
        public string Filename;
        public System.Drawing.Rectangle Rectangle;
        public int TransparentKey;
    }
}
