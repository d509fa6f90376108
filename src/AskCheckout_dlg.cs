using System.Windows.Forms;

namespace iManage10
{
    /// <summary>
    /// Asks whether the opened document is checked out; answers Yes or No.
    /// </summary>
    public partial class AskCheckout_dlg : Form
    {
        public AskCheckout_dlg()
        {
            InitializeComponent();
        }
    }
}
