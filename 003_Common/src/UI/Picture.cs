/*
 * Draws one textured sprite in a dialog, either a fixed region of a texture or the current cell of
 * an animated sheet. Render picks the source rectangle from the Animated texture settings. It then
 * passes that rectangle, the bounding box, tint colour, rotation and rotation axis to the parent
 * dialog's DrawSprite. Releasing the control's hot key raises its up event.
 */
using System;
using Microsoft.DirectX.Direct3D;
using System.Drawing;
using LESprite;
using Microsoft.DirectX;
using Common.Setting;

namespace Common.UI
{
    public class Picture : HotKeyControl
    {
        public Rectangle UVW;

        /// <summary>
        /// Rotation axis kept as a Vector2 for DrawSprite. The Axis property exposes it as
        /// whole-number points.
        /// </summary>
        private Vector2 axis;



        public Picture(Dialog parent)
            : base(parent)
        {
            controlType = ControlType.Picture;
            Rotation = 0.0f;
            axis = new Vector2();
        }


        public override void OnHotKeyUp()
        {
            RaiseUpEvent(this, true);
        }



        public override void Render(Device device, float elapsedTime)
        {
            if (!Visible && !App.ISEDITOR) return;

            if ((Texture.animated))
            {
                // Cells are counted row by row, with index = currentFrame + startCell. With
                // numColumns 4, currentFrame 2 and startCell 3 the index is 5, which gives row 1
                // and column 1. The source rectangle then starts at (Width, Height) and is one
                // cell in size.
                int row = Convert.ToInt32(Texture.currentFrame + Texture.startCell) / Texture.numColumns;
                int col = Convert.ToInt32(Texture.currentFrame + Texture.startCell) % Texture.numColumns;

                Rectangle UVW = new Rectangle(col * Texture.Width, row * Texture.Height,
                    Texture.Width, Texture.Height);

                parentDialog.DrawSprite(TextureManager.Textures[Texture.texure].Texture, UVW, boundingBox,
                    Color, Rotation,axis);

            }
            else
            {
                // Without animation, numRows and numColumns are used directly as the source
                // rectangle's X and Y, and Width and Height as its size.
                Rectangle UVW = new Rectangle(Texture.numRows, Texture.numColumns, Texture.Width, Texture.Height);
                parentDialog.DrawSprite(TextureManager.Textures[Texture.texure].Texture, UVW, boundingBox,
                    Color, Rotation,axis);
            }

        }


        #region Class Properties
        [GlobalizedPropertyGrid.GlobalizedCategory("Graphics")]
        [HelperPropertiesGrid.AnimatedTileEditor.OfdParamsAttribute("", "Picture Texture", "Media")]
        [System.ComponentModel.Editor(typeof(HelperPropertiesGrid.AnimatedTileEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Animated Texture { get; set; }

        [GlobalizedPropertyGrid.GlobalizedCategory("Graphics")]
        [System.ComponentModel.DisplayName("GraphicsColor")]
        public System.Drawing.Color Color { get; set; }

        [GlobalizedPropertyGrid.GlobalizedCategory("Layout")]
        [System.ComponentModel.DisplayName("RotationPic")]
        public float Rotation { get; set; }

        [GlobalizedPropertyGrid.GlobalizedCategory("Layout")]
        public System.Drawing.Point Axis
        {
            // The int cast truncates, so an axis of (2.7, -1.5) reads back as (2, -1).
            get { return new System.Drawing.Point((int)axis.X, (int)axis.Y); }
            set { axis = new Vector2(value.X, value.Y); }
        }


        public override System.Drawing.Size MinSize
        {
            // Reports -99999999 for both width and height, not a positive minimum.
            get { return new System.Drawing.Size(-99999999, -99999999); }
        }
        #endregion

    }
}
