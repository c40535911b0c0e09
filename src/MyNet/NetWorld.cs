/*
 * Keeps a NetWorld's scene objects in a NetObjectList keyed by a string ident. AddSceneObj creates
 * a NetWorldObj through the core and registers it, and the other methods remove, look up or count
 * entries by that ident.
 */
using System.Collections.Generic;

namespace MyNet
{
    public class NetWorld : NetObj
    {
        private NetObjectList m_Objects;

        public NetWorld()
        {
            m_Objects = new NetObjectList();
        }

        ~NetWorld()
        {

        }

        public NetWorldObj AddSceneObj(string object_ident)
        {
            NetWorldObj obj = GetCore().CreateEntity<NetWorldObj>();
            m_Objects.Add(object_ident, obj);

            return obj;
        }

        public bool RemoveSceneObj(string object_ident)
        {
            return m_Objects.Remove(object_ident);
        }

        public NetWorldObj GetSceneObjByIdent(string object_ident)
        {
            // The cast throws if the stored entry is not a NetWorldObj; in this class only
            // AddSceneObj adds entries, and it adds only NetWorldObj instances.
            return (NetWorldObj)m_Objects.GetObjectByIdent(object_ident);
        }

        public uint GetSceneObjCount()
        {
            return m_Objects.GetObjectCount();
        }
    };
}
