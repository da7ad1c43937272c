// The host's scenes and prefabs, built in code in place of Unity's scene files; the art is blank placeholders.
// Only what the scripts look up or need.
using UnityEngine;

public static class Scenes
{
    public static void Register()
    {
        Game.Levels[0] = Menu;
    }

    // Level 0, the menu.
    static void Menu()
    {
        GameObject code = new GameObject("code");
        code.AddComponent<Menu>();
        code.AddComponent<spawnscript>();
        code.AddComponent<NetworkView>();
        new GameObject("menuCamera").AddComponent<Camera>();
    }
}
