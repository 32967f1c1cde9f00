using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CommonLib.components
{
	/// <summary>
	/// Shows the image that BarcodeEAN8 produces for Code.
	/// </summary>
	public class Barcode : System.Windows.Forms.UserControl
	{
		private string code;
		public string Code
		{
			get
			{
				return code;
			}
			// Setting Code trims it and redraws at once. A null value throws at Trim.
			set
			{
				code = value.Trim();
				refresh();
			}
		}
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Barcode()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Set after InitializeComponent, because refresh needs pictureBox1 to exist.
			Code = "12345678";
		}

		private void refresh()
		{
			BarcodeEAN8 barcode = new BarcodeEAN8();
			pictureBox1.Image = barcode.Encode(Code.Trim());
			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.White;
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(74, 66);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// Barcode
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.pictureBox1);
			this.Name = "Barcode";
			this.Size = new System.Drawing.Size(82, 78);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		
	}
}
