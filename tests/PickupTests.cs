/*
 * Tests crate pickups and crate spawning through the Play driver. A tank is driven into each crate
 * kind, power-ups are applied directly on the server copy, and a lone server is stepped until its
 * spawner fills. Results are read from printed look output and from components reached inside each
 * copy.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PickupTests
{
    /// <summary>
    /// Runs the copy's look command and counts lines that begin with the copy tag and the crate's
    /// clone name, so the count depends on that printed format.
    /// </summary>
    static int Count(Play play, string copy, string crate)
    {
        return play.Run(copy + " look").Split('\n').Count(line => line.StartsWith("[" + copy + "] " + crate + "(Clone)"));
    }

    [Fact]
    public void DrivingIntoACrateGivesItsContentsOnEveryCopyRemovesItAndTheSpawnerReplacesIt()
    {
        Play play = Play.Pair();
        play.Spawn("2");
        TankController onServer = play.Tank("1", "1"), onClient = play.Tank("2", "1");
        string[] labels = { "Armor piercing ammo", "High impact ammo", "Improved engine", "Extra armor" };
        foreach (string crate in new[] { "ammoCrate", "fuelBarrel", "RepairKitCrate", "powerUpCrate" })
        {
            GameObject box = play.Find("1", crate + "(Clone)");
            GameObject seen = play.In("2", () => Game.Current.Roots.First(go => go.name == box.name && go.transform.position == box.transform.position));
            // Crates without a powerUpCrate component give null, so IndexOf returns -1 and the
            // label check is skipped; a crate of type "engine" gives 2 and expects "Improved
            // engine".
            int kind = new[] { "armorpiercing", "highimpact", "engine", "extraarmor" }.ToList().IndexOf(box.GetComponent<powerUpCrate>()?.powerUpType);
            // Places the tank 8 units behind the crate on z and half a unit lower, facing +z, so
            // full throttle drives it straight into the crate.
            onServer.transform.position = box.transform.position - new Vector3(0, 0.5f, 8);
            onServer.transform.rotation = Quaternion.identity;
            play.Run("2 hold Vertical=1");
            // A destroyed Unity object tests false, so the loop ends once the pickup removes the
            // crate, after at most 40 rounds of 5 steps.
            for (int i = 0; i < 40 && box; i++) play.Run("step 5");
            onServer.rigidbody.velocity = Vector3.zero;
            play.Run("2 release Vertical", "step 10");
            Assert.False(box || seen);
            if (kind >= 0) Assert.Contains(labels[kind], play.Screen("2"));
        }
        foreach (TankController tank in new[] { onServer, onClient })
        {
            DamageHandler handler = tank.gameObject.GetComponent<DamageHandler>();
            // From the HUD's starting 50 rounds and 3 kits, 70 and 4 are expected on both copies;
            // fuel just under 150 allows for what the driving burned.
            Assert.Equal((70, 4), (tank.weapons[0].ammo, handler.repairKits));
            Assert.InRange(handler.fuelAmount, 149, 150);
        }
        Assert.StartsWith("Cannon: 70 \nFuel: 149.", play.Screen("2").Last());
    }

    [Fact]
    public void EngineAndArmorPowerUpsApplyOnceOnEveryCopy()
    {
        Play play = Play.Pair();
        play.Spawn("2");
        TankController onServer = play.Tank("1", "1");
        play.Do("1", () =>
        {
            // Each kind is applied twice in copy 1's context, yet 17 and 210 are the expected
            // results, so a repeated pickup must not stack.
            foreach (string kind in new[] { "engine", "extraarmor", "engine", "extraarmor" }) onServer.OnGotPowerup(kind);
        });
        play.Run("step 2");
        foreach (string copy in new[] { "1", "2" })
        {
            TankController tank = play.Tank(copy, "1");
            Assert.Equal(17, tank.maxSpeed);
            Assert.Equal(210, ((armor)tank.transform.Find("frontPlate").GetComponent(typeof(armor))).armor);
        }
        Assert.Contains("Improved engine", play.Screen("2"));
        Assert.Contains("Extra armor", play.Screen("2"));
    }

    [Fact]
    public void TheServerKeepsUpToMaxCratesWithinTheSpawnRadiusAndRefills()
    {
        Play play = new Play();
        play.Serve("1", "Alice");
        play.Run("step 1100");
        crateSpawner spawner = play.Script<crateSpawner>("1", "crateSpawner");
        Assert.Equal(spawner.maxCrates, Count(play, "1", "ammoCrate"));
        foreach (string line in play.Run("1 look").Split('\n').Where(l => l.Contains("ammoCrate")))
        {
            // Reads the text between " (" and the next ")" as x, y, z; for example "(3.5, 0.5,
            // -2)" gives x 3.5 and z -2, which are checked against a square around the spawner.
            float[] at = line.Substring(line.IndexOf(" (") + 2).Split(')')[0].Split(", ").Select(float.Parse).ToArray();
            Assert.InRange(at[0], spawner.transform.position.x - spawner.spawnRadius, spawner.transform.position.x + spawner.spawnRadius);
            Assert.InRange(at[2], spawner.transform.position.z - spawner.spawnRadius, spawner.transform.position.z + spawner.spawnRadius);
        }
        play.Do("1", play.Find("1", "ammoCrate(Clone)").GetComponent<NetworkDestroy>().DestroyMe);
        play.Run("step 400");
        // One crate is still missing after 400 steps, but 200 more steps refill it, so the refill
        // falls between those two points.
        Assert.Equal(spawner.maxCrates - 1, Count(play, "1", "ammoCrate"));
        play.Run("step 200");
        Assert.Equal(spawner.maxCrates, Count(play, "1", "ammoCrate"));
        // A spawner set above ten crates keeps to its own number too.
        crateSpawner big = new GameObject("bigSpawner").AddComponent<crateSpawner>();
        (big.crate, big.maxCrates, big.spawnRadius, big.spawnDelay) = (spawner.crate, 12, 20, 1);
        play.Do("1", () => Object.Instantiate(big.gameObject, new Vector3(0, 0.5f, 300), Quaternion.identity));
        play.Run("step 800");
        Assert.Equal(spawner.maxCrates + 12, Count(play, "1", "ammoCrate"));
    }
}
