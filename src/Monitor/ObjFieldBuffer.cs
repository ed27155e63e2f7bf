/*
 * Describes one property: its name, whether it is a key, and the PropertyInfo through which it can
 * be read or written.
 */
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Monitor
{
    public class ObjFieldBuffer
    {
        public string Name { get; set; }
        public bool IsKey { get; set; }
        public PropertyInfo Property;
    }
}
