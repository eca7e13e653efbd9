// Stand-in for the ad library: it shows no ad and prints what the game asked of it.
using System;

namespace Mivalix.Ads
{
    public static class AdManager
    {
        public static void Start() => Console.WriteLine("ads: start");

        public static void LoadInterstitial(bool option) => Console.WriteLine("ads: load interstitial (" + option + ")");

        public static void ShowInterstitial(Action closed) => Console.WriteLine("ads: show interstitial (none shown)");
    }
}
