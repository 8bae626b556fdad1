// Stand-in for the EasyMobile.UI namespace, which the game only imports: a namespace exists in a referenced assembly
// only through a type in it, so it gets one internal marker.
namespace EasyMobile.UI { internal static class Marker { } }
