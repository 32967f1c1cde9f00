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
            groupBox1 = new GroupBox();
            groupBox1.Location = new Point(5, 5);
            groupBox1.Size = new Size(ClientSize.Width - 10, ClientSize.Height - 45);
            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(groupBox1);

            btnOk = addButton("OK", Properties.Resources.button_ok, DialogResult.OK, 188);
            btnCancel = addButton("Отмена", Properties.Resources.cancel, DialogResult.Cancel, 94);
            AcceptButton = btnOk;
            CancelButton = btnCancel;
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// Кнопка у нижнего края, left - отступ ее левого края от правого края окна
        /// </summary>
        private Button addButton(string text, Image image, DialogResult result, int left)
        {
            Button b = new Button();
            b.Text = text;
            b.Image = image;
            b.ImageAlign = ContentAlignment.MiddleLeft;
            b.DialogResult = result;
            b.Size = new Size(88, 28);
            b.Location = new Point(ClientSize.Width - left, ClientSize.Height - 35);
            b.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.Add(b);
            return b;
        }

        public string TitleGroupBox
        {
            get { return groupBox1.Text; }
            set { groupBox1.Text = value; }
        }
    }
}
