namespace MyNet
{
    /// <summary>
    /// A view (container) with its capacity. Its items are kept the way NetWorld keeps its
    /// objects, each one created through the core.
    /// </summary>
    public class NetView : NetObj
    {
        private NetObjectList m_Objects;
        private int m_nCapacity;

        public NetView()
        {
            m_Objects = new NetObjectList();
        }

        ~NetView()
        {

        }

        public void SetCapacity(int value)
        {
            m_nCapacity = value;
        }
        public int GetCapacity()
        {
            return m_nCapacity;
        }

        public NetViewObj AddViewObj(string object_ident)
        {
            NetViewObj obj = GetCore().CreateEntity<NetViewObj>();
            m_Objects.Add(object_ident, obj);

            return obj;
        }

        public bool RemoveViewObj(string object_ident)
        {
            return m_Objects.Remove(object_ident);
        }

        /// <summary>
        /// If new_ident is taken, the two items swap their idents.
        /// </summary>
        public bool ChangeViewObj(string old_ident, string new_ident)
        {
            return m_Objects.Change(old_ident, new_ident);
        }

        public NetViewObj GetViewObjByIdent(string object_ident)
        {
            return (NetViewObj)m_Objects.GetObjectByIdent(object_ident);
        }
    };
}
