/*
 * Plays BepInEx and the game for the mod: loads the plugin as BepInEx would, sets up the mod
 * strings and one player tool as another mod would, then raises the game's events read from
 * standard input, one a line, and prints what each leads to.
 */
using AskaNoGlow;
using AskaShared.Game;
using BepInEx.Logging;
using SandSailorStudio.Localization;
using SSSGame;
using SSSGame.Render;
using UnityEngine;
using UnityEngine.SceneManagement;

// Load runs before anything below, so the plugin's patches and its config entry are in place
// before any command reaches the game's objects.
var plugin = new Plugin();
plugin.Load();
var log = new ManualLogSource("GameHost");
// ModStrings.Get throws until Init has run, so Init comes before the loop that serves the text
// command.
ModStrings.Init(log, "[GameHost]");
LocalPlayerTool.Register(log, "Lantern", new Vector3(0, 1.5f, 0), typeof(Lantern));

var picking = new PickingManager();
var input = new InputManager();
PlayerManager? players = null;
var characters = new Dictionary<string, Character>();

// Reads until standard input ends, when ReadLine returns null; one bad line prints the usage and
// the loop goes on.
while (Console.ReadLine() is string line)
{
    try
    {
        // Empty entries are dropped, so extra spaces do not matter; a blank line gives an empty
        // array, falls to default and prints the usage.
        switch (line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            case ["wake"]:
                input.Awake();
                picking.Awake();
                PrintFlag();
                break;
            case ["outline", var value]:
                picking.DisableSelectionDrawVolume = bool.Parse(value);
                PrintFlag();
                break;
            case ["hideui", var value]:
                input.HideAllUI = bool.Parse(value);
                break;
            case ["enabled", var value]:
                // As a configuration manager would: the same entry, reached through the file.
                plugin.Config.Bind("NoGlow", "Enabled", true, "").Value = bool.Parse(value);
                PrintFlag();
                break;
            case ["players"]:
                players = new PlayerManager();
                players.Awake();
                break;
            case ["scene", var name]:
                SceneManager.LoadScene(name);
                break;
            // Takes "spawn" or "spawn NAME" only; before "players", or with two or more names, the
            // line falls to default.
            case ["spawn", .. var name] when players != null && name.Length <= 1:
                // With no name the player gets no character, and the loop below has nothing to
                // list.
                Character? character = name is [var n] ? Character(n) : null;
                players.LocalPlayer = new Player { playerCharacter = character };
                players.OnPlayerSpawned.Invoke();
                // The empty collection stands in when there is no character; a Transform lists
                // only its direct children, so this shows what was attached straight under the
                // character.
                foreach (Transform child in character?.transform ?? [])
                    Console.WriteLine($"child: {child.gameObject.name} at {child.localPosition}, " +
                                      $"lantern: {child.gameObject.GetComponent<Lantern>() != null}");
                break;
            case ["language", var name]:
                (LocalizationManager.Instance ?? new LocalizationManager()).SystemLanguage =
                    Enum.Parse<Language>(name);
                break;
            case ["text", var key, .. var values]:
                Console.WriteLine(ModStrings.Get(key, values));
                break;
            default:
                throw new FormatException();
        }
    }
    catch (Exception e) when (e is FormatException or ArgumentException)
    {
        Console.WriteLine("usage: wake | outline B | hideui B | enabled B | players | scene NAME | " +
                          "spawn [NAME] (after players) | language NAME | text KEY [ARG...]   (B: true|false)");
    }
}

void PrintFlag() => Console.WriteLine($"flag: {picking.DisableSelectionDrawVolume}");

// Cached by name, so "spawn Ann" twice hands back the same Character and game object each time.
Character Character(string name)
{
    if (!characters.TryGetValue(name, out Character? character))
        characters[name] = character = (Character)new GameObject(name).AddComponent(typeof(Character));
    return character;
}

/// <summary>The helper component that the player tool adds.</summary>
class Lantern : MonoBehaviour
{
}
