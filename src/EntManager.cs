/*
 * Keeps the list of entities to update each frame and runs them from a snapshot, which is rebuilt
 * only after the list changes. Additions and removals made during an update therefore take effect
 * from the next frame.
 */
using System.Collections.Generic;

public class EntManager
{
    public EntManager(Core pCore)
    {
        m_pCore = pCore;

        m_FrameExecute = new List<IEntity>();
        m_CurrentExecute = new List<IEntity>();
        m_bModified = true;
    }


    public bool AddFrameExecute(IEntity pEntity)
    {
        Core.Assert(pEntity != null);

        // There is no duplicate check. An entity added twice is updated twice per frame, and
        // RemoveFrameExecute removes only its first occurrence.
        m_FrameExecute.Add(pEntity);
        m_bModified = true;

        return true;
    }
    public bool RemoveFrameExecute(IEntity pEntity)
    {
        Core.Assert(pEntity != null);

        int size = m_FrameExecute.Count;
        for (int i = 0; i < size; ++i)
        {
            if (m_FrameExecute[i] == pEntity)
            {
                m_FrameExecute.RemoveAt(i);
                m_bModified = true;
                return true;
            }
        }
        
        return false;
    }

    public void ExecuteFrame(float seconds)
    {
        if (m_bModified)
        {
            m_CurrentExecute = new List<IEntity>(m_FrameExecute.ToArray());
            m_bModified = false;
        }

        int list_size = m_CurrentExecute.Count;
        if (0 == list_size)
            return;

        for (int i = 0; i < list_size; i++)
        {
            // The snapshot can still hold an entity deleted earlier in this frame, so deleted
            // entities are skipped rather than updated.
            if (!m_CurrentExecute[i].GetDeleted())
                m_CurrentExecute[i].Update(seconds);
        }
    }



    private Core m_pCore;

    private List<IEntity> m_FrameExecute;
    private List<IEntity> m_CurrentExecute;
    private bool m_bModified;

}
