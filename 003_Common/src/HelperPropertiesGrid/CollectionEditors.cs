using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;

namespace HelperPropertiesGrid
{
    /// <summary>
    /// Edits a list property in the collection dialog, titled through the language table; the
    /// property's OfdParams attribute names the title, the help text and the type of new items.
    /// </summary>
    public class CustomCollectionEditor : CollectionEditor
    {
        [AttributeUsage(AttributeTargets.Property)]
        public sealed class OfdParamsAttribute : Attribute
        {
            public OfdParamsAttribute(string title, string info, Type itemType)
            {
                Title = title;
                Info = info;
                ItemType = itemType;
            }

            public string Title { get; private set; }
            public string Info { get; private set; }
            public Type ItemType { get; private set; }
        }

        public CustomCollectionEditor(Type type) : base(type)
        {
        }

        OfdParamsAttribute Params
        {
            get
            {
                return Context == null || Context.PropertyDescriptor == null ? null
                    : (OfdParamsAttribute)Context.PropertyDescriptor.Attributes[typeof(OfdParamsAttribute)];
            }
        }

        protected override Type CreateCollectionItemType()
        {
            return Params != null ? Params.ItemType : base.CreateCollectionItemType();
        }

        protected override CollectionForm CreateCollectionForm()
        {
            CollectionForm form = base.CreateCollectionForm();
            if (Params != null)
            {
                form.Text = LESprite.ApplicationSettings.Lang.GetString(Params.Title);
                form.HelpButton = false;
                form.AccessibleDescription = LESprite.ApplicationSettings.Lang.GetString(Params.Info);
            }
            return form;
        }
    }

    /// <summary>
    /// Shows a list in a property grid as its translated name and item count; the collection
    /// editor opens it.
    /// </summary>
    public class GlobalCollectionConverter : CollectionConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is ICollection)
            {
                return LESprite.ApplicationSettings.Lang.GetString("@Collection") + " (" + ((ICollection)value).Count + ")";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
