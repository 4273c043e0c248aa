using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using WelvaRa.Drawings;

namespace WelvaRa.Windows.Controls
{
	public class VectorImageControl : System.Windows.Forms.UserControl
	{
		public IVectorImage VectorImage;
		
		private Graphics g;
		private Bitmap bmp;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
				if (g != null) g.Dispose();
				if (bmp != null) bmp.Dispose();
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
			// 
			// VectorImageControl
			// 
			this.Name = "VectorImageControl";
			this.Size = new System.Drawing.Size(300, 200);
			this.SizeChanged += new System.EventHandler(this.VectorImageControl_SizeChanged);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.VectorImageControl_Paint);

		}
		#endregion

		private System.ComponentModel.Container components = null;

		public VectorImageControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}



		public void RedrawImage()
		{
			// A width or height of zero, as when the form is minimized, would make the Bitmap
			// constructor throw, so the last image is kept until the next resize.
			if(VectorImage!=null && this.Width > 0 && this.Height > 0)
			{
				VectorImage.Width = this.Width;
				VectorImage.Height = this.Height;

				// A new bitmap is allocated on every redraw at the control's current size, and the
				// previous one is released.
				if (bmp != null) bmp.Dispose();
				bmp = new Bitmap(this.Width,this.Height);
				using (Graphics g2 = System.Drawing.Graphics.FromImage(bmp))
					VectorImage.DrawToGraphics(g2, 0, 0);

				// The image is drawn at once through CreateGraphics; later paints use e.Graphics.
				if (this.g != null) this.g.Dispose();
				this.g = this.CreateGraphics();
				this.g.DrawImage(bmp,0,0,this.Width,this.Height);
			}
		}

		private void VectorImageControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Nothing is drawn until RedrawImage has run once with an image set.
			if(this.g!=null && bmp != null)
			{
				e.Graphics.DrawImage(bmp,0,0,this.Width, this.Height);
			}
		}

		private void VectorImageControl_SizeChanged(object sender, System.EventArgs e)
		{
			this.RedrawImage();
		}
	}
}
