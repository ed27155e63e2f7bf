/*
 * Keeps, once per type, a list of that type's public properties and marks which of them carry
 * [Key], so the reflection runs only on the first request. funcGet looks a type up by its short
 * name under one lock and builds and stores the entry if it is absent. It hands back an empty
 * entry when anything fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Monitor
{
    /// <summary>
    ///     Classe estática que possui um Buffer para guardar as Entities.
    /// </summary>
    public static class clsObjectBuffer
    {
        private static List<ObjItemBuffer> _ObjList;
        /// <summary>
        /// Guards both the lazy creation of _ObjList and the additions in funcGenerate, which is
        /// only called from inside this lock.
        /// </summary>
        private static object varObjLock = new object();

        public static ObjItemBuffer funcGet<T>()
        {
            return funcGet(typeof(T));
        }

        public static ObjItemBuffer funcGet(Type pObjType)
        {
            lock (varObjLock)
            {
                ObjItemBuffer itemToReturn = new ObjItemBuffer();
                try
                {
                    if (_ObjList == null)
                    {
                        _ObjList = new List<ObjItemBuffer>();
                    }
                    // Entries are matched by Type.Name only, so two types with the same name in
                    // different namespaces share the first entry built.
                    itemToReturn = _ObjList.FirstOrDefault(r => r.ObjName.Equals(pObjType.Name));
                    if (itemToReturn == null)
                    {
                        itemToReturn = funcGenerate(pObjType);
                    }
                    if (itemToReturn == null)
                    {
                        itemToReturn = new ObjItemBuffer();
                    }
                }
                catch
                {
                    // An error yields an empty entry with no fields instead of an exception.
                    itemToReturn = new ObjItemBuffer();
                }
                return itemToReturn;
            }
        }

        private static ObjItemBuffer funcGenerate(Type pObjType)
        {
            ObjItemBuffer clsItem = new ObjItemBuffer();
            // only need to store the objName one time
            clsItem.ObjName = pObjType.Name;
            PropertyInfo[] aObjProp = pObjType.GetProperties();

            foreach (var varProp in aObjProp)
            {
                // store each field of the object
                ObjFieldBuffer clsField = new ObjFieldBuffer();
                clsField.Name = varProp.Name;
                clsField.Property = varProp;
                foreach (var varPropAttributes in varProp.GetCustomAttributes(false))
                {
                    // The type comparison is exact: only KeyAttribute itself marks a key, not a
                    // subclass of it.
                    if (varPropAttributes.GetType() == typeof(KeyAttribute))
                    {
                        clsField.IsKey = true;
                        break;
                    }
                }
                clsItem.Fields.Add(clsField);
            }
            _ObjList.Add(clsItem);
            return clsItem;
        }
    }
}
