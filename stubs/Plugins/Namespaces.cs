// Stand-in for plug-in namespaces that the game only imports (DoozyUI.Internal, Soomla.Store, OneSignal's MiniJSON):
// a namespace exists in a referenced assembly only through a type in it, so each gets one internal marker.
namespace DoozyUI.Internal { internal static class Marker { } }
namespace Soomla.Store { internal static class Marker { } }
namespace OneSignalPush.MiniJSON { internal static class Marker { } }
