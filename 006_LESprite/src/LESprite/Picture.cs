using System;
using Microsoft.DirectX;
using System.Drawing;
using LESprite;

namespace LESprite
{
    // This class draws an animation image using a given texture atlas.    
    
    public class Picture
    {
        /// <summary>
        /// Draws tiles cut from one texture, scaled so that each tile fills a destination size.
        /// </summary>
        Microsoft.DirectX.Direct3D.Texture picTex;
        int imgWidth;
        int imgHeight;

        Rectangle[] tiles;

        //texture tiles
        float tileWidth;     
        float tileHeight;
        //destination tiles
        float destWidth;       
        float destHeight; 


        public TileInstance[] visiblePicture;

        /// <summary>
        /// Leaves the tiles and the tile and destination sizes unset. CreatePictures and
        /// SetDestinationSize must run before any Draw, or the scale divides by zero.
        /// </summary>
        public Picture(Microsoft.DirectX.Direct3D.Texture t, int width, int height, short tileToBeDrawn)
        {
            this.visiblePicture = new TileInstance[tileToBeDrawn];

            this.picTex = t;
            this.imgWidth = width;
            this.imgHeight = height;       
        }

        /// <summary>
        /// A single-tile picture for the given texture region, stretched to screenWidth x
        /// screenHeight.
        /// </summary>
        public Picture(Microsoft.DirectX.Direct3D.Texture t, int x, int y, int width, int height, int screenWidth, int screenHeight)
        {
            this.visiblePicture = new TileInstance[1];

            this.picTex = t;            
            this.imgWidth = 1;
            this.imgHeight = 1;       

            this.tileWidth = width;          
            this.tileHeight = height;              
            this.destWidth = screenWidth;    
            this.destHeight = screenHeight;

            tiles = new Rectangle[1];
            tiles[0] = new Rectangle(x,y,width,height);
        }

        public void CreatePictures(int width, int height, int leftOffset, int topOffset, int numTilesX, int numTilesY)
        {            
            
            // The tile counts are raised to what fits in the image and are never lowered. Example:
            // a 256-wide image with offset 0 and 64-wide tiles gives at least 4 columns.
            int TilesXCount = (this.imgWidth - leftOffset) / width;
            if (TilesXCount > numTilesX)
                numTilesX = TilesXCount;
            int TilesYCount = (this.imgHeight - topOffset) / height;
            if (TilesYCount > numTilesY)
                numTilesY = TilesYCount;
            tiles = new Rectangle[numTilesX * numTilesY];

            this.tileWidth = width;
            this.tileHeight = height;
            for (int y = 0; y < numTilesY; y++)
            {
                for (int x = 0; x < numTilesX; x++)
                {
                    int index = x + y * numTilesX;
                    // Tile origins start at leftOffset and topOffset.
                    this.tiles[index].X = (int)(leftOffset + (x * tileWidth));
                    this.tiles[index].Y = (int)(topOffset + (y * tileHeight));
                    this.tiles[index].Width = width;
                    this.tiles[index].Height = height;
                }
            }
        }   

        public void SetDestinationSize(float width, float height)
        {
            this.destWidth = width;
            this.destHeight = height;
            
        }

        /// <summary>
        /// This draws the image to the display. This has overridden to allow the picture to be drawn at a custom destination size.
        /// </summary>
        /// <param name="instances">Tile instances that specify which tiles of this image are to be drawn.</param>
        /// <param name="sprite">The sprite to draw the image with.</param>
        /// <param name="width">The width to draw the image.</param>
        /// <param name="height">The height to draw the image.</param>
        public void Draw(TileInstance[] instances, Microsoft.DirectX.Direct3D.Sprite sprite, float width, float height)
        {
            
            // Scale factor example: width 100 and tileWidth 32 gives (100+3)/32, about 3.22
            // rather than 3.125. The rounded extra pixel count widens tiles slightly so neighbours
            // overlap instead of leaving seams.
            sprite.Transform = Matrix.Scaling((width + (float)Math.Round(width / tileWidth)) / tileWidth, (height + (float)Math.Round(height / tileHeight)) / tileHeight, 1);

            // Positions are pre-transformed by the inverse so that tiles land at their unscaled
            // screen coordinates.
            var inv = Matrix.Invert(sprite.Transform);
            
            for ( int i = 0; i < instances.Length; i++)
            {
                
                // The half-pixel shift aligns texel centres with pixel centres.
                Vector3 pos = Vector3.TransformCoordinate(new Vector3((int)instances[i].X - 0.5f, (int)instances[i].Y - 0.5f, (int)instances[i].Z), inv);
                

                sprite.Draw(picTex, tiles[instances[i].TileIndex] ,Vector3.Empty , pos,System.Drawing.Color.White);
            }
        }
        /// <summary>
        /// This draws the tiles of this image whose tile index is in the given list.
        /// </summary>
        /// <param name="sprite">The sprite to draw the image with.</param>
        /// <param name="index">The tile indices to be drawn.</param>
        public void Draw(Microsoft.DirectX.Direct3D.Sprite sprite, int[] index)
        {
            
            for (int i = 0; i < visiblePicture.Length; i++)
            {
                for (int x = 0; x < index.Length; x++)
                {
                    if (visiblePicture[i].TileIndex == index[x])
                    {
                        // Each instance is drawn at its own size, and the scale is built from it.
                        destWidth = visiblePicture[i].W;
                        destHeight = visiblePicture[i].H;
                        sprite.Transform = Matrix.Scaling ((destWidth + (float)Math.Round(destWidth / tileWidth)) / tileWidth, (destHeight + (float)Math.Round(destHeight / tileHeight)) / tileHeight, 1);
                        var inv = Matrix.Invert(sprite.Transform);
                        Vector3 pos = Vector3.TransformCoordinate(new Vector3((int)visiblePicture[i].X - 0.5f, (int)visiblePicture[i].Y - 0.5f, (int)visiblePicture[i].Z), inv);

                        sprite.Draw(picTex, tiles[visiblePicture[i].TileIndex],Vector3.Empty, pos,System.Drawing.Color.White);
                        break;
                    }
                }
            }
        
        }

        public void Draw(Microsoft.DirectX.Direct3D.Sprite sprite)
        {
            sprite.Transform = Matrix.Scaling ((destWidth + (float)Math.Round(destWidth / tileWidth)) / tileWidth, (destHeight + (float)Math.Round(destHeight / tileHeight)) / tileHeight, 1);

            var inv = Matrix.Invert(sprite.Transform);
                   

            // Only uses the first visible instance and the first tile.
            Vector3 pos = Vector3.TransformCoordinate(new Vector3((int)visiblePicture[0].X - 0.5f, (int)visiblePicture[0].Y - 0.5f, (int)visiblePicture[0].Z), inv);            
            sprite.Draw(picTex, tiles[0],Vector3.Empty, pos,System.Drawing.Color.White);
        } 
    }

}
