// The host's scenes and prefabs, built in code in place of Unity's scene files; the art is blank placeholders.
// Only what the scripts look up or need. Lengths in metres, z forward, y up.
using System;
using UnityEngine;

public static class Scenes
{
    /// <summary>
    /// Prefabs that Register fills and the level builders and tank setup read; they stay null until
    /// Register runs.
    /// </summary>
    public static Transform Tank, Shell, Wreck, AmmoCrate, FuelBarrel, RepairKit, PowerUp;
    static Transform pen, sparks, groundHit, muzzleFlash, smoke, damageMessage, destroyedMessage;

    public static void Register()
    {
        // Game builds level 0 in its constructor, so these entries must be in place before the
        // first copy is made.
        Game.Levels[0] = Menu;
        Game.Levels[1] = Hills;
        // Made while no copy runs, so they are assets.
        pen = Effect("pen", true);
        sparks = Effect("sparks", true);
        groundHit = Effect("groundHit", true);
        // Unlike pen, sparks and groundHit above, these effects get no NetworkView.
        smoke = Effect("smoke", false);
        damageMessage = Effect("damageMessage", false);
        destroyedMessage = Effect("destroyedMessage", false);
        muzzleFlash = Effect("muzzleFlash", false);
        // The flash emits at 5 along its own z axis, the way the barrel points.
        muzzleFlash.gameObject.AddComponent<ParticleEmitter>().localVelocity = new Vector3(0, 0, 5);
        // Order matters: MakeTank reads Shell for the cannon and Wreck for the DamageHandler, so
        // both must exist before it runs.
        Shell = MakeShell();
        Wreck = MakeWreck();
        Tank = MakeTank();
        // Each crate prefab gets the script class of the same name; Hills places these four.
        AmmoCrate = Crate("ammoCrate", typeof(ammoCrate));
        FuelBarrel = Crate("fuelBarrel", typeof(fuelBarrel));
        RepairKit = Crate("RepairKitCrate", typeof(RepairKitCrate));
        PowerUp = Crate("powerUpCrate", typeof(powerUpCrate));
    }

    // Level 0, the menu.
    static void Menu()
    {
        GameObject code = new GameObject("code");
        code.AddComponent<Menu>();
        code.AddComponent<spawnscript>().playerPrefab = Tank;
        code.AddComponent<NetworkView>();
        new GameObject("menuCamera").AddComponent<Camera>();
    }

    // Level 1, Hills: flat ground with its top at y = 0.
    static void Hills()
    {
        // A box 10 m tall centred at y = -5 spans -10 to 0, and 1000 m across in x and z.
        Part("Terrain", null, new Vector3(0, -5, 0)).AddComponent<BoxCollider>().size = new Vector3(1000, 10, 1000);
        // Each spawn is x, z and heading in degrees; { 0, 60, 180 } stands 60 m ahead of the
        // origin, turned to face back toward it.
        float[][] spawns = { new float[] { 0, 0, 0 }, new float[] { 30, 0, 0 }, new float[] { -30, 0, 0 }, new float[] { 0, 60, 180 } };
        foreach (float[] spawn in spawns)
        {
            GameObject point = Part("spawnPoint", null, new Vector3(spawn[0], 0, spawn[1]));
            point.tag = "Respawn";
            point.transform.rotation = Quaternion.Euler(0, spawn[2], 0);
        }
        GameObject camera = Part("camera", null, new Vector3(0, 20, -30));
        camera.AddComponent<Camera>().fieldOfView = 70;
        camera.AddComponent<camera>();
        Transform[] crates = { AmmoCrate, FuelBarrel, RepairKit, PowerUp };
        for (int i = 0; i < crates.Length; i++)
        {
            // The i-th spawner gets the i-th crate prefab and stands at x = 200 + 60 i, that is
            // 200, 260, 320 and 380, all at z = 200.
            crateSpawner spawner = Part("crateSpawner", null, new Vector3(200 + 60 * i, 0.5f, 200)).AddComponent<crateSpawner>();
            spawner.crate = crates[i];
            spawner.maxCrates = 3;
            spawner.spawnRadius = 20;
            spawner.spawnDelay = 10;
        }
        GameObject shed = Part("shed", null, new Vector3(0, 0, 120));
        shed.AddComponent<Rigidbody>().mass = 1000;
        shed.AddComponent<breakObject>();
        // The three pieces sit at local x = -2, 0 and 2, each 2 m wide and centred 1 m up, so
        // together they make a wall 6 m long from y = 0 to 2.
        for (int i = 0; i < 3; i++)
            Part("piece", shed.transform, new Vector3(2 * i - 2, 1, 0)).AddComponent<BoxCollider>().size = new Vector3(2, 2, 1);
    }

    /// <summary>
    /// The parent is set before localPosition, so the position is taken relative to it; with a null
    /// parent it is a world position.
    /// </summary>
    static GameObject Part(string name, Transform parent, Vector3 localPosition)
    {
        GameObject part = new GameObject(name);
        part.transform.parent = parent;
        part.transform.localPosition = localPosition;
        return part;
    }

