/*
 * Creates entities, stores each in a table slot and gives it a two-part id made of the slot index
 * and a serial. Freed slots wait in a first-in-first-out queue and are reused by later creations.
 * Each creation draws a fresh serial, which lets Get reject ids that refer to an earlier occupant
 * of the slot. Delete shuts the entity down and drops it from the EntManager's frame list at once.
 * SetDeleted also keeps the object in a pending list, which ClearDeleted later drains.
 */
using System;
using System.Collections.Generic;
using System.Reflection; 

public class EntFactory
{
    public EntFactory(Core pCore, EntManager pEntManager)
    {
        m_pCore = pCore;
        m_pEntManager = pEntManager;

        m_Entities = new List<IEntity>();
        m_Deletes = new List<IEntity>();
        m_FreeList = new Queue<int>();
        m_nCount=0;
        m_nSerial=0;

        // Slot 0 is filled with null, so the first entity created gets index 1.
        m_Entities.Add(null);
    }

    public void ReleaseAll()
    {
        int list_size = m_Entities.Count;
        // Walks the slots from the highest to the lowest, marking each live entity as deleted
        // before passing it to Destroy.
        for (int i = list_size - 1; i >= 0; --i)
        {
            if (m_Entities[i] != null)
            {
                m_Entities[i].SetDeleted(true);
                Destroy(m_Entities[i]);
            }
        }

        m_Entities.Clear();
        m_FreeList.Clear();
        m_nCount = 0;
        ClearDeleted();

    }

    public int GenSerial()
    {
        // Overflow wraps int.MaxValue to int.MinValue. Counting up through the negatives, -1 steps
        // to 0, which is skipped, so the next serial handed out is 1.
        if ((++m_nSerial) == 0)
        {
            ++m_nSerial; //不使用0
        }

        return m_nSerial;
    }
    
    public void ClearDeleted()
    {
        int delete_size = m_Deletes.Count;
        if (delete_size < 1)
            return;

        for (int i = 0; i < delete_size; i++)
        {
            Destroy(m_Deletes[i]);
        }


        m_Deletes.Clear();
    }
    
    public IEntity Create(String name, IMarsList args)
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        // CreateInstance gives null when no type in the executing assembly has this full name, and
        // the as cast gives null when the type is not an IEntity. No slot is taken in either case.
        IEntity pEntity = assembly.CreateInstance(name) as IEntity;
        if (pEntity == null)
            return null;

        int index;
        // If any slot has been freed, the one freed earliest is reused. Otherwise the table grows
        // by one and the new index is its old Count.
        if (m_FreeList.Count < 1)
        {
            index = m_Entities.Count;
            m_Entities.Add(pEntity);
        }
        else
        {
            index = m_FreeList.Dequeue();
            m_Entities[index] = pEntity;
        }
        ++m_nCount;
        
        int serial = GenSerial();
        pEntity.SetID(new GAMEID(index, serial));
        // The id and core are set before Init, so Init can already use them. If Init fails,
        // Destroy frees the slot again, but the serial stays used up.
        pEntity.SetCore(m_pCore);

        if (!pEntity.Init(args))
        {
            Destroy(pEntity);
            return null;
        }

        return pEntity;
    }
    public T Create<T>(IMarsList args) where T : IEntity,new()
    {
        // Same steps as the name-based Create, except that the type comes from T, so no name
        // lookup is involved.
        T pEntity = Activator.CreateInstance<T>();
        if (pEntity == null)
            return default(T);

        int index;
        if (m_FreeList.Count < 1)
        {
            index = m_Entities.Count;
            m_Entities.Add(pEntity);
        }
        else
        {
            index = m_FreeList.Dequeue();
            m_Entities[index] = pEntity;
        }
        ++m_nCount;

        int serial = GenSerial();
        pEntity.SetID(new GAMEID(index, serial));
        pEntity.SetCore(m_pCore);

        if (!pEntity.Init(args))
        {
            Destroy(pEntity);
            return default(T);
        }

        return pEntity;
    }
    public void Destroy(IEntity pEntity)
    {
        if (!pEntity.GetDeleted())
        {
            Delete(pEntity);
        }
    }

    /// <summary>
    /// An id whose slot was reused has another serial and returns null. An index past the table
    /// throws.
    /// </summary>
    public IEntity Get(GAMEID id)
    {
        int index = id.GetIdent();
        // Example: an entity with id (3, 7) is deleted, and slot 3 is then reused by a new entity
        // with serial 9. The old id (3, 7) now returns null. An empty slot also returns null.
        IEntity pEntity = m_Entities[index];
        if (pEntity != null && pEntity.GetID().GetSerial() != id.GetSerial())
        {
            return null;
        }
        return pEntity;
    }
    public void Delete(IEntity pEntity)
    {
        int index = pEntity.GetID().GetIdent();
        pEntity.Shut();
        pEntity.SetDeleted(true);

        // Dropping the entity from the frame list keeps it out of the snapshots EntManager builds
        // later.
        m_pEntManager.RemoveFrameExecute(pEntity);

        m_Entities[index] = null;
        m_FreeList.Enqueue(index);
        --m_nCount;
    }
    public void SetDeleted(IEntity pEntity)
    {
        Delete(pEntity);
        m_Deletes.Add(pEntity);
    }
    public UInt32 GetAll(IMarsList result)
    {
        result.Clear();

        int list_size = m_Entities.Count;
        for (int i = 0; i < list_size; i++)
        {
            IEntity pEntity = m_Entities[i];
            if (pEntity == null)
                continue;
            result.IncObject(pEntity.GetID());
        }

        return result.GetCount();
    }
    public IEntity Find(String name)
    {
        int list_size = m_Entities.Count;
        for (int i = 0; i < list_size; i++)
        {
            IEntity pEntity = m_Entities[i];
            if (pEntity == null)
                continue;

            // FullName includes the namespace, so the name must match exactly. The first match in
            // slot order is returned.
            if (pEntity.GetType().FullName== name)
                return pEntity;
        }

        return null;
    }
    public UInt32 FindMore(String name, IMarsList result)
    {
        result.Clear();

        int list_size = m_Entities.Count;
        for (int i = 0; i < list_size; i++)
        {
            IEntity pEntity = m_Entities[i];
            if (pEntity == null)
                continue;

            if (pEntity.GetType().FullName == name)
                result.IncObject(pEntity.GetID());
        }

        return result.GetCount();
    }

    public bool Dump(string file_name)
    {
        return false;
    }

    private Core m_pCore;
    private EntManager m_pEntManager;

    private List<IEntity> m_Entities;
    private List<IEntity> m_Deletes;
    private Queue<int> m_FreeList;

    /// <summary>
    /// m_nCount tracks how many slots hold live entities, and m_nSerial is the last serial handed
    /// out.
    /// </summary>
    private int m_nCount, m_nSerial;
}
