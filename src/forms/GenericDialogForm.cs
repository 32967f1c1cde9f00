using System.Drawing;
using System.Windows.Forms;

namespace CommonLib.forms
{
    /// <summary>
    /// Основа диалогов: рамка groupBox1 и кнопки OK / Отмена справа внизу.
    /// Наследник в своем дизайнере только меняет их размеры и положение.
    /// </summary>
    public class GenericDialogForm : Form
    {
        protected Button btnOk;
        protected Button btnCancel;
        protected GroupBox groupBox1;

        public GenericDialogForm()
        {
            btnOk = new Button();
            btnCancel = new Button();
            groupBox1 = new GroupBox();

            groupBox1.Location = new Point(5, 5);
            groupBox1.Size = new Size(ClientSize.Width - 10, ClientSize.Height - 45);
            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            btnOk.Text = "OK";
            btnOk.Image = Properties.Resources.button_ok;
            btnOk.ImageAlign = ContentAlignment.MiddleLeft;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Size = new Size(88, 28);
            btnOk.Location = new Point(ClientSize.Width - 188, ClientSize.Height - 35);
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            btnCancel.Text = "Отмена";
            btnCancel.Image = Properties.Resources.cancel;
            btnCancel.ImageAlign = ContentAlignment.MiddleLeft;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Size = new Size(88, 28);
            btnCancel.Location = new Point(ClientSize.Width - 94, ClientSize.Height - 35);
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Controls.Add(groupBox1);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            StartPosition = FormStartPosition.CenterParent;
        }

        public string TitleGroupBox
        {
            get { return groupBox1.Text; }
            set { groupBox1.Text = value; }
        }
    }
}
