using System.Windows.Forms;
using System.Drawing;

namespace SysFramework.Tools.SysButton
{
    public class SysLabel : Label
    {
        /// <summary>
        /// Holds pointer to the parent window which need to be shifted.
        /// </summary>
        private Control m_parent;
        private Point m_mouseDownLocation;
        internal bool m_movable;
        public bool Movable
        {
            get { return m_movable; }
            set { m_movable = value; }
        }
        public SysLabel()
            : base()
        {
            m_parent = null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            /// If the label is kept left mouse button is down and the value of
            /// movable  is true the the parent is moved.
            /// The new location of the parent is defined relative to the current mouse location
            if (e.Button == MouseButtons.Left)
            {
                if (m_parent != null)
                {
                    if (m_movable)
                    {
                        // Coordinates are relative to the label, which travels with the window, so
                        // the offset from the press point is the move. Pressed at X=10, now X=15:
                        // the window shifts 5 right.
                        m_parent.Left += e.X - m_mouseDownLocation.X;
                        m_parent.Top += e.Y - m_mouseDownLocation.Y;
                    }
                }
            }
        }

        /// <summary>
        /// Walks up to the control with no Parent; a null start leaves dragging off.
        /// </summary>
        private void getParentForm(Control p_control)
        {
            if (p_control != null)
            {
                if (p_control.Parent == null)
                {
                    m_parent = p_control;
                    return;
                }
                getParentForm(p_control.Parent);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (m_movable)
            {
                // Found once on the first movable press, then cached.
                if (m_parent == null)
                    getParentForm(this.Parent);
                if (e.Button == MouseButtons.Left)
                    m_mouseDownLocation = e.Location;
            }
        }
    }
}
