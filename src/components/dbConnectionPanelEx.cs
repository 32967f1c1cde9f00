/*
 * Extends the base connection panel with a database-name text box, default "PostServer", inside
 * groupBox2, and moves several base controls to make room. The trimmed name reaches the base class
 * through the getDBName override. GetCustomConnString builds a SQL Server style connection string
 * from the base Host, Login and Password plus any database name the caller passes.
 */
using System;
using System.Windows.Forms;
using System.Data.Common;
using System.Data.SqlClient;
using CommonLib;
using System.Drawing;

namespace CommonLib.components
{
    public class dbConnectionPanelEx : dbConnectionPanel
    {
        #region ================================= components  ====================================

        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbSOEDdbName; 
        private System.ComponentModel.IContainer components = null;
        #endregion  ================================= components  ====================================

        public dbConnectionPanelEx()
        {
            InitializeComponent();
        }

        #region  ====================== внешние функции ==================================

        /// <summary>
        /// Surrounding spaces are removed, so "  Sales " yields "Sales".
        /// </summary>
        protected override string getDBName()
        {
            return this.tbSOEDdbName.Text.Trim();
        }
        public string GetBaseName()
        {
            return this.getDBName();
        }
        public string GetCustomConnString(string dbName)
        {
            // Example: Host "srv", Login "app", Password "pw" and dbName "Archive" give "data
            // source=srv; user id=app; password=pw; initial catalog=Archive;".
            return String.Format("data source={0}; user id={1}; password={2}; initial catalog={3};", Host, Login, Password,dbName);
        }




        #endregion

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
            this.tbSOEDdbName = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCheckConnection
            // 
            btnCheckConnection.Location = new System.Drawing.Point(292, 108);
            // 
            // tbConnectionString
            // 
            this.tbConnectionString.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.tbConnectionString.Location = new System.Drawing.Point(15, 172);
            this.tbConnectionString.ReadOnly = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.tbSOEDdbName);
            this.groupBox2.Size = new System.Drawing.Size(474, 199);
            this.groupBox2.Controls.SetChildIndex(this.checkBox1, 0);
            this.groupBox2.Controls.SetChildIndex(this.linkLabel1, 0);
            this.groupBox2.Controls.SetChildIndex(this.btnCheckConnection, 0);
            this.groupBox2.Controls.SetChildIndex(this.tbConnectionString, 0);
            this.groupBox2.Controls.SetChildIndex(this.tbSOEDdbName, 0);
            this.groupBox2.Controls.SetChildIndex(this.label4, 0);
            this.groupBox2.Controls.SetChildIndex(this.tbHost, 0);
            this.groupBox2.Controls.SetChildIndex(this.tbLogin, 0);
            this.groupBox2.Controls.SetChildIndex(this.tbPassword, 0);
            this.groupBox2.Controls.SetChildIndex(this.btnMakeConStr, 0);
            this.groupBox2.Controls.SetChildIndex(this.tbTaxcode, 0);
            // 
            // linkLabel1
            // 
            linkLabel1.Location = new System.Drawing.Point(12, 136);
            // checkBox1
            // 
            checkBox1.Location = new System.Drawing.Point(15, 152);
            // tbSOEDdbName
            //
            this.tbSOEDdbName.Location = new System.Drawing.Point(79, 115);
            this.tbSOEDdbName.Name = "tbSOEDdbName";
            this.tbSOEDdbName.Size = new System.Drawing.Size(159, 20);
            this.tbSOEDdbName.TabIndex = 13;
            this.tbSOEDdbName.Text = "PostServer";
            // 
            // label4 // База СОЭД
            // 
            this.label4.AutoSize = true;
            this.label4.ForeColor = System.Drawing.Color.Black;
            this.label4.Location = new System.Drawing.Point(12, 118);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(61, 13);
            this.label4.TabIndex = 14;
            this.label4.Text = "Имя базы:";
            // 
            // dbConnectionPanelEx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "dbConnectionPanelEx";
            this.Size = new System.Drawing.Size(474, 199);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion реализация
    }
}
