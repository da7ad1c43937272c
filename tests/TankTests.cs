/*
 * Drives tanks through the Play helper to check spawning, the HUD and scoreboard, driving, track
 * torque, turret aiming, firing and reloading, weapon switching, zoom, and what happens at death,
 * at disconnect and when the network stream stops. Most tests pair a serving copy 1 with a client
 * copy 2, give input on the client and compare state on both copies. Solo tests drive Alice's own
 * tank, player "0", on the server. Damage lists, fuel and ammo are also set directly to reach each
 * case.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TankTests
{
    /// <summary>
    /// Reads the motor torque of the first WheelCollider under the named track, taking that one
    /// wheel as the measure of the whole track.
    /// </summary>
    static float Torque(TankController tank, string track)
    {
        return ((WheelCollider)tank.transform.Find(track).GetComponentInChildren(typeof(WheelCollider))).motorTorque;
    }

    [Fact]
    public void RespawnQueuesASpawnAndTheTankAppearsOnTheTerrainOwnedWithTheCamera()
    {
        Play play = Play.Pair();
        // After 3 steps the client shows the respawn countdown; the further 60 steps let the tank
        // appear.
        play.Run("2 click Respawn", "step 3");
        Assert.Contains("Respawning... 1", play.Screen("2"));
        play.Run("step 60");
        TankController mine = play.Tank("2", "1");
        // Both copies must agree on the position, and it must match a Respawn-tagged point
        // exactly, with Terrain directly below.
        Assert.Equal(play.Tank("1", "1").transform.position, mine.transform.position);
        Assert.Contains(play.In("2", () => GameObject.FindGameObjectsWithTag("Respawn")), point => point.transform.position == mine.transform.position);
        Assert.Equal("Terrain", play.In("2", () => Physics.Raycast(mine.transform.position, -Vector3.up, out RaycastHit hit) ? hit.collider.name : null));
        // Only the owning client's camera is parented to the tank's camPos; the server owns no
        // tank here, so its camera has no parent.
        Assert.Same(mine.camPos, play.Find("2", "camera").transform.parent);
        Assert.Null(play.Find("1", "camera").transform.parent);
    }

    [Fact]
    public void ASpawnPointOverAnotherObjectOrUnderTheTerrainStaysPutAndTheTankStandsOverTheTerrain()
    {
        Play play = new Play();
        play.Serve("1", "Alice");
        GameObject[] points = play.In("1", () => GameObject.FindGameObjectsWithTag("Respawn"));
        // Over the shed the tank keeps the spawn point's height; under the Terrain it rises to its top.
        foreach ((float height, float expected) in new[] { (10f, 10f), (-20f, 0f) })
        {
            // Every spawn point is moved to the same spot, so the result is the same whichever
            // point is chosen.
            foreach (GameObject point in points) point.transform.position = new Vector3(0, height, 120);
            // On the second round a tank already exists, so the menu is opened first, as in the
            // respawn test, before Spawn clicks Respawn.
            if (play.Tank("1", "0")) play.Run("1 press Menu", "step 1");
            play.Spawn("1");
            TankController tank = play.Tank("1", "0");
            Assert.Equal(expected, tank.transform.position.y, 3);
            Assert.Equal("Terrain", play.In("1", () => Physics.Raycast(tank.transform.position, -Vector3.up, out RaycastHit hit) ? hit.collider.name : null));
            // Lifting the tank must not move the spawn points themselves.
            Assert.All(points, point => Assert.Equal(new Vector3(0, height, 120), point.transform.position));
        }
    }

    [Fact]
    public void RespawnWithALiveTankBlowsItUpAndCostsAKill()
    {
        Play play = Play.Solo(out _);
        // Respawning with a live tank leaves a wreck, drops Alice's frags from 0 to -1, and still
        // gives her a new tank.
        play.Run("1 press Menu", "step 1", "1 click Respawn", "step 60");
        Assert.Contains("wreck(Clone)", play.Run("1 look"));
        Assert.Equal(-1, play.Script<spawnscript>("1", "code").players[0].frags);
        Assert.NotNull(play.Tank("1", "0"));
    }

    [Fact]
    public void TheHudShowsOnTheOwnersScreenOnly()
    {
        Play play = Play.Pair();
        play.Spawn("2");
        // The owner's screen holds exactly two entries, the power-up header and a weapon, fuel,
        // kits and damage block; the server copy's screen has no power-up header.
        Assert.Equal(new[] { "Powerups:", "Cannon: 50 \nFuel: 100\nRepair kits: 3\nDamage:\nNone" }, play.Screen("2"));
        Assert.DoesNotContain("Powerups:", play.Screen("1"));
    }

    [Fact]
    public void TabShowsTheScoreboard()
    {
        Play play = Play.Pair();
        play.Spawn("2");
        play.Run("2 hold Tab", "step 1");
        // Holding Tab replaces the first entry with the kill list, and releasing it brings the
        // power-up header back.
        Assert.Equal("Kills:\nAlice: 0\nBob: 0\n", play.Screen("2")[0]);
        play.Run("2 release Tab", "step 1");
        Assert.Equal("Powerups:", play.Screen("2")[0]);
    }

    [Fact]
    public void DrivingMovesTheTankOnEveryCopyRaisesTheEnginePitchAndBurnsFuel()
    {
        Play play = Play.Pair();
        play.Spawn("2");
        Vector3 start = play.Tank("1", "1").transform.position;
        play.Run("2 hold Vertical=1", "step 50");
        TankController onServer = play.Tank("1", "1"), onClient = play.Tank("2", "1");
        // After 50 steps of full throttle, the server copy must have moved more than 2 units along
        // its forward and the client copy must lie within 1 unit of it.
        Assert.True(Vector3.Dot(onServer.transform.position - start, onServer.transform.forward) > 2);
        Assert.True((onClient.transform.position - onServer.transform.position).magnitude < 1);
        Assert.True(onServer.audio.pitch > 0.9f);
        Assert.Contains("Fuel: 99.9", play.Screen("2")[1]);
    }

    [Fact]
    public void TrackTorqueSplitsTheSteeringClampsItAndStopsForDamageOrNoFuel()
    {
        Play play = Play.Solo(out TankController tank);
        DamageHandler handler = tank.gameObject.GetComponent<DamageHandler>();
        play.Run("1 hold Vertical=1", "1 hold Horizontal=1", "step 2");
        // With full throttle and full right steer the left track gets 25000 and the right 0; with
        // steer -0.5 the left drops to 12500 and the right stays at 25000, so neither track goes
        // past 25000.
        Assert.Equal((25000f, 0f), (Torque(tank, "Track_Left"), Torque(tank, "Track_Right")));
        play.Run("1 hold Horizontal=-0.5", "step 2");
        Assert.Equal((12500f, 25000f), (Torque(tank, "Track_Left"), Torque(tank, "Track_Right")));
        // Damage entries are added straight to the list: "righttrack" zeroes only the right track,
        // and "mobile" zeroes both.
        handler.damageList.Add("righttrack");
        play.Run("step 2");
        Assert.Equal((12500f, 0f), (Torque(tank, "Track_Left"), Torque(tank, "Track_Right")));
        handler.damageList.Add("mobile");
        play.Run("step 2");
        Assert.Equal((0f, 0f), (Torque(tank, "Track_Left"), Torque(tank, "Track_Right")));
        handler.damageList.Clear();
        // With the damage cleared, empty fuel alone also stops both tracks.
        handler.fuelAmount = 0;
        play.Run("step 2");
        Assert.Equal((0f, 0f), (Torque(tank, "Track_Left"), Torque(tank, "Track_Right")));
    }

    [Fact]
    public void TheTankKeepsToItsTopSpeed()
    {
        Play play = Play.Solo(out TankController tank);
        // 300 steps of full throttle let the speed settle within 1 of maxSpeed.
        play.Run("1 hold Vertical=1", "step 300");
        float speed = tank.rigidbody.velocity.magnitude;
        Assert.InRange(speed, tank.maxSpeed - 1, tank.maxSpeed + 1);
    }

    [Fact]
    public void TheMouseTurnsTheTurretAndLiftsTheBarrelWithinItsLimitsUnlessTheTurretIsJammed()
    {
        Play play = Play.Solo(out TankController tank);
        Transform turret = tank.transform.Find("Turret"), barrel = turret.Find("Barrel");
        play.Run("1 hold Mouse X=1", "1 hold Mouse Y=1", "step 100");
        // Euler angles wrap at 360, so 20 to 340 means the turret turned at least 20 degrees
        // either way. Barrel x near 316 is about -44 degrees, and 8 to 10 after pulling down is
        // the other end of its travel.
        Assert.InRange(turret.localEulerAngles.y, 20, 340);
        Assert.InRange(barrel.localEulerAngles.x, 315, 317);
        play.Run("1 hold Mouse Y=-1", "step 100");
        Assert.InRange(barrel.localEulerAngles.x, 8, 10);
        // With the turret jammed, Mouse X is released and 50 steps let the turret settle before
        // its heading is taken; holding Mouse X again must then leave the heading unchanged.
        tank.gameObject.GetComponent<DamageHandler>().damageList.Add("turret");
        play.Run("1 release Mouse X", "step 50");
        float heading = turret.localEulerAngles.y;
        play.Run("1 hold Mouse X=1", "step 50");
        Assert.Equal(heading, turret.localEulerAngles.y, 3);
    }

    [Fact]
    public void FireShootsAShellOnEveryCopyAndTheServerKeepsTheReloadTime()
    {
        Play play = Play.Pair();
        play.Spawn("2");
        // The client's shot is counted on the server, where ammo drops from 50 to 49. Shells exist
        // on both copies, and the client shows a muzzle flash and plays the weapon's sound on the
        // barrel.
        play.Run("2 press Fire", "step 3");
        Assert.Equal(49, play.Tank("1", "1").weapons[0].ammo);
        Assert.Equal("Cannon: 49 \nFuel: 100\nRepair kits: 3\nDamage:\nNone", play.Screen("2")[1]);
        Assert.Contains("shell(Clone)", play.Run("1 look"));
        Assert.Contains("shell(Clone)", play.Run("2 look"));
        Assert.Contains("muzzleFlash(Clone)", play.Run("2 look"));
        TankController onClient = play.Tank("2", "1");
        Assert.Same(onClient.weapons[0].sound, onClient.transform.Find("Turret").Find("Barrel").audio.lastOneShot);
        // Negative velocity along the tank's forward shows the recoil pushing it back.
        Assert.True(Vector3.Dot(play.Tank("1", "1").rigidbody.velocity, onClient.transform.forward) < 0);
        // Alice then spawns on the server and fires; the last line of her HUD shows 49 with
        // Loading... right after the shot.
        play.Spawn("1");
        play.Run("1 press Fire", "step 2");
        Assert.StartsWith("Cannon: 49 Loading...", play.Screen("1").Last());
    }

    [Fact]
    public void AShotIsRefusedWhileLoadingWithTheGunDisabledOrWithoutAmmo()
    {
        Play play = Play.Solo(out TankController tank);
        // The second press comes 2 steps after the first, while the gun is loading, so only one
        // round is spent.
        play.Run("1 press Fire", "step 2", "1 press Fire", "step 2");
        Assert.Equal(49, tank.weapons[0].ammo);
        // 150 steps let the reload finish, so the next refusal comes from the canshoot damage
        // entry alone.
        play.Run("step 150");
        tank.gameObject.GetComponent<DamageHandler>().damageList.Add("canshoot");
        play.Run("1 press Fire", "step 2");
        Assert.Equal(49, tank.weapons[0].ammo);
        tank.gameObject.GetComponent<DamageHandler>().damageList.Clear();
        // With ammo set to 0 the shot is refused; exactly one shell line in look means only the
        // first shot was ever fired.
        tank.weapons[0].ammo = 0;
        play.Run("step 1", "1 press Fire", "step 2");
        Assert.Equal(0, tank.weapons[0].ammo);
        Assert.Single(play.Run("1 look").Split('\n'), line => line.Contains("shell(Clone)"));
    }

    [Fact]
    public void PowerUpsMakeAStrongerAndHarderHittingShell()
    {
        Play play = Play.Pair();
        play.Spawn("2");
        TankController onServer = play.Tank("1", "1");
        // Both power-ups are applied on the server, and the shell fired afterwards carries
        // penetration 70 and impact force 100000 on both copies.
        play.Do("1", () => { onServer.OnGotPowerup("armorpiercing"); onServer.OnGotPowerup("highimpact"); });
        play.Run("2 press Fire", "step 3");
        foreach (string copy in new[] { "1", "2" })
        {
            bullet shell = play.Find(copy, "shell(Clone)").GetComponent<bullet>();
            Assert.Equal((70, 100000f), (shell.penetrationAbility, shell.impactForceMagnitude));
        }
    }

    [Fact]
    public void NextWeaponCyclesTheWeaponsAndZoomNarrowsTheView()
    {
        Play play = Play.Pair();
        play.Spawn("2");
        foreach (string copy in new[] { "1", "2" })
        {
            TankController tank = play.Tank(copy, "1");
            // A second weapon is added on both copies so the cycle shows; two presses reach the
            // machine gun and then wrap back to the cannon.
            tank.weapons = new[] { tank.weapons[0], new Weapon { name = "Machine gun", ammo = 200 } };
        }
        play.Run("2 press Next Weapon", "step 3");
        Assert.StartsWith("Machine gun: 200", play.Screen("2")[1]);
        play.Run("2 press Next Weapon", "step 3");
        Assert.StartsWith("Cannon: 50", play.Screen("2")[1]);
        Camera camera = play.Find("2", "camera").GetComponent<Camera>();
        // Zoom toggles the field of view between 30 and 70.
        play.Run("2 press Zoom", "step 1");
        Assert.Equal(30, camera.fieldOfView);
        play.Run("2 press Zoom", "step 1");
        Assert.Equal(70, camera.fieldOfView);
    }

    [Fact]
    public void ALeavingPlayersTankBlowsUp()
    {
        Play play = Play.Pair();
        play.Spawn("2");
        // Bob leaves through the menu; the server then has no tank for him and shows a wreck.
        play.Run("2 press Menu", "step 1", "2 click Disconnect", "step 3");
        Assert.Null(play.Tank("1", "1"));
        Assert.Contains("wreck(Clone)", play.Run("1 look"));
    }

    [Fact]
    public void TheCameraLeavesTheTankAtDeathAndLooksAtTheWreck()
    {
        Play play = Play.Solo(out TankController tank);
        // Die runs inside copy 1. Two steps later the camera has no parent and faces camPos, and a
        // dot product above 0.99 means within about 8 degrees.
        play.Do("1", tank.gameObject.GetComponent<DamageHandler>().Die);
        play.Run("step 2");
        Transform camera = play.Find("1", "camera").transform;
        Assert.Null(camera.parent);
        Vector3 toTank = (tank.camPos.position - camera.position).normalized;
        Assert.True(Vector3.Dot(camera.forward, toTank) > 0.99f);
    }

    [Fact]
    public void ClientsInterpolateTheStreamAndExtrapolateBrieflyWhenItStops()
    {
        Play play = Play.Pair();
        play.Spawn("1");
        play.Run("1 hold Vertical=1", "step 50");
        TankController onServer = play.Tank("1", "0"), onClient = play.Tank("2", "0");
        // The client trails the server along forward by between 0.05 and 0.2 times the server's
        // speed; at speed 10 that is 0.5 to 2 units.
        float lag = Vector3.Dot(onServer.transform.position - onClient.transform.position, onServer.transform.forward);
        Assert.InRange(lag, 0.1f * onServer.rigidbody.velocity.magnitude * 0.5f, 0.2f * onServer.rigidbody.velocity.magnitude);
        Vector3 last = onServer.transform.position;
        // Deactivating the server object halts the stream. 15 steps later the client has gone on
        // more than 0.5 units past the last position; it then stops and stays put for the last 30
        // steps.
        onServer.gameObject.active = false;
        play.Run("step 15");
        Assert.True(Vector3.Dot(onClient.transform.position - last, onServer.transform.forward) > 0.5f);
        play.Run("step 30");
        Vector3 stopped = onClient.transform.position;
        play.Run("step 30");
        Assert.Equal(stopped, onClient.transform.position);
    }
}
