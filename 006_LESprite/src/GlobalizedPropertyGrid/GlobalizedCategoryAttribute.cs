/*
 * Supplies a property-grid category whose shown text is translated, replacing the base lookup with
 * one that goes through the application's shared Lang instance.
 */
using System;
using System.Text;

namespace GlobalizedPropertyGrid
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class GlobalizedCategoryAttribute : System.ComponentModel.CategoryAttribute
    {
        private string table = "";

        public GlobalizedCategoryAttribute()
        {
        }

        public GlobalizedCategoryAttribute(string name)
            : base(name)
        {
        }

        public string TableName
        {
            get { return table; }
            set { table = value; }
        }

        protected override string GetLocalizedString(string value)
        {
            return LESprite.ApplicationSettings.Lang.GetString("@" + value);
        }
    }
}
