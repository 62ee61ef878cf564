/*
 * Attaches named helper objects, each carrying a list of components, to the local player's
 * character. Register queues a helper, and the first Register also hooks scene loading. Each scene
 * load adds one spawn listener per PlayerManager. Each spawn records the character and attaches
 * every queued helper it does not already hold. Failures are caught, and only the first one in the
 * session is logged.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Il2CppInterop.Runtime;
using SandSailorStudio;
using SSSGame;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AskaShared.Game;

/// <summary>
/// Attaches helper GameObjects to the local player's character as soon as
/// <see cref="PlayerManager.OnPlayerSpawned"/> fires.
///
/// Each mod passes its own distinct GameObject name, so the tools never
/// collide.
///
/// OnPlayerSpawned is wired once per PlayerManager instance, when a scene
/// loads. The event can fire several times; each registration then skips a
/// character it has already attached to. Without a local player character
/// nothing is attached.
/// </summary>
public static class LocalPlayerTool
{
    // Only this scene's load reports a missing PlayerManager; other scenes
    // also load and must be ignored.
    private const string WorldScene = "StreamingWorld";

    /// <summary>
    /// Entries are never removed, and the scene handler is hooked only from Register, so
    /// Registrations[0] exists whenever the handlers use its log.
    /// </summary>
    private static readonly List<Registration> Registrations = new();
    /// <summary>
    /// Instance IDs of PlayerManagers that already have a spawn listener.
    /// </summary>
    private static readonly HashSet<int> SubscribedManagers = new();
    /// <summary>
    /// Shared by every failure path and every mod's helpers, so after the first logged failure,
    /// later ones from any source are silent.
    /// </summary>
    private static bool _failureLogged;

    /// <summary>The character the tools are attached to, or null.</summary>
    public static Character? LocalCharacter { get; private set; }

    /// <summary>
    /// Queues a helper for the local player.
    /// </summary>
    public static void Register(ManualLogSource log, string objectName, Vector3 localPosition,
        params Type[] components)
    {
        if (log == null) throw new ArgumentNullException(nameof(log));
        if (string.IsNullOrEmpty(objectName))
            throw new ArgumentException("objectName is required and must be unique to this mod.",
                nameof(objectName));

        // Only the first registration hooks scene loading. Later ones share that handler, which
        // reads the whole list each time a spawn fires.
        if (Registrations.Count == 0)
        {
            // The managed handler is converted to an IL2CPP UnityAction so the game's event can
            // hold it.
            SceneManager.sceneLoaded +=
                DelegateSupport.ConvertDelegate<UnityEngine.Events.UnityAction<Scene, LoadSceneMode>>(
                    (Action<Scene, LoadSceneMode>)OnSceneLoaded);
        }

        // A null component list becomes empty, so Attach then creates a bare object.
        Registrations.Add(new Registration
        {
            Log = log,
            ObjectName = objectName,
            LocalPosition = localPosition,
            Components = components ?? Array.Empty<Type>(),
        });
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        try
        {
            // The == null test also catches a manager that Unity already treats as destroyed.
            if (!GameManagers.TryGet(out PlayerManager manager) || manager == null)
            {
                // No PlayerManager by the time the world scene is in. Every
                // mod's attach path is dead in that case, with nothing else
                // saying so.
                if (scene.name == WorldScene)
                {
                    Registrations[0].Log.LogError(
                        $"No PlayerManager when the world scene '{WorldScene}' loaded; " +
                        $"the player tools {ObjectNames()} will not attach in this world.");
                }
                return;
            }

            // Subscribe once per manager, so a scene loading again does not
            // add a second listener to the same manager.
            if (!SubscribedManagers.Add(manager.GetInstanceID()))
                return;

            // The lambda captures this manager, so each listener reads the local player from the
            // manager it was added to.
            manager.OnPlayerSpawned.AddListener(
                DelegateSupport.ConvertDelegate<UnityEngine.Events.UnityAction>(
                    (Action)(() => OnPlayerSpawned(manager))));
        }
        catch (Exception ex)
        {
            LogFailureOnce(Registrations[0].Log,
                $"subscribing to the player spawn event threw - the player tools {ObjectNames()} may not attach", ex);
        }
    }

    private static void OnPlayerSpawned(PlayerManager manager)
    {
        Character? character;
        try
        {
            // A missing character is thrown so that it goes through the same catch and its
            // once-only log.
            character = manager.LocalPlayer?.playerCharacter;
            if (character == null)
                throw new InvalidOperationException(
                    "PlayerManager.OnPlayerSpawned fired with no local player character.");

            // Replaced on each spawn, before any helper is attached.
            LocalCharacter = character;
        }
        catch (Exception ex)
        {
            LogFailureOnce(Registrations[0].Log,
                $"reading the local character threw - the player tools {ObjectNames()} did not attach", ex);
            return;
        }

        foreach (Registration registration in Registrations)
        {
            try
            {
                // Each helper has its own try, so one failing attach does not stop the rest.
                Attach(character, registration);
            }
            catch (Exception ex)
            {
                LogFailureOnce(registration.Log,
                    $"{registration.ObjectName}: attaching to the local player threw - it will do nothing in this world", ex);
            }
        }
    }

    private static void Attach(Character character, Registration registration)
    {
        // Helpers hang directly off the character's root object, and Find with a plain name
        // searches only direct children, so helper names must differ between mods.
        Transform parent = character.gameObject.transform;

        // The spawn event can fire again for a character already holding
        // this helper.
        if (parent.Find(registration.ObjectName) != null)
            return;

        var go = new GameObject(registration.ObjectName);
        // worldPositionStays false makes LocalPosition relative to the character rather than the
        // world.
        go.transform.SetParent(parent, worldPositionStays: false);
        go.transform.localPosition = registration.LocalPosition;

        foreach (Type type in registration.Components)
            go.AddComponent(Il2CppType.From(type));

        registration.Log.LogInfo(
            $"{registration.ObjectName} attached to local player '{character.gameObject.name}'.");
    }

    /// <summary>
    /// Reports the first attach failure only, so the log cannot be flooded.
    /// </summary>
    private static void LogFailureOnce(ManualLogSource log, string message, Exception ex)
    {
        if (_failureLogged) return;
        _failureLogged = true;
        log.LogError($"{message}; reported once per session: {ex}");
    }

    /// <summary>
    /// Quotes and joins every registered name for error messages, for example 'A', 'B'.
    /// </summary>
    private static string ObjectNames()
    {
        var names = new string[Registrations.Count];
        for (int i = 0; i < Registrations.Count; i++)
            names[i] = $"'{Registrations[i].ObjectName}'";
        return string.Join(", ", names);
    }

    private sealed class Registration
    {
        public ManualLogSource Log = null!;
        public string ObjectName = null!;
        public Vector3 LocalPosition;
        public Type[] Components = null!;
    }
}
