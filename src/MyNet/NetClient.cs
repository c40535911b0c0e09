/*
 * Holds one client's session state: the player ident, the account, a byte array, the current
 * NetWorld scene and a set of NetView objects registered under idents chosen by the caller. Views
 * are made by the core's entity factory and kept in a NetObjectList. They are then found by ident
 * to return the view itself, its GAMEID, or the GAMEID of one of its items, with GAMEID.zero when
 * either lookup misses. Scene lookups return null or false while no scene is set, and Shut calls
 * ClearAll to drop the scene and every view.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyNet
{
    public class NetClient: IEntity
    {
        public NetClient()
        {
            m_Views = new NetObjectList();
        }
        ~NetClient()
        {
        }

        //////////////////////////////////////////////////////////////////////////

        public override bool Init(IMarsList args)
        {
            return true;
        }
        //////////////////////////////////////////////////////////////////////////

        public override bool Shut()
        {
            ClearAll();
            return true;
        }
        //////////////////////////////////////////////////////////////////////////

        public void SetPlayerIdent(string value)
        {
            m_strPlayerIdent = value;
        }
        public string GetPlayerIdent()
        {
            return m_strPlayerIdent;
        }
        //////////////////////////////////////////////////////////////////////////

        public void SetVaildString(byte[] value)
        {
            m_strVaildString = value;
        }
        public byte[] GetVaildString()
        {
            return m_strVaildString;
        }
        //////////////////////////////////////////////////////////////////////////

        public void SetAccount(string value)
        {
            m_strAccount = value;
        }
        public string GetAccount()
        {
            return m_strAccount;
        }

        //////////////////////////////////////////////////////////////////////////

        public NetWorld CreateScene(string player_ident)
        {
            // Any previous scene is replaced by reference only. The ident passed here overwrites
            // one set through SetPlayerIdent, so GetCurrentPlayer then looks up this ident.
            m_pScene = GetCore().CreateEntity<NetWorld>();
            m_strPlayerIdent = player_ident;

            return m_pScene;
        }
        public bool DeleteScene()
        {
            // Only the reference is cleared; after this, the scene lookups below return null or
            // false.
            m_pScene = null;
            return true;
        }
        public NetWorld GetCurrentScene()
        {
            return m_pScene;
        }
        public NetWorldObj GetCurrentPlayer()
        {
		    if( m_pScene == null )
		    {
			    return null;
		    }

            return m_pScene.GetSceneObjByIdent(m_strPlayerIdent);
        }
        //////////////////////////////////////////////////////////////////////////

        public NetView CreateView(string view_ident, int capacity)
        {
            // Add does not check for a repeated view_ident, so a second view with the same ident
            // is appended and lookups keep returning the first one.
            NetView pNetView = GetCore().CreateEntity<NetView>();
            pNetView.SetCapacity(capacity);

            m_Views.Add(view_ident, pNetView);

            return pNetView;
        }
        public bool DeleteView(string view_ident)
        {
            // Removes only the first view with this ident and returns false if none matches.
            return m_Views.Remove(view_ident);
        }
        public NetView GetViewByIdent(string view_ident)
        {
            // Hard cast: an entry that is not a NetView throws InvalidCastException here, whereas
            // GetView uses as and returns GAMEID.zero.
            return (NetView)m_Views.GetObjectByIdent(view_ident);
        }

        //////////////////////////////////////////////////////////////////////////

        public bool IsPlayer(string Ident)
        {
            // With no scene, even a matching ident is not treated as the player.
            if (m_pScene == null)
            {
                return false;
            }

            return m_strPlayerIdent == Ident;
        }

        public  NetWorld GetScene()
        {
            return m_pScene;
        }

        public NetWorldObj GetSceneObj(string ident)
	    {
            if (m_pScene == null)
            {
                return null;
            }

            return m_pScene.GetSceneObjByIdent(ident);
	    }

        //////////////////////////////////////////////////////////////////////////

        public GAMEID GetView( string view_ident )
	    {
		    NetView pNetView = m_Views.GetObjectByIdent(view_ident) as NetView;
		    if( pNetView == null )
		    {
			    return GAMEID.zero;
		    }

		    return pNetView.GetID();
	    }
        public GAMEID GetViewObj(string view_ident, string item_ident)
	    {
            NetView pNetView = (NetView)m_Views.GetObjectByIdent(view_ident);
		    if( pNetView == null )
		    {
			    return GAMEID.zero;
		    }

		    // The item is searched only inside the view found above.
		    NetViewObj pItem = pNetView.GetViewObjByIdent(item_ident);
		    if( pItem == null )
		    {
			    return GAMEID.zero;
		    }		
		    return pItem.GetID();
        }

        public uint GetViewCount()
	    {
		    return m_Views.GetObjectCount();
	    }
        public void GetViewList(IMarsList args, IMarsList result)
    	{
		    // args is not read; one object ID per registered view is appended in registration
		    // order.
		    m_Views.GetObjectList(result);
        }
        //////////////////////////////////////////////////////////////////////////

        public bool ClearAll()
	    {
		    m_pScene = null;

            m_Views.Clear();

		    return true;
	    }

        //////////////////////////////////////////////////////////////////////////

	    private string m_strPlayerIdent;
        private byte[] m_strVaildString;
        private string m_strAccount;

	    private NetWorld m_pScene;

	    private NetObjectList m_Views;
    }
}
