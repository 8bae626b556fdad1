// Stand-in for EasyMobile's StoreReview: the rating dialog is only logged.
using UnityEngine;

namespace EasyMobile
{
    public static class StoreReview
    {
        public static bool CanRequestRating() => true;
        public static void RequestRating() => Debug.Log("StoreReview: rating requested");
    }
}
