/*
 * Groups the ObjFieldBuffer entries of one object named by ObjName.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace Monitor
{
    public class ObjItemBuffer
    {
        public List<ObjFieldBuffer> Fields { get; set; }
        public string ObjName;

        public ObjItemBuffer ()
        {
            // Starting with an empty list lets callers Add without a null check.
            Fields = new List<ObjFieldBuffer> ();
        }
    }
}
