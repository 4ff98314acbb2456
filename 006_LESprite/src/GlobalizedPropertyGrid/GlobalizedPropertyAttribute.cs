/*
 * Tags a property with the resource keys the property grid uses for its shown name and
 * description, plus an optional table name. Each defaults to empty, and
 * GlobalizedPropertyDescriptor falls back to keys derived from the property when a key is empty.
 */
using System;

namespace GlobalizedPropertyGrid
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public class GlobalizedPropertyAttribute : Attribute
	{
		private string resourceName = "";
		private string resourceDescription = "";
        private string resourceTable = "";

		public GlobalizedPropertyAttribute(string name)
		{
			resourceName = name;
		}

		public string Name
		{
			get { return resourceName; }
            set { resourceName = value; }
		}

		public string Description
		{
            get { return resourceDescription; }
            set { resourceDescription = value; }
		}

        public string Table
        {
            get { return resourceTable; }
            set { resourceTable = value; }
        }
	}
}
