/*
 * Stand-in for the game's own types that the mod reaches: the manager registry, localization, the
 * player, input and picking managers. Each manager enters GameManagers when it wakes.
 */
using System.Runtime.CompilerServices;
using SandSailorStudio;
using UnityEngine;
using UnityEngine.Events;

namespace SandSailorStudio
{
    public static class GameManagers
    {
        /// <summary>The last woken manager of each type.</summary>
        private static readonly Dictionary<Type, object> Woken = new();

        internal static void Add(object manager) => Woken[manager.GetType()] = manager;
        internal static void Remove(object manager) => Woken.Remove(manager.GetType());

        public static bool TryGet<T>(out T manager)
        {
            bool found = Woken.TryGetValue(typeof(T), out object? woken);
            manager = found ? (T)woken! : default!;
            return found;
        }
    }
}

namespace SandSailorStudio.Localization
{
    public enum Language { none, english, french }

    public class LocalizationManager
    {
        public LocalizationManager() => Instance = this;

        /// <summary>Null until the game makes one.</summary>
        public static LocalizationManager? Instance { get; private set; }

        public Language SystemLanguage { get; set; }
    }
}

namespace SSSGame
{
    public class Character : MonoBehaviour
    {
    }

    public class Player
    {
        public Character? playerCharacter;
    }

    public class PlayerManager : MonoBehaviour
    {
        public readonly UnityEvent OnPlayerSpawned = new();
        public Player? LocalPlayer { get; set; }

        public void Awake() => GameManagers.Add(this);
    }

    public class InputManager : MonoBehaviour
    {
        public bool HideAllUI { get; set; }

        public void Awake() => GameManagers.Add(this);
    }
}

namespace SSSGame.Render
{
    /// <remarks>Not inlined, so that the mod's Harmony patches always run.</remarks>
    public class PickingManager : MonoBehaviour
    {
        public bool DisableSelectionDrawVolume
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get;
            [MethodImpl(MethodImplOptions.NoInlining)] set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Awake() => GameManagers.Add(this);

        public void OnDestroy() => GameManagers.Remove(this);
    }
}
