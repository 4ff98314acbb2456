/*
 * Wraps another PropertyDescriptor so a property grid shows translated names and descriptions.
 * Every value operation is passed straight to the wrapped descriptor: get, set, reset, read-only
 * and should-serialize. DisplayName and Description take their lookup key from the property's
 * GlobalizedPropertyAttribute when it supplies one. Otherwise they build the key from the wrapped
 * descriptor's display name. The key is then looked up in the shared Lang with an "@" prefix, the
 * same form GlobalizedCategoryAttribute uses for categories.
 */
using System;
using System.Text;
using System.ComponentModel;

namespace GlobalizedPropertyGrid
{
	public class GlobalizedPropertyDescriptor : PropertyDescriptor
	{
		private PropertyDescriptor basePropertyDescriptor;

		/// <summary>
		/// The base constructor copies the wrapped descriptor's name and attributes into this
		/// descriptor's base state. The field keeps the wrapped descriptor so later calls can be
		/// forwarded to it.
		/// </summary>
		public GlobalizedPropertyDescriptor(PropertyDescriptor basePropertyDescriptor) : base(basePropertyDescriptor)
		{
			this.basePropertyDescriptor = basePropertyDescriptor;
		}

        public override AttributeCollection Attributes
        {
            get
            {
                // These are the wrapped descriptor's own attribute objects. Setting TableName
                // below changes those objects in place, and it happens again on every read of this
                // property.
                AttributeCollection attributes = basePropertyDescriptor.Attributes;
                foreach (Attribute attribute in attributes)
                {
                    if (attribute is GlobalizedCategoryAttribute)
                    {
                        ((GlobalizedCategoryAttribute)attribute).TableName = basePropertyDescriptor.ComponentType.Namespace + "." + basePropertyDescriptor.ComponentType.Name;
                    }
                }

                return attributes;
            }
        }

		public override bool CanResetValue(object component)
		{
			return basePropertyDescriptor.CanResetValue(component);
		}

		public override Type ComponentType
		{
			get
			{
				return basePropertyDescriptor.ComponentType;
			}
		}

		public override string DisplayName
		{
			get
			{
                string resourceTable = "";
                string resourceName = "";
                // Both the key and the table are read from the property's attributes; other
                // attribute types in the collection are passed over.
                foreach (Attribute attribute in basePropertyDescriptor.Attributes)
				{
                    // The check is on the exact type, so an attribute class derived from
                    // GlobalizedPropertyAttribute is not matched here.
                    if (attribute.GetType().Equals(typeof(GlobalizedPropertyAttribute)))
                    {
                        resourceName = ((GlobalizedPropertyAttribute)attribute).Name;
                        resourceTable = ((GlobalizedPropertyAttribute)attribute).Table;
                    }
				}

                if (resourceTable.Length == 0)
                {
                    GlobalizedObjectAttribute[] attrs = (GlobalizedObjectAttribute[])basePropertyDescriptor.ComponentType.GetCustomAttributes(typeof(GlobalizedObjectAttribute), false);
                    if (attrs.Length != 0)
                    {
                        resourceTable = attrs[0].Table;
                    }
                }

                if (resourceTable.Length == 0)
                {
                    resourceTable = basePropertyDescriptor.ComponentType.Namespace + "." + basePropertyDescriptor.ComponentType.Name;
                }

                // With no key from the attribute, the wrapped display name becomes the key. A
                // property shown as "Event" is looked up as "@Event".
                if (resourceName.Length == 0)
				{
                    resourceName = basePropertyDescriptor.DisplayName;
				}

                // Only the key reaches Lang.GetString; the "@" prefix is added here, not stored in
                // the attribute.
                return LESprite.ApplicationSettings.Lang.GetString("@" + resourceName);
            }
		}

		/// <summary>
		/// Follows the same steps as DisplayName, but reads the attribute's Description in place of
		/// its Name.
		/// </summary>
		public override string Description
		{
			get
			{
                string resourceTable = "";
                string resourceDescription = "";
                foreach (Attribute attribute in basePropertyDescriptor.Attributes)
                {
                    if (attribute.GetType().Equals(typeof(GlobalizedPropertyAttribute)))
                    {
                        resourceDescription = ((GlobalizedPropertyAttribute)attribute).Description;
                        resourceTable = ((GlobalizedPropertyAttribute)attribute).Table;
                    }
                }

                if (resourceTable.Length == 0)
                {
                    GlobalizedObjectAttribute[] attrs = (GlobalizedObjectAttribute[])basePropertyDescriptor.ComponentType.GetCustomAttributes(typeof(GlobalizedObjectAttribute), false);
                    if (attrs.Length != 0)
                    {
                        resourceTable = attrs[0].Table;
                    }
                }

                if (resourceTable.Length == 0)
                {
                    resourceTable = basePropertyDescriptor.ComponentType.Namespace + "." + basePropertyDescriptor.ComponentType.Name;
                }

                // The default description key is the display name with "Description" appended. A
                // property shown as "Circle" is looked up as "@CircleDescription".
                if (resourceDescription.Length == 0)
                {
                    resourceDescription = basePropertyDescriptor.DisplayName + "Description";
                }

                return LESprite.ApplicationSettings.Lang.GetString("@" + resourceDescription);
            }
		}

		/// <summary>
		/// Forwarded unchanged, so the wrapper never alters the values read from or written to the
		/// component.
		/// </summary>
		public override object GetValue(object component)
		{
			return basePropertyDescriptor.GetValue(component);     
		}

        public override bool IsReadOnly
		{
			get
			{
				return basePropertyDescriptor.IsReadOnly;
			}
		}

		public override string Name
		{
			get
			{
				return basePropertyDescriptor.Name;
			}
		}

		public override Type PropertyType
		{
			get
			{
				return basePropertyDescriptor.PropertyType;
			}
		}

		public override void ResetValue(object component)
		{
			basePropertyDescriptor.ResetValue(component);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return basePropertyDescriptor.ShouldSerializeValue(component);
		}

		public override void SetValue(object component, object value)
		{
			basePropertyDescriptor.SetValue(component, value);
		}
	}
}
