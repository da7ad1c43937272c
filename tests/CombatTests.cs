/*
 * Plays combat between copy 1, where Alice serves, and copy 2, where Bob joins. Duel places both
 * tanks on copy 1, and Shoot turns Alice's barrel onto a point of Bob's hull and fires. Each test
 * then reads screens, look listings or DamageHandler fields on either copy. In Tank(copy, player),
 * player 0 is Alice and 1 is Bob.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CombatTests
{
    // Alice serves with her tank at the origin facing +z; Bob's tank stands where the test puts it.
    static Play Duel(Vector3 bobAt, float bobHeading, string killsToWin = "10")
    {
        Play play = new Play();
        // Typed into copy 1's menu before serving; the default of ten kills keeps a single kill
        // from ending the round.
        play.Run("1 type Kills to win=" + killsToWin);
        play.Serve("1", "Alice");
        play.Join("2", "Bob");
        play.Spawn("1");
        play.Spawn("2");
        Place(play.Tank("1", "0"), Vector3.zero, 0);
        Place(play.Tank("1", "1"), bobAt, bobHeading);
        play.Run("step 10");
        return play;
    }

    static void Place(TankController tank, Vector3 at, float heading)
    {
        tank.transform.position = at;
        tank.transform.rotation = Quaternion.Euler(0, heading, 0);
    }

    // Alice's gun points at that point of Bob's tank (in its own coordinates) and fires.
    static string Shoot(Play play, Vector3 bobLocalPoint, string frames = "step 10")
    {
        Transform barrel = play.Tank("1", "0").transform.Find("Turret").Find("Barrel");
        // For Bob at (0,0,20) with heading 0, the local point (0,1.2,-2.9) becomes (0,1.2,17.1) in
        // the world, the middle of his rear as Alice sees it. LookRotation turns the barrel's
        // forward onto that point.
        barrel.rotation = Quaternion.LookRotation(play.Tank("1", "1").transform.TransformPoint(bobLocalPoint) - barrel.position, Vector3.up);
        return play.Run("step 10", "1 press Fire", frames);
    }

    static DamageHandler Handler(Play play, string copy, string player)
    {
        return play.Tank(copy, player).gameObject.GetComponent<DamageHandler>();
    }

    [Fact]
    public void AShotIntoTheRearKillsTheTankPushesItScoresTheShooterAndRespawnsTheVictim()
    {
        Play play = Duel(new Vector3(0, 0, 20), 0);
        TankController bob = play.Tank("1", "1");
        Shoot(play, new Vector3(0, 1.2f, -2.9f));
        // Bob's dead tank on the server copy has an empty ownerStr.
        Assert.Equal("", bob.ownerStr);
        // The push goes along Bob's own forward, +z here, so its dot with the velocity is clearly
        // positive.
        Assert.True(Vector3.Dot(bob.rigidbody.velocity, bob.transform.forward) > 0.1f);
        Assert.Contains("destroyedMessage(Clone)", play.Run("2 look"));
        play.Run("step 60", "2 hold Tab", "step 1");
        Assert.Equal("Kills:\nAlice: 1\nBob: 0\n", play.Screen("2")[0]);
        Assert.NotNull(play.Tank("2", "1"));
    }

    [Fact]
    public void AShotThatGlancesOffTheFrontShowsSparksAndAddsOnlyThePlatesDamage()
    {
        // Facing Alice at heading 180, the local point (0,1.2,2.9) lands on the same world spot
        // (0,1.2,17.1) as the rear shot.
        Play play = Duel(new Vector3(0, 0, 20), 180);
        Shoot(play, new Vector3(0, 1.2f, 2.9f));
        Assert.Contains("sparks(Clone)", play.Run("2 look"));
        DamageHandler bob = Handler(play, "2", "1");
        // The glance adds only the plate's name and leaves every mobility flag set.
        Assert.Equal(new object[] { "Front armor" }, bob.damageNames.Cast<object>());
        Assert.True(bob.mobile && bob.leftTrackMobile && bob.rightTrackMobile && bob.turretMobile && bob.canShoot);
        Assert.Equal("1", play.Tank("2", "1").ownerStr);
    }

    [Fact]
    public void AShotIntoATrackStopsItsDriveAndRepairRestoresItAndItsMeshAfter10Seconds()
    {
        // Euler(0,270,0) carries the local point (-1.8,0.4,0) to (0,0.4,-1.8), so the aim lands at
        // (0,0.4,18.2) on the left track facing Alice.
        Play play = Duel(new Vector3(0, 0, 20), 270);
        Shoot(play, new Vector3(-1.8f, 0.4f, 0));
        Assert.Contains("Damage:\nLeft track\n", play.Screen("2")[1]);
        MeshFilter track = play.Tank("2", "1").transform.Find("Track_Left").gameObject.GetComponent<MeshFilter>();
        Assert.Equal("brokenTrack", track.mesh.name);
        play.Run("2 hold Vertical=1", "step 5");
        TankController bob = play.Tank("1", "1");
        // Forward is held on copy 2, yet the left wheel on the server copy gets no motor torque.
        Assert.Equal(0, ((WheelCollider)bob.transform.Find("Track_Left").GetComponentInChildren(typeof(WheelCollider))).motorTorque);
        play.Run("2 release Vertical", "2 press Repair", "step 3");
        Assert.Contains("Repairing... 10", play.Screen("2"));
        // The 510 steps outlast the ten-second count, after which the mesh, the damage list and
        // the flag are all back.
        play.Run("step 510");
        Assert.Equal("track", track.mesh.name);
        Assert.DoesNotContain("Left track", play.Screen("2")[1]);
        Assert.Contains("Repair kits: 2", play.Screen("2")[1]);
        Assert.True(Handler(play, "2", "1").leftTrackMobile);
    }

    [Fact]
    public void ArmorStopsAShellByAngleAndThicknessAndSlowsOneThatPassesThickArmor()
    {
        // Square into the side: the side plate is passed, the speed lost there leaves too little for the far side.
        Play play = Duel(new Vector3(0, 0, 20), 90);
        // At heading 90 the local point (1.45,1.8,0) lands at (0,1.8,18.55), square on the near
        // plate.
        Shoot(play, new Vector3(1.45f, 1.8f, 0));
        // Only the far plate that stopped the shell is named; the near plate it passed adds
        // nothing.
        Assert.Equal(new object[] { "Left armor" }, Handler(play, "1", "1").damageNames.Cast<object>());
        // Armour piercing shells lose less speed and pass both sides.
        play = Duel(new Vector3(0, 0, 20), 90);
        play.Do("1", () => play.Tank("1", "0").OnGotPowerup("armorpiercing"));
        Shoot(play, new Vector3(1.45f, 1.8f, 0));
        Assert.Empty(Handler(play, "1", "1").damageNames);
        // The near plate sits at z 18.55, so a shell beyond z 22 has gone through both sides of
        // the hull.
        Assert.True(play.Find("1", "shell(Clone)").transform.position.z > 22);
        // At a slant the same plate turns the shell away.
        play = Duel(new Vector3(0, 0, 20), 30);
        // At heading 30 the same point lands near (1.26,1.8,19.28), and the near plate, named
        // Right armor, is the one listed.
        Shoot(play, new Vector3(1.45f, 1.8f, 0));
        Assert.Equal(new object[] { "Right armor" }, Handler(play, "1", "1").damageNames.Cast<object>());
    }

    [Fact]
    public void EachDamageKindTakesEffectOnEveryCopyAndRepairClearsIt()
    {
        Play play = Duel(new Vector3(30, 0, 0), 0);
        TankController bob = play.Tank("1", "1");
        play.Do("1", () =>
        {
            // Six parts take a glancing hit on copy 1: fuel tank, turret, turret ring, both tracks
            // and the barrel.
            foreach (string plate in new[] { "fuelTank", "Turret", "turretRing", "Track_Left", "Track_Right" })
                ((DamageListener)bob.transform.Find(plate).GetComponent(typeof(DamageListener))).GlancingHit();
            ((DamageListener)bob.transform.Find("Turret").Find("Barrel").GetComponent(typeof(DamageListener))).GlancingHit();
        });
        play.Run("step 3");
        DamageHandler onClient = Handler(play, "2", "1");
        // Read on Bob's copy 2, though the hits were made on copy 1.
        Assert.Equal((false, false, false, false), (onClient.turretMobile, onClient.canShoot, onClient.leftTrackMobile, onClient.rightTrackMobile));
        Assert.Equal(0.3f, onClient.fuelConsumption, 5);
        Assert.Equal("Fuel leak", onClient.damageNames[0]);
        foreach (string copy in new[] { "1", "2" }) Handler(play, copy, "1").repairKits = 6;
        play.Run("2 press Repair", "step 3100");
        // Six kits, one per damage, end at zero with Damage: None.
        Assert.Equal("Cannon: 50 \nFuel: 100\nRepair kits: 0\nDamage:\nNone", play.Screen("2")[1]);
        Assert.DoesNotContain(play.Screen("2"), line => line.StartsWith("Repairing"));
        Assert.Equal((true, true, true, true), (onClient.turretMobile, onClient.canShoot, onClient.leftTrackMobile, onClient.rightTrackMobile));
        Assert.Equal(0.1f, onClient.fuelConsumption, 5);
        Assert.Equal(0, onClient.damageList.length);
        onClient.fuelAmount = 0;
        Handler(play, "1", "1").fuelAmount = 0;
        play.Run("step 2");
        Assert.False(onClient.mobile);
    }

    [Fact]
    public void RepairStopsWhenTheKitsRunOut()
    {
        Play play = Duel(new Vector3(30, 0, 0), 0);
        TankController bob = play.Tank("1", "1");
        play.Do("1", () =>
        {
            foreach (string plate in new[] { "Track_Left", "Track_Right" })
                ((DamageListener)bob.transform.Find(plate).GetComponent(typeof(DamageListener))).GlancingHit();
        });
        // One kit for two broken tracks repairs the left only, and no Repairing line is left.
        foreach (string copy in new[] { "1", "2" }) Handler(play, copy, "1").repairKits = 1;
        play.Run("2 press Repair", "step 1100");
        Assert.Contains("Repair kits: 0\nDamage:\nRight track\n", play.Screen("2")[1]);
        Assert.DoesNotContain(play.Screen("2"), line => line.StartsWith("Repairing"));
    }

    [Fact]
    public void AFireEitherBurnsOutOrBlowsTheTankUp()
    {
        Play play = Duel(new Vector3(30, 0, 0), 0);
        DamageListener engine = (DamageListener)play.Tank("1", "1").transform.Find("engine").GetComponent(typeof(DamageListener));
        // At 0.1 the fire goes out within ten steps. At 1000, below, the same burn ends in an
        // explosion and a wreck within 3000 steps.
        engine.burnTime = 0.1f;
        play.Do("1", engine.Burn);
        Assert.Contains("Fire went out!", play.Run("step 10"));
        Assert.False(Handler(play, "1", "1").burning);
        engine.burnTime = 1000;
        play.Do("1", engine.Burn);
        Assert.Contains("Engine exploded!", play.Run("step 3000"));
        Assert.Contains("wreck(Clone)", play.Run("2 look"));
    }

    [Fact]
    public void ADeadTanksHulkIsRemovedAfter60Seconds()
    {
        Play play = Duel(new Vector3(0, 0, 20), 0);
        TankController hulk = play.Tank("2", "1");
        Shoot(play, new Vector3(0, 1.2f, -2.9f));
        // The hulk still exists after 2900 steps and is destroyed within 100 more; a destroyed
        // Object converts to false.
        play.Run("step 2900");
        Assert.True(hulk);
        play.Run("step 100");
        Assert.False(hulk);
    }

    [Fact]
    public void TheFirstToTheKillsToWinTakesTheRoundOnEveryCopy()
    {
        Play play = Duel(new Vector3(0, 0, 20), 0, "1");
        Shoot(play, new Vector3(0, 1.2f, -2.9f));
        foreach (string copy in new[] { "1", "2" })
        {
            Assert.Contains("Alice wins the round!", play.Screen(copy));
            Assert.Contains(play.Screen(copy), line => line.StartsWith("Kills:\nAlice: "));
            // At the round's end Alice's tank is gone too, on each copy.
            Assert.Null(play.Tank(copy, "0"));
        }
        Assert.Equal(2, play.Run("1 look").Split('\n').Count(line => line.Contains("wreck(Clone)")));
        play.Run("step 500");
        Assert.DoesNotContain("Alice wins the round!", play.Screen("2"));
    }

    [Fact]
    public void TheRoundEndsOnlyAtExactlyTheObjective()
    {
        Play play = Duel(new Vector3(0, 0, 20), 0, "2");
        // Frags are set directly on the server's spawnscript. Against an objective of 2, a count
        // of 3 ends nothing; only exactly 2 wins.
        Player alice = play.Script<spawnscript>("1", "code").players[0];
        alice.frags = 3;
        play.Run("step 2");
        Assert.DoesNotContain("Alice wins the round!", play.Screen("1"));
        alice.frags = 2;
        play.Run("step 2");
        Assert.Contains("Alice wins the round!", play.Screen("1"));
    }

    [Fact]
    public void AShellIntoTheTerrainEndsWithItsEffect()
    {
        Play play = Duel(new Vector3(30, 0, 0), 0);
        Transform barrel = play.Tank("1", "0").transform.Find("Turret").Find("Barrel");
        // A positive x angle pitches the barrel 10 degrees down into the terrain.
        barrel.localRotation = Quaternion.Euler(10, 0, 0);
        play.Run("step 10", "1 press Fire", "step 20");
        foreach (string copy in new[] { "1", "2" })
        {
            string look = play.Run(copy + " look");
            Assert.DoesNotContain("shell(Clone)", look);
            Assert.Contains("groundHit(Clone)", look);
        }
    }

    [Fact]
    public void AShellDoesNotSlipThroughTheShedItBreaksIt()
    {
        Play play = Play.Solo(out TankController tank);
        Place(tank, new Vector3(0, 0, 101), 0);
        Transform barrel = tank.transform.Find("Turret").Find("Barrel");
        barrel.rotation = Quaternion.LookRotation(new Vector3(0, 1, 120) - barrel.position, Vector3.up);
        play.Run("step 2", "1 press Fire", "step 10");
        // Three pieces on copy 1 show the shell broke the shed rather than passing through.
        Assert.Equal(3, play.Run("1 look").Split('\n').Count(line => line.StartsWith("[1] piece")));
    }

    [Fact]
    public void ATankThatDrivesIntoTheShedBreaksItIntoPieces()
    {
        Play play = Play.Solo(out TankController tank);
        Place(tank, new Vector3(0, 0, 110), 0);
        Assert.DoesNotContain("piece", play.Run("1 look"));
        // Driving forward for 150 steps from z 110 turns the shed, absent from the listing before,
        // into three pieces; the one found first has a Rigidbody.
        play.Run("1 hold Vertical=1", "step 150");
        Assert.Equal(3, play.Run("1 look").Split('\n').Count(line => line.StartsWith("[1] piece")));
        Assert.NotNull(play.Find("1", "piece").GetComponent<Rigidbody>());
    }
}
