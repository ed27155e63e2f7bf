using System;
using System.Collections.Generic;
using System.Linq;

namespace Monitor
{
    /// <summary>
    /// Result object carrying messages and named values; HasError and HasWarning are set as
    /// messages are added.
    /// </summary>
    public class clsReturn
    {
        public List<clsMessage> Messages = new List<clsMessage>();
        public List<clsValue> Values = new List<clsValue>();
        public Boolean HasError;
        public Boolean HasWarning;
        /// <summary>
        /// Set by an action that ran to its end.
        /// </summary>
        public Boolean ActionDone;
        /// <summary>
        /// Set by an action the user called off before its end.
        /// </summary>
        public Boolean UserCancel;

        /// <summary>
        /// Despite the name, this keeps overwriting, so it returns the last "W" message, or empty
        /// when there is none.
        /// </summary>
        public string FirstWarningMessage()
        {
            string MessageTexto = string.Empty;
            foreach (clsMessage Message in this.Messages)
            {
                if (Message.Type.ToUpper() == "W")
                {
                    MessageTexto = Message.Message;
                }
            }
            return MessageTexto;
        }
        /// <summary>
        /// Returns the last "E" message for the same reason, or empty when none exists.
        /// </summary>
        public string FirstErrorMessage()
        {
            string MessageTexto = string.Empty;
            foreach (clsMessage Message in this.Messages)
            {
                if (Message.Type.ToUpper() == "E")
                {
                    MessageTexto = Message.Message;
                }
            }
            return MessageTexto;
        }
        /// <summary>
        /// The text of the first message of any type, or empty.
        /// </summary>
        public string FirstMessage()
        {
            return FirstclsMessage().Message ?? string.Empty;
        }
        /// <summary>
        /// Never returns null; an empty message stands in when the list is empty.
        /// </summary>
        public clsMessage FirstclsMessage()
        {
            clsMessage Message = Messages.FirstOrDefault();
            if (Message == null) Message = new clsMessage("", "", "");

            return Message;
        }

        /// <summary>
        /// Insert throws if pPosition is outside 0..Count.
        /// </summary>
        public void AddMessage(Int32 pPosition, clsMessage pclsMessage)
        {
            Messages.Insert(pPosition, pclsMessage);

            // Type is uppercased, so "e" and "w" count too; a null Type throws.
            if (pclsMessage.Type.ToUpper() == "E") HasError = true;
            if (pclsMessage.Type.ToUpper() == "W") HasWarning = true;
        }
        public void AddMessage(clsMessage pclsMessage)
        {
            Messages.Add(pclsMessage);

            if (pclsMessage.Type.ToUpper() == "E") HasError = true;
            if (pclsMessage.Type.ToUpper() == "W") HasWarning = true;

        }
        /// <summary>
        /// Adds the exception as an error message carrying its text.
        /// </summary>
        public void AddException(Exception pException)
        {
            AddMessage(new clsMessage("E", "9999", pException.Message, pException));
        }
        public void AddRange(List<clsMessage> pMessageList)
        {
            if (pMessageList == null) return;
            foreach (clsMessage pMessage in pMessageList)
            {
                AddMessage(pMessage);
            }
        }
        /// <summary>
        /// Takes the messages and values (e.g. a scan's counters) of another result, and its
        /// user's cancel.
        /// </summary>
        public void AddRange(clsReturn pclsReturn)
        {
            if (pclsReturn == null) return;
            AddRange(pclsReturn.Messages);
            AddRange(pclsReturn.Values);
            UserCancel = UserCancel || pclsReturn.UserCancel;
        }
        public void AddRange(List<clsValue> pValueList)
        {
            if (pValueList == null) return;
            foreach (clsValue pValue in pValueList)
            {
                AddValue(pValue);
            }
        }
        /// <summary>
        /// HasError and HasWarning are reset as all messages are removed.
        /// </summary>
        public void ClearMessages()
        {
            Messages.Clear();
            HasError = false;
            HasWarning = false;
        }

        /// <summary>
        /// Values with no name are dropped silently, since lookups go by name.
        /// </summary>
        public void AddValue(clsValue pclsValue)
        {
            if (pclsValue == null) return;
            if (pclsValue.Name == null) return;
            Values.Add(pclsValue);
        }
        public void ClearValues()
        {
            Values.Clear();
        }
        /// <summary>
        /// Returns the first match, so duplicates by name are shadowed; a missing name gives empty,
        /// not null.
        /// </summary>
        public string GetValue(string pField)
        {
            clsValue Value = Values.FirstOrDefault(r => r.Name == pField);
            if (Value != null) return Value.Value;
            return string.Empty;
        }
        public Object GetObject(string pField)
        {
            clsValue Value = Values.FirstOrDefault(r => r.Name == pField);
            if (Value != null) return Value.ObjDoc;
            return null;
        }
        /// <summary>
        /// The object kept under the name when it is a T; null when it is missing or of another
        /// type.
        /// </summary>
        public T GetObject<T>(string pField) where T : class
        {
            return GetObject(pField) as T;
        }
        /// <summary>
        /// Whether a message carries the number, e.g. a SEFAZ status "656" or "138".
        /// </summary>
        public bool funcHasNumber(string pNumber)
        {
            return Messages.Any(r => clsFunction.IsEqual(r.Number, pNumber));
        }
        /// <summary>
        /// Whether a message points at the help topic, e.g. "DBA-ALREADY-IN-USE".
        /// </summary>
        public bool HasUserHelp(string pUserHelp)
        {
            return !clsFunction.IsEmpty(pUserHelp) && Messages.Any(r => clsFunction.IsEqual(r.UserHelp, pUserHelp, true));
        }
    }

    /// <summary>
    /// Type is expected to be "E" or "W" for the flags in clsReturn to react.
    /// </summary>
    public class clsMessage
    {
        public String Type;
        public String Message;
        public String Number;
        public Exception TExpection;

        public clsMessage(String pType, String pNumber, String pMessage,Exception pException = null)
        {
            Type = pType;
            Message = pMessage;
            Number = pNumber;
            TExpection = pException;
        }
        /// <summary>
        /// The help topic that tells the user what to do about the message (empty for none).
        /// </summary>
        public String UserHelp;

        public clsMessage(String pType, String pNumber, String pMessage, Exception pException, String pUserHelp)
            : this(pType, pNumber, pMessage, pException)
        {
            UserHelp = pUserHelp;
        }
    }
    /// <summary>
    /// Holds either a text Value or an object ObjDoc, depending on the constructor used.
    /// </summary>
    public class clsValue
    {
        public string Name;
        public string Value;
        public Object ObjDoc;

        public clsValue(string pName, string pValue)
        {
            Name = pName;
            Value = pValue;
        }
        public clsValue(string pName, Object pObjDoc)
        {
            Name = pName;
            ObjDoc = pObjDoc;
        }
    }
}
