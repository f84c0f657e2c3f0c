using System.Drawing;
using System.Windows.Forms;

namespace SysFramework.Tools.SysButton
{
    public class SysLabel : Label
    {
		private Control m_parent;
        private Point PanelMouseDownLocation;
		internal bool m_movable;
		public bool Movable {
			get { return m_movable; }
			set { m_movable = value; }
		}
		public SysLabel()
        {
            m_parent = null;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Offsets are measured from the press point in label coordinates; since the label
            // moves with the window, each step adds only the new drift, so the pointer stays at
            // the same spot.
            if (e.Button == MouseButtons.Left && m_parent != null && m_movable) {
                m_parent.Left += e.X - PanelMouseDownLocation.X;
                m_parent.Top += e.Y - PanelMouseDownLocation.Y;
            }
        }
				
		private void getParentForm(Control p_control)
		{
			if (p_control != null) {
				// Climbs until a control has no parent, which becomes the moved window.
				if (p_control.Parent == null) {
					m_parent = p_control;
				} else getParentForm(p_control.Parent);
			}
		}
		
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (m_movable) {
				// The topmost ancestor is looked up once on the first press and cached; a label
				// with no parent never moves anything.
				if (m_parent == null) getParentForm(this.Parent);
				if (e.Button == MouseButtons.Left) PanelMouseDownLocation = e.Location;
			}
		}

    }
}
