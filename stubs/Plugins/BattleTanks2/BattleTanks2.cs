// Stand-in for the BattleTanks2 namespace that the game imports (its HTTP and payment classes are global): a namespace
// exists in a referenced assembly only through a type in it, so it gets one internal marker.
namespace BattleTanks2 { internal static class Marker { } }
