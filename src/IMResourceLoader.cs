/*
 * Supplies the connector's menu items, and looks up localized strings and bitmaps by resource name
 * in the project's generated resource class. The static menuDefinitions table pairs each command
 * with its text keys, callback type and image keys. The two getters resolve such keys at run time.
 */
using System.Text;
using DmsNetCommon;
using iManage10;
using System.Drawing;
using iManage10.Properties;

namespace iManage10
{
    public class IMResourceLoader : IResourceLoader
    {
        /// <summary>
        /// Each entry links an ItemId to the resource keys of its caption and tooltip, a callback
        /// type, and six image resource names. The connect and open entries pass one extra trailing
        /// true that the save and properties entries leave out.
        /// </summary>
        public static MenuItemDefinition[] menuDefinitions =
        {
            new MenuItemDefinition(ItemId.ID_IMCONNECT, "MenuConnect", "MenuConnectTooltip", true, DMSConnector.CallbackType.CALLBACK_MENUITEM,
                 "im_connect_32_100", "im_connect_32_150", "im_connect_32_200", "im_connect_16_100", "im_connect_16_150", "im_connect_16_200", true),
            new MenuItemDefinition(ItemId.ID_IMOPEN, "MenuOpen", "MenuOpenTooltip", true, DMSConnector.CallbackType.CALLBACK_OPEN,
                 "im_open_32_100", "im_open_32_150", "im_open_32_200", "im_open_16_100", "im_open_16_150", "im_open_16_200", true),
            new MenuItemDefinition(ItemId.ID_IMSAVEAS, "MenuSave", "MenuSaveTooltip", true, DMSConnector.CallbackType.CALLBACK_SAVE,
                 "im_save_32_100", "im_save_32_150", "im_save_32_200", "im_save_16_100", "im_save_16_150", "im_save_16_200"),
            new MenuItemDefinition(ItemId.ID_IMPROPS, "MenuDocProps", "MenuDocPropsTooltip", true, DMSConnector.CallbackType.CALLBACK_MENUITEM,
                 "im_options_32_100", "im_options_32_150", "im_options_32_200", "im_options_16_100", "im_options_16_150", "im_options_16_200")
        };
        /// <summary>
        /// A null or empty name yields an empty string. Any other name goes to the ResourceManager,
        /// which returns null when no string has that key.
        /// </summary>
        public string GetString(string resName)
        {
            if (!string.IsNullOrEmpty(resName))
            {
                return iManage10.Properties.Resources.ResourceManager.GetString(resName);
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns null for a null or empty name. Because of the as cast, it also returns null when
        /// the resource is missing or is not a Bitmap.
        /// </summary>
        public Bitmap GetBitmap(string resName)
        {
            if (string.IsNullOrEmpty(resName))
                return null;
            return iManage10.Properties.Resources.ResourceManager.GetObject(resName) as Bitmap;
        }
    }
}
