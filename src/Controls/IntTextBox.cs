using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace AVIndexer.Controls
{
    /// <summary>
    /// Component encapsulating more useful TextBox for usage of
    /// numbers only.
    /// </summary>
    public class IntTextBox : System.Windows.Forms.TextBox
    {
       
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Disposes the designer container before the base text box releases its window handle.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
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
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public IntTextBox()
        {            
            InitializeComponent();
        }

        #region AutoScaleMode appearance override
        /// <summary>
        /// Hides the inherited property with a setter that ignores its value, so designer-generated
        /// assignments have no effect.
        /// </summary>
        public AutoScaleMode AutoScaleMode
        {
            set
            {
                // nothing;
            }
        }
        #endregion

        #region OnKeyPress override
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Control characters such as backspace still pass, so editing works; pasted text is
            // not filtered here.
            if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }

            base.OnKeyPress(e);
        }
        #endregion


    }

}
