using CommonLib;
using CommonLib.util;

namespace CommonLib.components
{
    partial class dbConnectionPanel
    {
        /// <summary> 
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором компонентов

        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.groupBox_типбазы = new System.Windows.Forms.GroupBox();
            this.rbSoed = new System.Windows.Forms.RadioButton();
            this.rbSao = new System.Windows.Forms.RadioButton();
            this.lblTaxcode = new System.Windows.Forms.Label();
            this.tbTaxcode = new System.Windows.Forms.TextBox();
            this.btnCheckConnection = new System.Windows.Forms.Button();
            this.tbConnectionString = new System.Windows.Forms.TextBox();
            this.btnMakeConStr = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.tbLogin = new System.Windows.Forms.TextBox();
            this.tbHost = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox2.SuspendLayout();
            this.groupBox_типбазы.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.checkBox1);
            this.groupBox2.Controls.Add(this.linkLabel1);
            this.groupBox2.Controls.Add(this.groupBox_типбазы);
            this.groupBox2.Controls.Add(this.lblTaxcode);
            this.groupBox2.Controls.Add(this.tbTaxcode);
            this.groupBox2.Controls.Add(this.btnCheckConnection);
            this.groupBox2.Controls.Add(this.tbConnectionString);
            this.groupBox2.Controls.Add(this.btnMakeConStr);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.tbPassword);
            this.groupBox2.Controls.Add(this.tbLogin);
            this.groupBox2.Controls.Add(this.tbHost);
            this.groupBox2.ForeColor = System.Drawing.Color.Blue;
            this.groupBox2.Location = new System.Drawing.Point(4, 6);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(462, 172);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Настройка подключения";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(15, 149);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(80, 17);
            this.checkBox1.TabIndex = 14;
            this.checkBox1.Text = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.Visible = false;
            this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(12, 133);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(171, 13);
            this.linkLabel1.TabIndex = 13;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "NT - аутентификация (включить)";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // groupBox_типбазы
            // 
            this.groupBox_типбазы.Controls.Add(this.rbSoed);
            this.groupBox_типбазы.Controls.Add(this.rbSao);
            this.groupBox_типбазы.ForeColor = System.Drawing.Color.Black;
            this.groupBox_типбазы.Location = new System.Drawing.Point(324, 19);
            this.groupBox_типбазы.Name = "groupBox_типбазы";
            this.groupBox_типбазы.Size = new System.Drawing.Size(129, 51);
            this.groupBox_типбазы.TabIndex = 12;
            this.groupBox_типбазы.TabStop = false;
            this.groupBox_типбазы.Text = "Тип базы";
            // 
            // rbSoed
            // 
            this.rbSoed.AutoSize = true;
            this.rbSoed.Location = new System.Drawing.Point(65, 23);
            this.rbSoed.Name = "rbSoed";
            this.rbSoed.Size = new System.Drawing.Size(56, 17);
            this.rbSoed.TabIndex = 1;
            this.rbSoed.Text = "СОЭД";
            this.rbSoed.UseVisualStyleBackColor = true;
            this.rbSoed.CheckedChanged += new System.EventHandler(this.rbSoed_CheckedChanged);
            // 
            // rbSao
            // 
            this.rbSao.AutoSize = true;
            this.rbSao.Checked = true;
            this.rbSao.Location = new System.Drawing.Point(12, 23);
            this.rbSao.Name = "rbSao";
            this.rbSao.Size = new System.Drawing.Size(47, 17);
            this.rbSao.TabIndex = 0;
            this.rbSao.TabStop = true;
            this.rbSao.Text = "САО";
            this.rbSao.UseVisualStyleBackColor = true;
            this.rbSao.CheckedChanged += new System.EventHandler(this.rbSao_CheckedChanged);
            // 
            // lblTaxcode
            // 
            this.lblTaxcode.AutoSize = true;
            this.lblTaxcode.ForeColor = System.Drawing.Color.Black;
            this.lblTaxcode.Location = new System.Drawing.Point(241, 28);
            this.lblTaxcode.Name = "lblTaxcode";
            this.lblTaxcode.Size = new System.Drawing.Size(48, 13);
            this.lblTaxcode.TabIndex = 11;
            this.lblTaxcode.Text = "Код НО:";
            // 
            // tbTaxcode
            // 
            this.tbTaxcode.ForeColor = System.Drawing.Color.Black;
            this.tbTaxcode.Location = new System.Drawing.Point(244, 49);
            this.tbTaxcode.MaxLength = 4;
            this.tbTaxcode.Name = "tbTaxcode";
            this.tbTaxcode.Size = new System.Drawing.Size(68, 20);
            this.tbTaxcode.TabIndex = 10;
            this.tbTaxcode.TextChanged += new System.EventHandler(this.tbTaxcode_TextChanged);
            // 
            // btnCheckConnection
            // 
            this.btnCheckConnection.Enabled = false;
            this.btnCheckConnection.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnCheckConnection.ForeColor = System.Drawing.Color.Black;
            this.btnCheckConnection.Location = new System.Drawing.Point(292, 128);
            this.btnCheckConnection.Name = "btnCheckConnection";
            this.btnCheckConnection.Size = new System.Drawing.Size(161, 23);
            this.btnCheckConnection.TabIndex = 8;
            this.btnCheckConnection.Text = "Проверить подключение";
            this.btnCheckConnection.UseVisualStyleBackColor = true;
            this.btnCheckConnection.Click += new System.EventHandler(this.btnCheckConnection_Click);
            // 
            // tbConnectionString
            // 
            this.tbConnectionString.ForeColor = System.Drawing.Color.Black;
            this.tbConnectionString.Location = new System.Drawing.Point(15, 102);
            this.tbConnectionString.Name = "tbConnectionString";
            this.tbConnectionString.Size = new System.Drawing.Size(438, 20);
            this.tbConnectionString.TabIndex = 7;
            this.tbConnectionString.TextChanged += new System.EventHandler(this.tbConnectionString_TextChanged);
            // 
            // btnMakeConStr
            // 
            this.btnMakeConStr.ForeColor = System.Drawing.Color.Black;
            this.btnMakeConStr.Location = new System.Drawing.Point(244, 74);
            this.btnMakeConStr.Name = "btnMakeConStr";
            this.btnMakeConStr.Size = new System.Drawing.Size(209, 23);
            this.btnMakeConStr.TabIndex = 6;
            this.btnMakeConStr.Text = "Собрать строку подключения";
            this.btnMakeConStr.UseVisualStyleBackColor = true;
            this.btnMakeConStr.Click += new System.EventHandler(this.btnMakeConStr_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.Black;
            this.label3.Location = new System.Drawing.Point(11, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(48, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Пароль:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Black;
            this.label2.Location = new System.Drawing.Point(11, 54);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Логин:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(11, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(101, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Доменное имя/IP:";
            // 
            // tbPassword
            // 
            this.tbPassword.ForeColor = System.Drawing.Color.Black;
            this.tbPassword.Location = new System.Drawing.Point(115, 76);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(123, 20);
            this.tbPassword.TabIndex = 2;
            this.tbPassword.TextChanged += new System.EventHandler(this.tbPassword_TextChanged);
            // 
            // tbLogin
            // 
            this.tbLogin.ForeColor = System.Drawing.Color.Black;
            this.tbLogin.Location = new System.Drawing.Point(115, 50);
            this.tbLogin.Name = "tbLogin";
            this.tbLogin.Size = new System.Drawing.Size(123, 20);
            this.tbLogin.TabIndex = 1;
            this.tbLogin.TextChanged += new System.EventHandler(this.tbLogin_TextChanged);
            // 
            // tbHost
            // 
            this.tbHost.ForeColor = System.Drawing.Color.Black;
            this.tbHost.Location = new System.Drawing.Point(115, 25);
            this.tbHost.Name = "tbHost";
            this.tbHost.Size = new System.Drawing.Size(123, 20);
            this.tbHost.TabIndex = 0;
            this.tbHost.TextChanged += new System.EventHandler(this.tbIP_TextChanged);
            // 
            // dbConnectionPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Name = "dbConnectionPanel";
            this.Size = new System.Drawing.Size(474, 181);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox_типбазы.ResumeLayout(false);
            this.groupBox_типбазы.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        protected System.Windows.Forms.GroupBox groupBox2;
        protected System.Windows.Forms.Button btnCheckConnection;
        protected System.Windows.Forms.TextBox tbConnectionString;
        protected System.Windows.Forms.Button btnMakeConStr;
        protected System.Windows.Forms.TextBox tbPassword;
        protected System.Windows.Forms.TextBox tbLogin;
        protected System.Windows.Forms.TextBox tbHost;
        protected System.Windows.Forms.TextBox tbTaxcode;
        protected System.Windows.Forms.RadioButton rbSoed;
        protected System.Windows.Forms.RadioButton rbSao;
        protected System.Windows.Forms.GroupBox groupBox_типбазы;
        protected System.Windows.Forms.LinkLabel linkLabel1;

        protected System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.ToolTip toolTip1;
        protected System.Windows.Forms.Label label3;
        protected System.Windows.Forms.Label label2;
        protected System.Windows.Forms.Label label1;
        protected System.Windows.Forms.Label lblTaxcode;
        
        

    }
}
