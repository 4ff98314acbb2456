/*
 * Holds one particle's state: position, rotation, uniform scale, tint, a source rectangle into an
 * indexed texture, and Life with the initial color and scale. Draw builds the sprite transform
 * from these and draws the rectangle offset by wave and emitter values.
 */
using LESprite;
using Microsoft.DirectX;
using System.Drawing;

namespace LESprite
{
    public class Particle
    {
        private int texture;
        public Vector3 position;        
        public float rotation;        
        public float scale;

        public Color color;

        private int width;
        private int halfWidth;
        private int height;
        private int halfHeight;        

        public Vector3 origin;
        public float angle;

        public int depth;

        public System.Drawing.Point Center;
        
        public int x, y;

        public float Life;
        public Color InitColor;
        public float InitScale;

        public int Texture
        {
            get
            {
                return texture;
            }
            set
            {
                texture = value;
                // Every texture assignment also resets origin to this fixed vector.
                origin = new Vector3(100.0f, 200.0f, 0.0f);
            }
        }

        public Particle()
        {
            position = new Vector3(0, 0, 0);
            rotation = 0.0f;
            scale = 1.0f;
            color = Color.White;
            origin = new Microsoft.DirectX.Vector3();
            depth = 0;

        }

        public int Width
        {
            get { return width; }
            set
            {
                width = value;
                // Uses integer division, so a width of 7 gives halfWidth 3. Draw uses the half
                // sizes as the scaling center.
                halfWidth = value / 2;
            }
        }

        public int Height
        {
            get { return height; }
            set
            {
                height = value;
                halfHeight = value / 2;
            }
        }

        public void Draw(Microsoft.DirectX.Direct3D.Sprite spriteBatch, int xWave, int Ywave, Vector3 _emittorPos)
        {

            
            spriteBatch.Transform = Matrix.Transformation2D(
                new Vector2(halfWidth, halfHeight), 0 /*scaling Rotation*/,
                new Vector2(scale, scale),
                new Vector2(Center.X, Center.Y), rotation /*rotation*/,
                new Vector2(0 /*Translation*/, 0 /*Translation*/));

            // The position goes through the inverse transform so that the sprite's own transform
            // maps it back to the world point. Scale and rotation then act on the image without
            // moving where it lands.
            var inv = Matrix.Invert(spriteBatch.Transform);


            Vector3 pos = Vector3.TransformCoordinate(new Vector3(position.X + xWave + _emittorPos.X, position.Y + Ywave + _emittorPos.Y, position.Z), inv);            


            // Draws rectangle (x, y, width, height) of the texture at index texture, tinted by
            // color. Center is the sprite's center point, so pos marks where Center is placed.
            spriteBatch.Draw(TextureManager.Textures[texture].Texture, new System.Drawing.Rectangle(x, y,width, height), new Vector3(Center.X, Center.Y, 0.0f),pos, color.ToArgb()); 
        }
    }

}
