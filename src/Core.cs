/*
 * Bundles an entity factory, a per-frame execution manager and a table of named global values
 * behind one object. Entities are created through the factory and registered for per-frame updates
 * with AddExecute. Update then runs the registered entities and destroys any entity deleted during
 * that frame. Initialize sets the resource and script paths. ShutDown destroys the main entity,
 * stops later updates and releases the remaining entities.
 */
using System;
using UnityEngine;

public class Core
{
    public Core()
    {
        // The manager is built first because the factory's constructor takes it, so that deletions
        // can drop entities from the per-frame list.
        m_pEntManager = new EntManager(this);
        m_pEntFactory = new EntFactory(this, m_pEntManager);

        m_strResourcePath = "";
        m_strScriptPath = "";
        m_MainEntity = null;
        m_bQuit = false;
        m_pGlobals = new MarsTable(0);
    }

    /// <summary>
    /// Only logs on failure, so execution continues past a false assertion.
    /// </summary>
    public static void Assert(bool value)
    {
        if (!value)
        {
            Debug.LogError("assert");
        }
    }
    public static void TraceLog(string info)
    {
        Debug.Log(info);
    }
    public static void TraceError(string info)
    {
        Debug.LogError(info);
    }

    public virtual String GetResousePath()
    {
        return m_strResourcePath;
    }
    public virtual String GetScriptPath()
    {
        return m_strScriptPath;
    }

    //Entity
    public virtual IEntity CreateEntity(String name)
    {
        // The name is a full type name resolved by reflection. A null result means no IEntity type
        // has that name, or the entity's Init failed.
        Assert(!String.IsNullOrEmpty(name));
        
        return m_pEntFactory.Create(name,new MarsList());
    }
    public virtual T CreateEntity<T>() where T:IEntity,new ()
    {
        return m_pEntFactory.Create<T>(new MarsList());
    }
    public virtual IEntity CreateEntityArgs(String name, IMarsList args)
    {
        Assert(!String.IsNullOrEmpty(name));

        return m_pEntFactory.Create(name,args);
    }
    public virtual T CreateEntityArgs<T>(IMarsList args) where T : IEntity,new ()
    {
        return m_pEntFactory.Create<T>(args);
    }
    public virtual IEntity GetEntity(GAMEID id)
    {
        return m_pEntFactory.Get(id);
    }
    public virtual void SetMainEntity(IEntity value)
    {
        m_MainEntity = value;
    }

    public UInt32 GetAllEntity(IMarsList result)
    {
        return m_pEntFactory.GetAll(result);
    }
    public bool DeleteEntity(GAMEID id)
    {
        IEntity pEntity = m_pEntFactory.Get(id);
        if (pEntity == null)
        {
            return false;
        }

        // The entity is shut down and its slot freed at once, but the object stays queued until
        // the next Update or ShutDown calls ClearDeleted.
        m_pEntFactory.SetDeleted(pEntity);

        return true;
    }
    public IEntity LookupEntity(string name)
    {
        Assert(name != null);
        return m_pEntFactory.Find(name);
    }
    public UInt32 LookupEntityMore(string name, IMarsList result)
    {
        Assert(name != null);
        return m_pEntFactory.FindMore(name, result);
    }

    //Globals
    public bool FindGlobValue(string name)
    {
        return m_pGlobals.Exist(name);
    }
    public bool RemoveGlobValue(string name)
    {
        return m_pGlobals.Remove(name);
    }
    public bool SetGlobValue(string name, IMars value)
    {
        // An existing entry is updated in place through Assign rather than replaced. A new name is
        // added instead, and false means Add returned null.
        IMars pImpl = m_pGlobals.GetValue(name);
        if (pImpl == null)
        {
            return m_pGlobals.Add(name, value) != null;
        }
        
        pImpl.Assign(value);
        return true;
    }
    public IMars GetGlobValue(string name)
    {
        IMars pImpl = m_pGlobals.GetValue(name);
        // Reading a missing name adds an empty Mars under it. After that, FindGlobValue reports
        // the name as present and GetGlobCount is one higher.
        if (pImpl == null)
        {
            pImpl = m_pGlobals.Add(name, new Mars());
        }

        return pImpl;
    }
    public UInt32 GetGlobCount()
    {
        return m_pGlobals.GetCount();
    }
    public UInt32 GetGlobList(IMarsList result)
    {
        // The list is cleared first, so afterwards it holds only the global keys.
        result.Clear();

        return m_pGlobals.GetKeyList(result);
    }

    //Execute
    public bool AddExecute(IEntity pEntity)
    {
        return m_pEntManager.AddFrameExecute(pEntity);
    }
    public bool RemoveExecute(IEntity pEntity)
    {
        return m_pEntManager.RemoveFrameExecute(pEntity);
    }

    public void Update()
    {
        // Once ShutDown has set m_bQuit, every later frame is skipped.
        if(m_bQuit)
            return;

        float time = Time.smoothDeltaTime;
        m_pEntManager.ExecuteFrame(time);

        // Entities deleted during the frame are destroyed only after all updates for that frame
        // have run.
        m_pEntFactory.ClearDeleted();

    }

    public bool Initialize()
    {
        m_strResourcePath = "res/";
        m_strScriptPath = "lua/";

        return true;
    }
    public bool ShutDown()
    {
        // The main entity is destroyed on its own before the bulk release of every other entity.
        if (m_MainEntity != null)
        {
            m_pEntFactory.Destroy(m_MainEntity);
            m_MainEntity = null;
        }

        m_pEntFactory.ClearDeleted();
        // The flag is set before ReleaseAll, so an Update call arriving later does nothing.
        m_bQuit = true;
        m_pEntFactory.ReleaseAll();

        return true;
    }



    private EntFactory m_pEntFactory;
    private EntManager m_pEntManager;

    private IEntity m_MainEntity;

    private String m_strResourcePath;
    private String m_strScriptPath;

    private bool m_bQuit;

    private IMarsTable m_pGlobals;

};
