/*
 * One test a job of the plugin and the library, run through Plugin.Load with the real Harmony
 * patches while the stand-ins play the game, then the rules and error paths the jobs rest on.
 * Harmony, the game's managers, LocalPlayerTool and ModStrings are static for the whole process,
 * so tests run one at a time and each order-dependent sequence stays inside one test.
 */
using AskaNoGlow;
using AskaShared.Game;
using BepInEx.Configuration;
using BepInEx.Logging;
using SandSailorStudio.Localization;
using SSSGame;
using SSSGame.Render;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public class JobTests
{
    /// <summary>
    /// Must match the path BasePlugin builds from the plugin's GUID, or StartLog and StartConfig
    /// would look at another file.
    /// </summary>
    private const string ConfigPath = "BepInEx/config/ixretro.noglow.cfg";

    /// <summary>The plugin as BepInEx starts it, once per process, from no config file.</summary>
    private static readonly Plugin Host = new();
    /// <summary>
    /// Static fields initialize in textual order: Host exists first, the file is deleted so Load
    /// writes the defaults, and only then is the file read into StartConfig.
    /// </summary>
    private static readonly string StartLog = Capture(() =>
    {
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        Host.Load();
    });
    private static readonly string StartConfig = File.ReadAllText(ConfigPath);

    /// <summary>The entry a configuration manager reaches through the plugin's config file.</summary>
    private static ConfigEntry<bool> Enabled => Host.Config.Bind("NoGlow", "Enabled", true, "");

    [Fact]
    public void PluginStartBindsTheSettingAndLogs()
    {
        Assert.Contains("[Info: No Glow] No Glow v1.0.0 loaded.", StartLog);
        Assert.Contains("## Removes the glow from whatever you aim at.", StartConfig);
        Assert.Contains("Enabled = True", StartConfig);
        Assert.True(Enabled.Value);
    }

    [Fact]
    public void OutlineIsHeldOffOnlyWhileEnabled()
    {
        var picking = new PickingManager();
        Enabled.Value = true;
        picking.DisableSelectionDrawVolume = false;
        // False was asked for, but while enabled the setter keeps true, as OutlineSwitch(true,
        // false) gives.
        Assert.True(picking.DisableSelectionDrawVolume);

        Enabled.Value = false;
        picking.DisableSelectionDrawVolume = false;
        Assert.False(picking.DisableSelectionDrawVolume);
    }

    [Fact]
    public void AwakeAppliesTheSetting()
    {
        Enabled.Value = true;
        var picking = new PickingManager();
        picking.Awake();
        Assert.True(picking.DisableSelectionDrawVolume);
    }

    /// <summary>
    /// After OnDestroy the picking manager is gone from GameManagers, so changing the setting must
    /// cope with no manager to write to.
    /// </summary>
    [Fact]
    public void SettingChangeWritesTheUiHiddenState()
    {
        var picking = new PickingManager();
        picking.Awake();
        picking.OnDestroy();
        Assert.Null(Record.Exception(() => Enabled.Value = false));

        picking.Awake();
        var input = new InputManager { HideAllUI = true };
        input.Awake();
        Enabled.Value = false;
        // Disabled while the UI is hidden still stores true, the OutlineSwitch(false, true) row.
        Assert.True(picking.DisableSelectionDrawVolume);
        input.HideAllUI = false;
        // The same value is set again on purpose: the setter saves and raises SettingChanged even
        // when nothing changes, so the handler reruns with HideAllUI now false.
        Enabled.Value = false;
        Assert.False(picking.DisableSelectionDrawVolume);
        Enabled.Value = true;
        Assert.True(picking.DisableSelectionDrawVolume);
    }

    /// <summary>
    /// While enabled the stored flag is always true; while disabled it is exactly the requested
    /// value.
    /// </summary>
    [Theory]
    [InlineData(true, false, true)]
    [InlineData(true, true, true)]
    [InlineData(false, false, false)]
    [InlineData(false, true, true)]
    public void OutlineSwitchForcesTheFlagOnlyWhileEnabled(bool enabled, bool requested, bool stored) =>
        Assert.Equal(stored, GlowRules.OutlineSwitch(enabled, requested));

    [Fact]
    public void PlayerToolAttachesOnceOnSpawnAndLogsItsFailures()
    {
        var position = new Vector3(0, 1.5f, 0);
        LocalPlayerTool.Register(new ManualLogSource("Test"), "Lantern", position, typeof(Lantern));

        // A scene that is not the world scene logs nothing; the world scene with no woken
        // PlayerManager logs an error naming the tools.
        Assert.Equal("", Capture(() => SceneManager.LoadScene("Menu")));
        Assert.Contains("No PlayerManager when the world scene 'StreamingWorld' loaded; the player tools 'Lantern'",
            Capture(() => SceneManager.LoadScene("StreamingWorld")));

        var players = new PlayerManager { LocalPlayer = new Player() };
        players.Awake();
        SceneManager.LoadScene("StreamingWorld");
        string noCharacter = Capture(() =>
        {
            players.OnPlayerSpawned.Invoke();
            players.OnPlayerSpawned.Invoke();
        });
        // Splitting on the error prefix and skipping the text before the first one counts the
        // errors: two spawns without a character give exactly one.
        Assert.Single(noCharacter.Split("[Error: Test]").Skip(1));
        Assert.Contains("no local player character", noCharacter);

        var character = (Character)new GameObject("Ann").AddComponent(typeof(Character));
        players.LocalPlayer.playerCharacter = character;
        string attached = Capture(() =>
        {
            players.OnPlayerSpawned.Invoke();
            players.OnPlayerSpawned.Invoke();
        });
        // Two spawns print exactly one line, so the tool is attached once per character and the
        // second spawn adds nothing.
        Assert.Equal("[Info: Test] Lantern attached to local player 'Ann'." + Environment.NewLine, attached);
        Assert.Same(character, LocalPlayerTool.LocalCharacter);
        // The character's transform must have exactly one direct child, the helper object, at the
        // registered local position.
        Transform helper = Assert.Single(character.transform.Cast<Transform>());
        Assert.Equal("Lantern", helper.gameObject.name);
        Assert.Equal(position, helper.localPosition);
        Assert.NotNull(helper.gameObject.GetComponent<Lantern>());
    }

    [Fact]
    public void RegisterChecksItsArguments()
    {
        // Uses the overload without a component type; default gives a zero Vector3.
        Assert.Throws<ArgumentNullException>(() => LocalPlayerTool.Register(null!, "Lantern", default));
        Assert.Throws<ArgumentException>(() => LocalPlayerTool.Register(new ManualLogSource("Test"), "", default));
    }

    [Fact]
    public void ModStringsFollowTheLanguageThenEnglishThenTheKeyAndFormat()
    {
        Assert.Throws<InvalidOperationException>(() => ModStrings.Get("hello"));
        ModStrings.Init(new ManualLogSource("Test"), "[Test]");
        // No LocalizationManager exists in this process yet, so English is used.
        Assert.Equal("Hello, Ann!", ModStrings.Get("hello", "Ann"));

        // Constructing the manager sets Instance, so ModStrings now reads French.
        var localization = new LocalizationManager { SystemLanguage = Language.french };
        Assert.Equal("Bonjour, Ann !", ModStrings.Get("hello", "Ann"));
        string fallbacks = Capture(() =>
        {
            Assert.Equal("Goodbye, Ann and Bob.", ModStrings.Get("goodbye", "Ann", "Bob"));
            // With no values the text comes back with its placeholders unformatted.
            Assert.Equal("Goodbye, {0} and {1}.", ModStrings.Get("goodbye"));
            Assert.Equal("missing", ModStrings.Get("missing"));
            Assert.Equal("missing", ModStrings.Get("missing"));
        });
        // Exactly two warnings for four calls: a repeated fallback for the same key is not warned
        // about again.
        Assert.Equal(
            "[Warning: Test] [Test] 'goodbye' has no french text; showing english" + Environment.NewLine +
            "[Warning: Test] [Test] 'missing' has no english text; showing the key" + Environment.NewLine,
            fallbacks);
        // One value for two placeholders gives a warning and the unformatted English text instead
        // of an exception.
        string badPlaceholder = Capture(() => Assert.Equal("Goodbye, {0} and {1}.", ModStrings.Get("goodbye", "Ann")));
        Assert.StartsWith("[Warning: Test] [Test] 'goodbye' has a bad placeholder", badPlaceholder);

        // Language none falls back to English.
        localization.SystemLanguage = Language.none;
        Assert.Equal("Hello, Ann!", ModStrings.Get("hello", "Ann"));
    }

    /// <summary>
    /// Console.Out is restored in finally, so an assertion failing inside the action does not leave
    /// later output captured.
    /// </summary>
    private static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    private class Lantern : MonoBehaviour
    {
    }
}
