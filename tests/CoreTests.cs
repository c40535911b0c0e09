using System;
using System.Linq;
using System.Threading;
using MyNet;
using Xunit;

/// <summary>
/// An entity that counts its frames, runs an action in each, and can refuse Init.
/// </summary>
public class Probe : IEntity
{
    public int nUpdates;
    public float fSeconds;
    public bool bShut;
    public Action OnFrame;

    public override bool Init(IMarsList args) { return args.GetCount() == 0 || args.GetBool(0); }
    public override bool Shut() { bShut = true; return true; }

    public override void Update(float dt)
    {
        nUpdates++;
        fSeconds += dt;
        if (OnFrame != null)
        {
            OnFrame();
        }
    }
}

public class CoreTests
{
    [Fact]
    public void Job01_Entities()
    {
        Core core = new Core();
        Assert.True(core.Initialize());
        Probe probe = core.CreateEntity<Probe>();
        IEntity world = core.CreateEntityArgs("MyNet.NetWorld", new MarsList() + 1);
        Assert.IsType<NetWorld>(world);
        core.CreateEntityArgs<NetWorld>(new MarsList());

        Assert.Same(probe, core.GetEntity(probe.GetID()));
        Assert.Same(world, core.LookupEntity("MyNet.NetWorld"));
        MarsList ids = new MarsList();
        Assert.Equal(2u, core.LookupEntityMore("MyNet.NetWorld", ids));
        Assert.Equal(3u, core.GetAllEntity(ids));

        // Registered entities are updated once a frame, with the real time since the last one.
        Assert.True(core.AddExecute(probe));
        core.Update();
        Thread.Sleep(20);
        core.Update();
        Assert.Equal(2, probe.nUpdates);
        Assert.True(probe.fSeconds > 0f);

        // Deleted at once, left out of the next frame.
        Assert.True(core.DeleteEntity(probe.GetID()));
        Assert.True(probe.bShut);
        Assert.Null(core.GetEntity(probe.GetID()));
        core.Update();
        Assert.Equal(2, probe.nUpdates);
        Assert.False(core.DeleteEntity(probe.GetID()));

        // ShutDown shuts the main entity and ends the frames.
        Probe main = core.CreateEntity<Probe>();
        core.AddExecute(main);
        core.SetMainEntity(main);
        Assert.True(core.ShutDown());
        Assert.True(main.bShut);
        core.Update();
        Assert.Equal(0, main.nUpdates);
    }

    [Fact]
    public void Job02_GlobalValues()
    {
        Core core = new Core();
        Assert.True(core.SetGlobValue("gold", new Mars(MARSType.MRSTY_INT, 10)));
        IMars gold = core.GetGlobValue("gold");
        Assert.Equal(10, gold.GetInt());
        // Set again: the value handed out before sees the new contents.
        core.SetGlobValue("gold", new Mars(MARSType.MRSTY_UTF8STR, "lots"));
        Assert.Equal("lots", gold.GetUtf8String());

        // Get adds an empty value for a missing name.
        Assert.False(core.FindGlobValue("name"));
        Assert.Equal(MARSType.MRSTY_NULL, core.GetGlobValue("name").GetType());
        Assert.True(core.FindGlobValue("name"));

        IMarsList keys = new MarsList() + "stale";
        Assert.Equal(2u, core.GetGlobList(keys));
        Assert.Equal(new[] { "gold", "name" }, new[] { keys.GetUtf8String(0), keys.GetUtf8String(1) }.Order());
        Assert.True(core.RemoveGlobValue("gold"));
        Assert.False(core.RemoveGlobValue("gold"));
        Assert.False(core.FindGlobValue("gold"));
        Assert.Equal(1u, core.GetGlobCount());
    }

    [Fact]
    public void EntFactory_ReusesFreedSlotsAndFreesFailedOnes()
    {
        Core core = new Core();
        Probe first = core.CreateEntity<Probe>();
        GAMEID old = new GAMEID(first.GetID());
        core.CreateEntity<Probe>();

        // An unknown type name takes no slot; a failed Init gives its slot back.
        Assert.Null(core.CreateEntity("NoSuchType"));
        Assert.Null(core.CreateEntityArgs<Probe>(new MarsList() + false));
        int failed_slot = old.GetIdent() + 2;
        core.DeleteEntity(old);

        // Freed slots are taken first, in the order they were freed, with a new serial.
        Probe a = core.CreateEntity<Probe>();
        Probe b = core.CreateEntity<Probe>();
        Assert.Equal(failed_slot, a.GetID().GetIdent());
        Assert.Equal(old.GetIdent(), b.GetID().GetIdent());
        Assert.NotEqual(old.GetSerial(), b.GetID().GetSerial());
        // The old id no longer reaches the slot's new entity.
        Assert.Null(core.GetEntity(old));
        Assert.False(core.DeleteEntity(old));
        Assert.False(b.bShut);
        Assert.Equal(3u, core.GetAllEntity(new MarsList()));
    }

    [Fact]
    public void EntManager_SkipsAnEntityDeletedEarlierInTheFrame()
    {
        Core core = new Core();
        Probe killer = core.CreateEntity<Probe>();
        Probe victim = core.CreateEntity<Probe>();
        core.AddExecute(killer);
        core.AddExecute(victim);
        killer.OnFrame = () => core.DeleteEntity(victim.GetID());
        core.Update();
        Assert.Equal(1, killer.nUpdates);
        Assert.Equal(0, victim.nUpdates);
    }
}
