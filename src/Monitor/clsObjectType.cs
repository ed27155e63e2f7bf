/*
 * Holds a name and value pair plus any object; funcGetObjType fills Name and Value from a feature.
 */
using System;

namespace Monitor
{
    public class clsObjectType
    {
        public string Name
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        public object Object
        {
            get;
            set;
        }
    }
}
