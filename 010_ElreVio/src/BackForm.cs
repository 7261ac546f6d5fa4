/*
 * A black WinForms form whose only child is a LinkLabel filling it. PPTHwndHost uses it as the
 * native child window that hosts the slide viewer. The label shows a status text over that area,
 * and the host rewrites the label's text and click handler as playback starts and ends.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ElreVio
{
	/// <summary>
	/// BackForm 的摘要说明。
	/// </summary>
	public class BackForm :  System.Windows.Forms.Form 
	{
		public System.Windows.Forms.LinkLabel llblEnd;
		/// <summary>
		/// 必需的设计器变量。/
		/// </summary>
		private System.ComponentModel.Container components = null;

		public BackForm()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}


        /// <summary>
        /// 窗口大小改变的时候，
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Centres the label in the form. For example, a 284-wide form with a 100-wide label
            // gives left = (int)(0.5 * 184) = 92.
            int left = (int)(0.5 * (this.Width - this.llblEnd.Width));
            int top = (int)(0.5 * (this.Height- this.llblEnd.Height));
            this.llblEnd.Location = new Point(left, top);
        }

		/// <summary>
		/// 清理所有正在使用的资源。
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

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
            this.llblEnd = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // llblEnd
            // <summary>
            /// 在窗体上显示图像或文本的标签。
            /// 覆盖ppt窗口
            /// </summary>
            // 
            this.llblEnd.ActiveLinkColor = System.Drawing.Color.Blue;
            this.llblEnd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.llblEnd.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.llblEnd.LinkColor = System.Drawing.Color.White;
            this.llblEnd.Location = new System.Drawing.Point(0, 0);
            this.llblEnd.Margin = new System.Windows.Forms.Padding(0);
            this.llblEnd.Name = "llblEnd";
            this.llblEnd.Size = new System.Drawing.Size(284, 262);
            this.llblEnd.TabIndex = 0;
            this.llblEnd.TabStop = true;
            this.llblEnd.Text = "正在加载中…";
            this.llblEnd.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.llblEnd.VisitedLinkColor = System.Drawing.Color.Blue;
            // 
            // BackForm
            // <summary>
            /// base form with a client area (the part of the window within borders),
            ///  caption (title bar), icon, and ,default window processing;
            /// </summary>
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.llblEnd);
            this.Name = "BackForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "BackForm";
            this.ResumeLayout(false);
        }
        #endregion
    }

}
