// Stand-in for the small rest of UnityEngine that src imports: the Assertions and SocialPlatforms namespaces.
namespace UnityEngine.Assertions
{
    // SpineController.cs and AchivementAnnouncersContainer.cs import this namespace but call nothing in it.
    public static class Assert { }
}

namespace UnityEngine.SocialPlatforms
{
    // AnalyticsManager.cs imports this namespace but uses nothing from it.
    public interface ILocalUser { }
}
