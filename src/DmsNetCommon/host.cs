using System;
using System.Windows.Forms;

namespace DmsNetCommon
{
    /// <summary>
    /// Commands that the connector adds to the host's menu.
    /// </summary>
    public enum ItemId
    {
        ID_IMCONNECT,
        ID_IMOPEN,
        ID_IMSAVEAS,
        ID_IMPROPS
    }

    /// <summary>
    /// Texts and icons of the menu, looked up by resource name.
    /// </summary>
    public interface IResourceLoader
    {
        string GetString(string resName);
        System.Drawing.Bitmap GetBitmap(string resName);
    }

    /// <summary>
    /// One menu item: its command, resource names of text, tooltip and icons (32 and 16 px at 100/150/200%),
    /// and whether it works without a current document.
    /// </summary>
    public class MenuItemDefinition
    {
        public ItemId Id { get; private set; }
        public string Text { get; private set; }
        public string Tooltip { get; private set; }
        public bool Visible { get; private set; }
        public DMSConnector.CallbackType Callback { get; private set; }
        public string[] Icons32 { get; private set; }
        public string[] Icons16 { get; private set; }
        public bool NoDocumentNeeded { get; private set; }

        public MenuItemDefinition(ItemId id, string text, string tooltip, bool visible, DMSConnector.CallbackType callback,
            string icon32_100, string icon32_150, string icon32_200, string icon16_100, string icon16_150, string icon16_200,
            bool no_document_needed = false)
        {
            Id = id;
            Text = text;
            Tooltip = tooltip;
            Visible = visible;
            Callback = callback;
            Icons32 = new[] { icon32_100, icon32_150, icon32_200 };
            Icons16 = new[] { icon16_100, icon16_150, icon16_200 };
            NoDocumentNeeded = no_document_needed;
        }
    }

    /// <summary>
    /// The host's window handle as an owner for dialogs.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }
}