    static Transform Effect(string name, bool networked)
    {
        GameObject effect = new GameObject(name);
        if (networked) effect.AddComponent<NetworkView>();
        return effect.transform;
    }

    static Transform MakeShell()
    {
        // Shells keep to a layer of their own, which DontGoThroughThings' rays leave out.
        GameObject shell = new GameObject("shell") { layer = 8 };
        shell.AddComponent<Rigidbody>().mass = 1;
        shell.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.6f);
        bullet script = shell.AddComponent<bullet>();
        script.pen = pen;
        script.sparks = sparks;
        script.groundHitEffect = groundHit;
        shell.AddComponent<DontGoThroughThings>().layerMask = ~(1 << 8);
        return shell.transform;
    }

    static Transform MakeWreck()
    {
        GameObject wreck = new GameObject("wreck");
        // The wreck weighs what the tank does, and its box, centred 1 m up and 1.2 m tall, spans y
        // = 0.4 to 1.6 over a 3 by 6 m footprint.
        wreck.AddComponent<Rigidbody>().mass = 20000;
        BoxCollider box = wreck.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 1, 0);
        box.size = new Vector3(3, 1.2f, 6);
        wreck.AddComponent<NetworkView>();
        return wreck.transform;
    }

    /// <summary>
    /// Crates differ only by name and the script type passed in; the box collider is given no size
    /// here.
    /// </summary>
    static Transform Crate(string name, Type script)
    {
        GameObject crate = new GameObject(name);
        crate.AddComponent<Rigidbody>().mass = 50;
        crate.AddComponent<BoxCollider>();
        crate.AddComponent<NetworkView>();
        crate.AddComponent<NetworkDestroy>();
        crate.AddComponent(script);
        return crate.transform;
    }

    // The tank: every collider is an armour plate, laid so that a shell meets an outer plate before what it guards.
    static Transform MakeTank()
    {
        GameObject tank = new GameObject("tank");
        Rigidbody body = tank.AddComponent<Rigidbody>();
        body.mass = 20000;
        body.drag = 0.5f;
        body.angularDrag = 3;
        tank.AddComponent<AudioSource>();
        NetworkView view = tank.AddComponent<NetworkView>();
        tank.AddComponent<NetworkOwner>();
        tank.AddComponent<DamageHandler>().wreck = Wreck;
        tank.AddComponent<GUIHandler>().crosshair = new Texture { name = "crosshair", width = 32, height = 32 };
        tank.AddComponent<powerUps>();
        TankController controller = tank.AddComponent<TankController>();
        // The NetworkView observes the controller, so the view's state sync goes through
        // TankController rather than the transform.
        view.observed = controller;
        controller.engineIdlePitch = 0.5f;
        controller.engineMaxPitch = 1.2f;
        controller.enginePitchChangeSpeed = 0.5f;
        controller.engineVolume = 1;
        controller.engineSound = new AudioClip { name = "engine" };
        Transform t = tank.transform;

        // Front and rear plates, 0.2 m thick at z = ±2.9, span 2.8 to 3.0 out; the side plates
        // close the 5.6 m between them; all tops are at 1.1 + 0.9 = 2.0; armor is 200 in front, 80
        // on the sides and 40 behind.
        Plate("frontPlate", t, new Vector3(0, 1.1f, 2.9f), new Vector3(3, 1.8f, 0.2f), 200, "Front armor", "front", null);
        Plate("rearPlate", t, new Vector3(0, 1.1f, -2.9f), new Vector3(3, 1.8f, 0.2f), 40, "Rear armor", "rear", null);
        Plate("leftPlate", t, new Vector3(-1.45f, 1.1f, 0), new Vector3(0.1f, 1.8f, 5.6f), 80, "Left armor", "left", null);
        Plate("rightPlate", t, new Vector3(1.45f, 1.1f, 0), new Vector3(0.1f, 1.8f, 5.6f), 80, "Right armor", "right", null);
        // The modules lie inside the hull, e.g. the cockpit spans x = -1.3 to -0.1 within the left
        // plate's inner face at -1.4, so a shell reaches one only through a plate; each lambda
        // sets its listener's flags.
        Plate("cockpit", t, new Vector3(-0.7f, 1.2f, 2), new Vector3(1.2f, 0.8f, 1.2f), 30, "Cockpit", "cockpit", l => l.dieFromPenetration = true);
        Plate("engine", t, new Vector3(0, 1.2f, -2.2f), new Vector3(2.4f, 0.8f, 1), 30, "Engine", "engine", l => l.dieFromPenetration = l.flammable = true);
        Plate("fuelTank", t, new Vector3(0.8f, 1.2f, -0.6f), new Vector3(0.8f, 0.8f, 1.4f), 30, "Fuel leak", "fuel", l => l.fuelLeak = l.damageFromPenetration = l.flammable = true);
        Plate("ammoRack", t, new Vector3(-0.8f, 1.2f, 0.4f), new Vector3(0.8f, 0.8f, 1.2f), 30, "Ammo rack", "ammo", l => l.explodeFromPenetration = true);
        // The ring spans y = 2.0 to 2.1, on the hull plates' tops at 2.0 and just under the
        // turret's base at 2.1.
        Plate("turretRing", t, new Vector3(0, 2.05f, 0), new Vector3(1.6f, 0.1f, 1.6f), 30, "Turret jammed", "turret", l => l.turret = l.damageFromPenetration = true);

        GameObject turret = Plate("Turret", t, new Vector3(0, 2.1f, 0), new Vector3(2, 0.8f, 2.4f), 150, "Turret armor", "turretArmor", null);
        // With its centre 0.4 m up, the 0.8 m box spans 0 to 0.8 above the turret's origin, which
        // is therefore its base.
        turret.GetComponent<BoxCollider>().center = new Vector3(0, 0.4f, 0);
        GameObject barrel = Plate("Barrel", turret.transform, new Vector3(0, 0.4f, 1.2f), new Vector3(0.3f, 0.3f, 3), 20, "Gun disabled", "gun", l => l.canShoot = l.damageFromPenetration = true);
        // Centred 1.5 m out, the 3 m box runs from the barrel's pivot at the turret front to 3 m
        // forward; the hardpoint at 3.4 is 0.4 m past its end.
        barrel.GetComponent<BoxCollider>().center = new Vector3(0, 0, 1.5f);
        barrel.AddComponent<AudioSource>();
        Transform hardpoint = Part("hardpoint", barrel.transform, new Vector3(0, 0, 3.4f)).transform;
        // As a child of the turret, 2.5 m up and 7 m behind it, this point turns with the turret.
        controller.camPos = Part("camPos", turret.transform, new Vector3(0, 2.5f, -7)).transform;

        foreach (int side in new[] { -1, 1 })
        {
            string name = side < 0 ? "Left track" : "Right track";
            // A track at x = ±1.8, 0.6 m wide, spans 1.5 to 2.1 from the centre, against the side
            // plate's outer face at 1.5; its name serves as both damageName and message.
            GameObject track = Plate(side < 0 ? "Track_Left" : "Track_Right", t, new Vector3(1.8f * side, 0.4f, 0), new Vector3(0.6f, 0.8f, 6), 30, name, name,
                l =>
                {
                    l.damageFromPenetration = true;
                    // Each iteration has its own side, so each lambda sets only its own track's
                    // flag.
                    if (side < 0) l.leftTrack = true;
                    else l.rightTrack = true;
                });
            track.AddComponent<AudioSource>().pitch = 0.8f;
            foreach (float z in new[] { -2f, 2f })
                Part("wheel", track.transform, new Vector3(0, 0.1f, z)).AddComponent<WheelCollider>().radius = 0.6f;
        }
        // The left track's mesh shows its damage.
        GameObject leftTrack = t.Find("Track_Left").gameObject;
        // Find looks the child up by name, so this depends on the loop naming it Track_Left.
        leftTrack.AddComponent<MeshFilter>().mesh = new Mesh { name = "track" };
        DisplayDamage display = leftTrack.AddComponent<DisplayDamage>();
        display.damageMesh = new Mesh { name = "brokenTrack" };
        // The same text as the left track's damageName set in the loop.
        display.damageTarget = "Left track";

        // The cannon fires Shell from the hardpoint past the barrel's end; Shell must already be
        // built, as Register does before calling MakeTank.
        controller.weapons[0] = new Weapon
        {
            name = "Cannon",
            loadingTime = 3,
            ammo = 50,
            bullet = Shell,
            muzzleVelocity = 200,
            recoil = 5000,
            hardpoint = hardpoint,
            fireEffect = muzzleFlash,
            sound = new AudioClip { name = "cannon" }
        };
        return t;
    }

    /// <summary>
    /// Every plate gets a box of the given size, an armor value, a DamageListener with the shared
    /// effects and burnTime 10, and a NetworkView; kind then sets the flags, and null leaves a
    /// plain plate.
    /// </summary>
    static GameObject Plate(string name, Transform parent, Vector3 at, Vector3 size, float thickness, string damageName, string message, Action<DamageListener> kind)
    {
        GameObject plate = Part(name, parent, at);
        plate.AddComponent<BoxCollider>().size = size;
        plate.AddComponent<armor>().armor = thickness;
        DamageListener listener = plate.AddComponent<DamageListener>();
        listener.damageName = damageName;
        listener.message = message;
        listener.burnTime = 10;
        listener.smoke = smoke;
        listener.damageMessage = damageMessage;
        listener.destroyedMessage = destroyedMessage;
        // kind runs after the common fields, so it can change any of them.
        kind?.Invoke(listener);
        plate.AddComponent<NetworkView>();
        return plate;
    }
}
