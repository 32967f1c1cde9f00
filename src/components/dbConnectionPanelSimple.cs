/*
 * A reduced form of the base connection panel. InitializeComponent hides the tax code, the
 * connection-string button and the base-type group, adds a base-name box and docks a label at the
 * bottom. Each edit of host, login, password or base name rebuilds the connection string into the
 * hidden text box and that label. The base name is saved to and read from XML along with the base
 * fields.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Data.Common;
using System.Data.SqlClient;
using CommonLib;
using System.Drawing;

namespace CommonLib.components
{
    public class dbConnectionPanelSimple : dbConnectionPanel
    {
        #region private Field

        private System.Windows.Forms.TextBox tbBaseName;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5; 

        #endregion private Field
        #region ================================= components  ====================================

        private System.ComponentModel.IContainer components = null;
        #endregion  ================================= components  ====================================

        public dbConnectionPanelSimple()
        {
            InitializeComponent();
            // The base-type group is hidden, so the type is set here instead of being chosen by
            // the user.
            BaseType = TypeOfBase.SOED;
            // Replaces the designer placeholder until the first edit fills the label.
            label5.Text =  "";
        }

        #region  ====================== внешние функции ==================================

        public void setButtEnable(bool en)
        {
            this.btnCheckConnection.Enabled = en;
        }


        public string BaseName
        {
            get { return this.tbBaseName.Text;}
            set { this.tbBaseName.Text = value;}
        }

        #endregion внешние функции
        #region  ========================= xml ========================

        protected override void readFieldsFromXml(XmlNode node)
        {
            base.readFieldsFromXml(node);
            // Setting the text fires tbHost_TextChanged, so loading also rebuilds the connection
            // string; a missing attribute keeps the current name.
            if (node.Attributes["baseName"] != null) tbBaseName.Text = node.Attributes["baseName"].Value;
        }

        protected override void writeFields(XmlTextWriter w)
        {
            base.writeFields(w);
            // XmlTextWriter accepts attributes only while a start tag is open, so that element
            // must still be open when base.writeFields returns.
            w.WriteAttributeString("baseName", tbBaseName.Text);
        }
        #endregion xml


        private void tbHost_TextChanged(object sender, EventArgs e)
        {
            // Example: host "srv", login "app", password "pw" and base "Main" give "data
            // source=srv; user id=app; password=pw; initial catalog=Main;".
            tbConnectionString.Text = String.Format("data source={0}; user id={1}; password={2}; initial catalog={3};", tbHost.Text, tbLogin.Text, tbPassword.Text,tbBaseName.Text);
            label5.Text = tbConnectionString.Text;
        }

        private void btnCheckConnection_Click(object sender, EventArgs e)
        {

        }

        private void groupBox2_Enter(object sender, EventArgs e)
        {

        }


        #region  component Dispose


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion component Dispose

        #region ================================= InitializeComponent ====================================
        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.label4 = new System.Windows.Forms.Label();
            this.tbBaseName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox2.SuspendLayout();
            this.groupBox_типбазы.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCheckConnection
            // 
            this.btnCheckConnection.Enabled = true;
            this.btnCheckConnection.Location = new System.Drawing.Point(244, 90);
            this.btnCheckConnection.Click += new System.EventHandler(this.btnCheckConnection_Click);
            // 
            // tbConnectionString
            // 
            this.tbConnectionString.Location = new System.Drawing.Point(338, 19);
            this.tbConnectionString.Size = new System.Drawing.Size(25, 20);
            this.tbConnectionString.Visible = false;
            // 
            // btnMakeConStr
            // 
            this.btnMakeConStr.Location = new System.Drawing.Point(486, 74);
            this.btnMakeConStr.Size = new System.Drawing.Size(174, 23);
            this.btnMakeConStr.Visible = false;
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(115, 94);
            this.tbPassword.TextChanged += new System.EventHandler(this.tbHost_TextChanged);
            // 
            // tbLogin
            // 
            this.tbLogin.Location = new System.Drawing.Point(115, 68);
            this.tbLogin.TextChanged += new System.EventHandler(this.tbHost_TextChanged);
            // 
            // tbHost
            // 
            this.tbHost.Location = new System.Drawing.Point(115, 43);
            this.tbHost.TextChanged += new System.EventHandler(this.tbHost_TextChanged);
            // 
            // tbTaxcode
            // 
            this.tbTaxcode.Location = new System.Drawing.Point(486, 49);
            this.tbTaxcode.Visible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.tbBaseName);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Enter += new System.EventHandler(this.groupBox2_Enter);
            this.groupBox2.Controls.SetChildIndex(this.tbHost, 0);
            this.groupBox2.Controls.SetChildIndex(this.tbLogin, 0);
            this.groupBox2.Controls.SetChildIndex(this.tbPassword, 0);
            this.groupBox2.Controls.SetChildIndex(this.label1, 0);
            this.groupBox2.Controls.SetChildIndex(this.label2, 0);
            this.groupBox2.Controls.SetChildIndex(this.label3, 0);
            this.groupBox2.Controls.SetChildIndex(this.btnMakeConStr, 0);
            this.groupBox2.Controls.SetChildIndex(this.tbConnectionString, 0);
            this.groupBox2.Controls.SetChildIndex(this.btnCheckConnection, 0);
            this.groupBox2.Controls.SetChildIndex(this.tbTaxcode, 0);
            this.groupBox2.Controls.SetChildIndex(this.lblTaxcode, 0);
            this.groupBox2.Controls.SetChildIndex(this.groupBox_типбазы, 0);
            this.groupBox2.Controls.SetChildIndex(this.linkLabel1, 0);
            this.groupBox2.Controls.SetChildIndex(this.checkBox1, 0);
            this.groupBox2.Controls.SetChildIndex(this.label4, 0);
            this.groupBox2.Controls.SetChildIndex(this.tbBaseName, 0);
            this.groupBox2.Controls.SetChildIndex(this.label5, 0);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(10, 98);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(10, 72);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 47);
            // 
            // lblTaxcode
            // 
            this.lblTaxcode.Location = new System.Drawing.Point(483, 28);
            this.lblTaxcode.Visible = false;
            // 
            // groupBox_типбазы
            // 
            this.groupBox_типбазы.Location = new System.Drawing.Point(566, 19);
            this.groupBox_типбазы.Size = new System.Drawing.Size(23, 51);
            this.groupBox_типбазы.Visible = false;
            // 
            // linkLabel1
            // 
            this.linkLabel1.Location = new System.Drawing.Point(485, 47);
            this.linkLabel1.Visible = false;
            // 
            // checkBox1
            // 
            this.checkBox1.Location = new System.Drawing.Point(488, 63);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.Color.Black;
            this.label4.Location = new System.Drawing.Point(10, 20);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(35, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "База:";
            // 
            // tbBaseName
            // 
            this.tbBaseName.Location = new System.Drawing.Point(115, 17);
            this.tbBaseName.Name = "tbBaseName";
            this.tbBaseName.Size = new System.Drawing.Size(123, 20);
            this.tbBaseName.TabIndex = 16;
            this.tbBaseName.TextChanged += new System.EventHandler(this.tbHost_TextChanged);
            // 
            // label5
            // 
            this.label5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label5.ForeColor = System.Drawing.Color.Black;
            this.label5.Location = new System.Drawing.Point(3, 120);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(468, 58);
            this.label5.TabIndex = 17;
            this.label5.Text = "label5";
            // 
            // dbConnectionPanelSimple
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "dbConnectionPanelSimple";
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox_типбазы.ResumeLayout(false);
            this.groupBox_типбазы.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion реализация
    }
}
