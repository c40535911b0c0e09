/*
 * Holds one scene object's last position state as plain fields. Each setter overwrites a whole
 * group (location, destination with speeds, link position), and each getter copies that group out
 * through out parameters. Nothing is computed or checked, so a getter returns exactly what the
 * last setter stored, or the fields' defaults before any set.
 */
namespace MyNet
{
    /// <summary>
    /// An object of the scene. Keeps the location, the destination with its speeds, the move mode
    /// and the link that the server last sent for it.
    /// </summary>
    public class NetWorldObj : NetObj
    {
        public NetWorldObj()
        {
            // The link ident starts as an empty string, not null, which Show treats as having no
            // link.
            m_strLinkIdent = "";
        }

        ~NetWorldObj()
        {

        }

        public void SetLocation(float x, float y, float z, float orient)
        {
            m_Location.X = x;
            m_Location.Y = y;
            m_Location.Z = z;
            m_Location.Orient = orient;
        }
        public void GetLocation(out float x, out float y, out float z, out float orient)
        {
            x = m_Location.X;
            y = m_Location.Y;
            z = m_Location.Z;
            orient = m_Location.Orient;
        }

        public void SetDestination(float x, float y, float z, float orient, float move_speed, float rotate_speed, float jump_speed, float gravity)
        {
            m_Dest.X = x;
            m_Dest.Y = y;
            m_Dest.Z = z;
            m_Dest.Orient = orient;
            m_Dest.MoveSpeed = move_speed;
            m_Dest.RotataSpeed = rotate_speed;
            m_Dest.JumpSpeed = jump_speed;
            m_Dest.Gravity = gravity;
        }
        public void GetDestination(out float x, out float y, out float z, out float orient, out float move_speed, out float rotate_speed, out float jump_speed, out float gravity)
        {
            x = m_Dest.X;
            y = m_Dest.Y;
            z = m_Dest.Z;
            orient = m_Dest.Orient;
            move_speed = m_Dest.MoveSpeed;
            rotate_speed = m_Dest.RotataSpeed;
            jump_speed = m_Dest.JumpSpeed;
            gravity = m_Dest.Gravity;
        }

        /// <summary>
        /// Mode is stored with the destination fields but is written only here. SetDestination
        /// leaves it unchanged, so a mode survives new destinations.
        /// </summary>
        public void SetMode(int mode)
        {
            m_Dest.Mode = mode;
        }
        public int GetMode()
        {
            return m_Dest.Mode;
        }

        public void SetLinkIdent(string value)
        {
            m_strLinkIdent = value;
        }
        public string GetLinkIdent()
        {
            return m_strLinkIdent;
        }

        /// <summary>
        /// The link position is kept apart from the location, and SetLinkIdent does not touch it,
        /// so the ident and the position are updated by separate calls.
        /// </summary>
        public void SetLinkPos(float x, float y, float z, float orient)
        {
            m_LinkPos.X = x;
            m_LinkPos.Y = y;
            m_LinkPos.Z = z;
            m_LinkPos.Orient = orient;
        }
        public void GetLinkPos(out float x, out float y, out float z, out float orient)
        {
            x = m_LinkPos.X;
            y = m_LinkPos.Y;
            z = m_LinkPos.Z;
            orient = m_LinkPos.Orient;
        }

        private outer_posi_t m_Location;
        private outer_dest_t m_Dest;
        private string m_strLinkIdent;
        private outer_posi_t m_LinkPos;
    };
}
