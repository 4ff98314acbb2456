/*
 * Tags a class with a resource table name that is set once in the constructor and only read
 * afterward.
 */
using System;

namespace GlobalizedPropertyGrid
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class GlobalizedObjectAttribute : Attribute
	{
        private string resourceTable = "";

        public GlobalizedObjectAttribute(string name)
		{
            resourceTable = name;
		}

        public string Table
        {
            get { return resourceTable; }
        }
	}
}
