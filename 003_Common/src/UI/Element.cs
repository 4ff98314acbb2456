using System;
using System.Collections;
using System.Drawing;
using Microsoft.DirectX.Direct3D;

namespace Common.UI
{
    /// <summary>
    /// A colour for every control state, and the colour shown now, which fades toward the colour
    /// of the state the control is in.
    /// </summary>
    public class BlendColor
    {
        /// <summary>How much of the old colour is left after a thirtieth of a second.</summary>
        const float Rate = 0.7f;

        /// <summary>One colour per ControlState, by its number.</summary>
        public ColorValue[] States = new ColorValue[Enum.GetValues(typeof(ControlState)).Length];

        public ColorValue Current;

        /// <summary>
        /// The same colour in every state but two: half as opaque when disabled, and clear when
        /// hidden. The colour shows at once.
        /// </summary>
        public void Initialize(ColorValue defaultColor)
        {
            for (int i = 0; i < States.Length; i++)
                States[i] = defaultColor;
            ColorValue disabled = defaultColor;
            disabled.Alpha *= 0.5f;
            States[(int)ControlState.Disabled] = disabled;
            States[(int)ControlState.Hidden] = new ColorValue(0, 0, 0, 0);
            Current = defaultColor;
        }

        /// <summary>Moves Current toward the state's colour for the time that passed.</summary>
        public void Blend(ControlState state, float elapsedTime)
        {
            if (elapsedTime <= 0)
                return;
            ColorValue target = States[(int)state];
            float t = 1f - (float)Math.Pow(Rate, 30f * elapsedTime);
            Current.Red += (target.Red - Current.Red) * t;
            Current.Green += (target.Green - Current.Green) * t;
            Current.Blue += (target.Blue - Current.Blue) * t;
            Current.Alpha += (target.Alpha - Current.Alpha) * t;
        }

        /// <summary>Shows the state's colour at once.</summary>
        public void Snap(ControlState state)
        {
            Current = States[(int)state];
        }

        public BlendColor Clone()
        {
            BlendColor copy = new BlendColor();
            Array.Copy(States, copy.States, States.Length);
            copy.Current = Current;
            return copy;
        }
    }

    /// <summary>
    /// One layer of a control's look: a rectangle of a style texture in a colour per state, and
    /// the font slot, colour and placement of text.
    /// </summary>
    public class Element
    {
        /// <summary>A slot in the dialog's texture list (Elements.textureList).</summary>
        public uint TextureIndex;
        /// <summary>A slot in the dialog's font list (Dialog.SetFont).</summary>
        public uint FontIndex;
        public DrawTextFormat textFormat = DrawTextFormat.Left;
        /// <summary>The part of the texture drawn, in texture pixels.</summary>
        public Rectangle textureRect;
        public BlendColor TextureColor = new BlendColor();
        public BlendColor FontColor = new BlendColor();

        public Element Clone()
        {
            Element copy = (Element)MemberwiseClone();
            copy.TextureColor = TextureColor.Clone();
            copy.FontColor = FontColor.Clone();
            return copy;
        }
    }

    /// <summary>A style's default element number ElementIndex for one kind of control.</summary>
    public class ElementHolder
    {
        public ControlType ControlType;
        public uint ElementIndex;
        public Element Element;

        public ElementHolder Clone()
        {
            ElementHolder copy = (ElementHolder)MemberwiseClone();
            copy.Element = Element == null ? null : Element.Clone();
            return copy;
        }
    }

    /// <summary>
    /// A GUI style: its textures, its default font, the default elements each kind of control
    /// starts with, and the caption's element. Current is the style new dialogs copy
    /// (GUISettings.Load sets it); each dialog keeps and may change its own copy.
    /// </summary>
    public class Elements
    {
        static readonly object currentKey = new object();
        static Elements current;

        /// <summary>Texture node numbers (DialogResourceManager) as boxed ints; slot 0 is the style's texture.</summary>
        public ArrayList textureList = new ArrayList();
        /// <summary>ElementHolder entries.</summary>
        public ArrayList defaultElementList = new ArrayList();
        public Element captionElement = new Element();
        /// <summary>The font node text is drawn with when nothing else names one.</summary>
        public int DefaultFont;

        /// <summary>The style new dialogs take: the one GUISettings loaded last, else the built-in one.</summary>
        public static Elements Current
        {
            get
            {
                lock (currentKey)
                {
                    if (current == null)
                        current = GUISettings.BuiltInStyle();
                    return current;
                }
            }
            set
            {
                lock (currentKey)
                {
                    current = value;
                }
            }
        }

        /// <summary>The default element of that kind and number; null when the style has none.</summary>
        public Element GetDefault(ControlType type, uint elementIndex)
        {
            foreach (ElementHolder holder in defaultElementList)
                if (holder.ControlType == type && holder.ElementIndex == elementIndex)
                    return holder.Element;
            return null;
        }

        /// <summary>Makes the element the default of that kind and number, replacing any before it.</summary>
        public void SetDefault(ControlType type, uint elementIndex, Element element)
        {
            foreach (ElementHolder holder in defaultElementList)
                if (holder.ControlType == type && holder.ElementIndex == elementIndex)
                {
                    holder.Element = element;
                    return;
                }
            ElementHolder added = new ElementHolder();
            added.ControlType = type;
            added.ElementIndex = elementIndex;
            added.Element = element;
            defaultElementList.Add(added);
        }

        /// <summary>A copy whose elements can change without touching this style.</summary>
        public Elements Clone()
        {
            Elements copy = new Elements();
            copy.textureList = new ArrayList(textureList);
            foreach (ElementHolder holder in defaultElementList)
                copy.defaultElementList.Add(holder.Clone());
            copy.captionElement = captionElement.Clone();
            copy.DefaultFont = DefaultFont;
            return copy;
        }
    }
}
