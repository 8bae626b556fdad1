// Stand-in for the spine-unity examples namespace: src imports it (FireEffect.cs) but uses none of its types.
namespace Spine.Unity.Examples
{
    internal static class Imported { }
}
