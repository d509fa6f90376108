using System.Windows.Forms;

namespace iManage10
{
    /// <summary>
    /// Asks how a document that came from the server is saved back: as a new document, a new
    /// version, or over the original.
    /// </summary>
    public partial class SaveAsOptionsDlg : Form
    {
        public SaveAsOptionsDlg(string docInfo, bool canReplaceOriginal, bool canCreateNewVersion, SAVEASOPTION sao)
        {
            InitializeComponent();
            doc_info.Text = docInfo;
            new_version.Enabled = canCreateNewVersion;
            replace_original.Enabled = canReplaceOriginal;
            // A choice the document does not allow falls back to a new document.
            if (sao == SAVEASOPTION.SA_NEWVERSION && canCreateNewVersion)
            {
                new_version.Checked = true;
            }
            else if (sao == SAVEASOPTION.SA_REPLACEORIGINAL && canReplaceOriginal)
            {
                replace_original.Checked = true;
            }
            else
            {
                new_document.Checked = true;
            }
        }

        /// <summary>
        /// The checked choice.
        /// </summary>
        public SAVEASOPTION SaveAsOption
        {
            get
            {
                if (new_version.Checked) return SAVEASOPTION.SA_NEWVERSION;
                if (replace_original.Checked) return SAVEASOPTION.SA_REPLACEORIGINAL;
                return SAVEASOPTION.SA_NEWDOCUMENT;
            }
        }
    }
}
