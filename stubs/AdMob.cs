// Stand-in for the AdMob plugin (namespace GoogleMobileAds.Api), not the real SDK: no network and no
// ad is drawn. Ads load at once, but a rewarded video fails to while a test sets it offline; showing
// one writes a line to the console, and a shown rewarded video plays to its reward, its events coming
// on the next frame.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize( string appId ) { }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition { Top, Bottom }

    public class BannerView
    {
        public BannerView( string adUnitId, AdSize adSize, AdPosition position ) { }

        public void LoadAd( AdRequest request ) { }
        public void Show() { Console.WriteLine( "banner shown" ); }
        public void Hide() { Console.WriteLine( "banner hidden" ); }
    }

    public class InterstitialAd
    {
        private string adUnitId;
        private bool loaded;

        public InterstitialAd( string adUnitId ) { this.adUnitId = adUnitId; }

        public void LoadAd( AdRequest request ) { loaded = true; }
        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            loaded = false;
            Console.WriteLine( "interstitial shown: " + adUnitId );
        }

        public void Destroy() { loaded = false; }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message;
    }

    public class Reward : EventArgs
    {
        public string Type;
        public double Amount;
    }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        /// <summary>
        /// Set by a test: loads fail, as with no network.
        /// </summary>
        public static bool offline;

        private bool loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public void LoadAd( AdRequest request, string adUnitId )
        {
            if( offline )
            {
                OnAdFailedToLoad?.Invoke( this, new AdFailedToLoadEventArgs { Message = "Network Error" } );
                return;
            }
            loaded = true;
            OnAdLoaded?.Invoke( this, EventArgs.Empty );
        }

        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            loaded = false;
            Console.WriteLine( "rewarded video shown (AdMob)" );
            Engine.Later( () =>
            {
                OnAdOpening?.Invoke( this, EventArgs.Empty );
                OnAdStarted?.Invoke( this, EventArgs.Empty );
                OnAdRewarded?.Invoke( this, new Reward { Type = "hint", Amount = 1 } );
                OnAdClosed?.Invoke( this, EventArgs.Empty );
            } );
        }
    }
}
