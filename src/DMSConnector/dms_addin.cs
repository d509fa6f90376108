/*
 * Declares enums for connector callbacks, close reasons and open modes; CallbackType and
 * CloseReason carry fixed Guid attributes for COM interop.
 */
namespace DMSConnector
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("4156538E-D4FC-4CB8-AFB4-7CF4D656675B")]
    public enum CallbackType
    {
        CALLBACK_SEPARATOR  = 0,
        /// <summary>
        /// Members after the zero separator take consecutive values, so CALLBACK_OPEN is 1 and
        /// CALLBACK_ATTACHFROM is 6.
        /// </summary>
        CALLBACK_OPEN,
        CALLBACK_SAVE,
        CALLBACK_MENUITEM,
        CALLBACK_INSERTFROM,
        CALLBACK_EXTRACTTO,
        CALLBACK_ATTACHFROM
    };

    [Guid("679727AD-4DAC-42E0-8F96-4975B61F008B")]
    public enum CloseReason
    {
        CLOSE_NORMAL = 0,
        CLOSE_CANNOTOPEN = 1
    }

    public enum OpenMode
    {
        OPEN_NONE = 0,
        OPEN_READONLY,
        OPEN_READWRITE
    }
}
