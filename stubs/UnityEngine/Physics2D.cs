// Stand-in for Unity's 2D physics: layers and the collision pass run once per FixedUpdate.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        // The project's layers (user layers start at 8, as in Unity).
        static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Level", "Characters", "CurrentCharacter", "Projectiles", "ProjectileDestroy", "Detached" };
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int v) => new LayerMask { m_Mask = v };
        public static int NameToLayer(string name) => Array.IndexOf(Names, name) is var i && i >= 0 && name != "" ? i : -1;
        public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] : "";
        public static int GetMask(params string[] names) => names.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | (1 << l));
    }

    public static partial class Physics2D
    {
        internal static void Simulate(float dt) { }
    }
}
