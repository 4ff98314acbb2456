/*
 * Gives a property grid this object's properties with each descriptor wrapped in
 * GlobalizedPropertyDescriptor, and passes every other part of the type description straight
 * through to TypeDescriptor. The filtered GetProperties does the wrapping, and the parameterless
 * overload calls it with an empty filter. Each TypeDescriptor call passes true for
 * noCustomTypeDesc, so it reads the type's own reflected description instead of calling back into
 * these methods.
 */
using System;
using System.ComponentModel;

namespace GlobalizedPropertyGrid
{
    /// <summary>
    /// Base of every object shown in a property grid: it hands the grid its properties wrapped in
    /// GlobalizedPropertyDescriptor, so names, descriptions and categories come from the language
    /// table. Everything else is the type's own description.
    /// </summary>
    [Serializable]
    public class GlobalizedObject : ICustomTypeDescriptor
    {
        public GlobalizedObject()
        {
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Passing true skips this ICustomTypeDescriptor; without it TypeDescriptor would call
            // this GetProperties again and recurse without end.
            PropertyDescriptorCollection baseProperties = TypeDescriptor.GetProperties(this, attributes, true);
            PropertyDescriptorCollection globalized = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor property in baseProperties)
            {
                globalized.Add(new GlobalizedPropertyDescriptor(property));
            }
            return globalized;
        }

        public PropertyDescriptorCollection GetProperties()
        {
            // An empty attribute array filters nothing out.
            return GetProperties(new Attribute[0]);
        }

        public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
        public string GetClassName() { return TypeDescriptor.GetClassName(this, true); }
        public string GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        public EventDescriptor GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
        public PropertyDescriptor GetDefaultProperty() { return TypeDescriptor.GetDefaultProperty(this, true); }
        public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
        public EventDescriptorCollection GetEvents() { return TypeDescriptor.GetEvents(this, true); }
        /// <summary>
        /// The grid reads and sets values on this object itself.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }
    }
}
